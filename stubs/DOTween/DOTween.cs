// Stand-in for the DOTween tweening library's DOTween class: keeps the running tweens and steps
// them each frame from a runner object created on first use (kept across scene loads, re-created
// after an engine reset).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            tweens.Add(tween);
        }

        internal static void StepAll(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
                if (!tween.Step(deltaTime)) tweens.Remove(tween);
        }
    }

    internal class DOTweenRunner : MonoBehaviour
    {
        void Update() { DOTween.StepAll(Time.deltaTime); }
    }
}
