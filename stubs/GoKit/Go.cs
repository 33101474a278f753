// Stand-in for the GoKit tweening library's Go class: Go.to starts a tween of a target's
// properties (named in a GoTweenConfig) over a duration; tweens are stepped each frame (scaled
// game time) by a runner object created on first use (kept across scene loads, re-created after
// an engine reset).
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
    static readonly List<GoTween> tweens = new List<GoTween>();
    static GoRunner runner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        if (runner == null)
        {
            tweens.Clear();
            var go = new GameObject("[GoKit]");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<GoRunner>();
        }
        tweens.Add(tween);
        return tween;
    }

    internal static void StepAll(float deltaTime)
    {
        foreach (GoTween tween in tweens.ToArray())
            if (!tween.Step(deltaTime)) tweens.Remove(tween);
    }
}

internal class GoRunner : MonoBehaviour
{
    void Update() { Go.StepAll(Time.deltaTime); }
}
