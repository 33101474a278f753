// Stand-in for the Behavior Designer library's shared variables: named values a tree's tasks
// read and the game writes by name (BehaviorTree.GetVariable(name).SetValue(value)).
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        public abstract object GetValue();

        public abstract void SetValue(object value);

        internal SharedVariable Clone() { return (SharedVariable)MemberwiseClone(); }
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override object GetValue() { return mValue; }

        // Numbers are converted to the variable's type (an int written to a SharedFloat).
        public override void SetValue(object value)
        {
            if (value == null) mValue = default(T);
            else if (value is T typed) mValue = typed;
            else mValue = (T)Convert.ChangeType(value, typeof(T));
        }

        public override string ToString() { return mValue == null ? "(null)" : mValue.ToString(); }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) { return new SharedFloat { mValue = value }; }
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
    }

    public class SharedObject : SharedVariable<UnityEngine.Object>
    {
    }
}
