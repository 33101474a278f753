// Stand-in for the DOTween tweening library's Tween and Tweener: a value animated over a duration
// in the frame loop (scaled game time, DOTween's default OutQuad easing), writing the interpolated
// value each frame and the end value at the end. A tween whose target object is destroyed stops.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal float elapsed;

        // Writes the value for eased progress e (0..1).
        internal abstract void Apply(float e);

        // Advances the tween; returns false once it has finished or lost its target.
        internal bool Step(float deltaTime)
        {
            if (target == null) return false;
            elapsed += deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            Apply(t >= 1f ? 1f : 1f - (1f - t) * (1f - t));
            return t < 1f;
        }
    }

    public class Tweener : Tween
    {
        readonly Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            DOTween.Add(this);
        }

        internal override void Apply(float e) { apply(e); }
    }
}
