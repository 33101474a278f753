// Stand-in for the GoKit tweening library's tweens: a GoTween sets its target's float and Vector3
// properties or fields by name (reflection), from their values when the tween starts to the
// configured end values (linear), over the duration, then calls the completion handler. A tween
// whose target object is destroyed stops without completing.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class AbstractGoTween
{
    public object target { get; protected set; }
    public float duration { get; protected set; }
}

public class GoTween : AbstractGoTween
{
    class Channel
    {
        public Func<object> get;
        public Action<object> set;
        public object start, end;
    }

    readonly GoTweenConfig config;
    readonly List<Channel> channels = new List<Channel>();
    float elapsed;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        this.config = config;
        foreach (GoTweenConfig.Property p in config.properties)
            channels.Add(Bind(target, p));
    }

    static Channel Bind(object target, GoTweenConfig.Property p)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var channel = new Channel();
        PropertyInfo prop = target.GetType().GetProperty(p.member, flags);
        if (prop != null)
        {
            channel.get = () => prop.GetValue(target);
            channel.set = v => prop.SetValue(target, v);
        }
        else
        {
            FieldInfo field = target.GetType().GetField(p.member, flags);
            if (field == null) throw new ArgumentException("[GoKit] " + target.GetType().Name + " has no property " + p.member);
            channel.get = () => field.GetValue(target);
            channel.set = v => field.SetValue(target, v);
        }
        channel.start = channel.get();
        channel.end = p.endValue;
        if (p.isRelative)
        {
            if (p.endValue is float f) channel.end = (float)channel.start + f;
            else channel.end = (Vector3)channel.start + (Vector3)p.endValue;
        }
        return channel;
    }

    static object Lerp(object a, object b, float t)
    {
        if (a is float fa) return fa + ((float)b - fa) * t;
        Vector3 va = (Vector3)a, vb = (Vector3)b;
        return va + (vb - va) * t;
    }

    // Advances the tween; returns false once it has finished or lost its target.
    internal bool Step(float deltaTime)
    {
        if (target is UnityEngine.Object obj && obj == null) return false;
        elapsed += deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        foreach (Channel c in channels) c.set(t >= 1f ? c.end : Lerp(c.start, c.end, t));
        if (t < 1f) return true;
        config.onCompleteHandler?.Invoke(this);
        return false;
    }
}
