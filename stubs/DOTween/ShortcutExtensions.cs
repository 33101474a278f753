// Stand-in for the DOTween tweening library's Transform shortcuts DOScale and DORotate.
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return new Tweener(target, duration, e => target.localScale = start + (endValue - start) * e);
        }

        // Fast turns the Euler angles to endValue; the AxisAdd modes add endValue
        // degrees to the starting rotation, in world or local axes.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion startRotation = target.rotation;
            Quaternion startLocal = target.localRotation;
            Vector3 startEuler = target.eulerAngles;
            switch (mode)
            {
                case RotateMode.LocalAxisAdd:
                    return new Tweener(target, duration, e => target.localRotation = startLocal * Quaternion.Euler(endValue * e));
                case RotateMode.WorldAxisAdd:
                    return new Tweener(target, duration, e => target.rotation = Quaternion.Euler(endValue * e) * startRotation);
                default:
                    return new Tweener(target, duration, e => target.eulerAngles = startEuler + (endValue - startEuler) * e);
            }
        }
    }
}
