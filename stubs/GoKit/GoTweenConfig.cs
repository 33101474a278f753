// Stand-in for the GoKit tweening library's GoTweenConfig and GoEaseType: the properties a tween
// animates (by member name on the target), its easing and its completion handler.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType
{
    Linear
}

public class GoTweenConfig
{
    internal class Property
    {
        public string member;
        public object endValue;
        public bool isRelative;
    }

    internal readonly List<Property> properties = new List<Property>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal Action<AbstractGoTween> onCompleteHandler;

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        properties.Add(new Property { member = "position", endValue = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        properties.Add(new Property { member = propertyName, endValue = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}
