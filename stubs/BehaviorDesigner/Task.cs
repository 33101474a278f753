// Stand-in for the Behavior Designer library's Task and Action: a node of a behaviour
// tree. A task gets OnStart when it is entered, OnUpdate on each tick while it runs and OnEnd when
// it returns Success or Failure (or is aborted). Each run of a tree works on its own copy of the
// tasks; SharedVariable fields with a Name are bound to the running tree's variables of that name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public abstract class Task
    {
        string friendlyName;
        internal bool isRunning;

        // Defaults to the task's class name.
        public string FriendlyName
        {
            get { return friendlyName ?? GetType().Name; }
            set { friendlyName = value; }
        }

        public Behavior Owner { get; internal set; }

        public GameObject gameObject { get { return Owner != null ? Owner.gameObject : null; } }

        public virtual void OnStart() { }

        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }

        public virtual void OnEnd() { }

        internal TaskStatus Run()
        {
            if (!isRunning)
            {
                isRunning = true;
                OnStart();
            }
            TaskStatus status = OnUpdate();
            if (status != TaskStatus.Running)
            {
                isRunning = false;
                OnEnd();
            }
            return status;
        }

        internal virtual void Abort()
        {
            if (!isRunning) return;
            isRunning = false;
            OnEnd();
        }

        internal virtual void CollectActive(List<Task> into)
        {
            if (isRunning) into.Add(this);
        }

        internal virtual Task CloneFor(Behavior owner)
        {
            var copy = (Task)MemberwiseClone();
            copy.Owner = owner;
            copy.isRunning = false;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != typeof(Task); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType)) continue;
                    var variable = (SharedVariable)field.GetValue(copy);
                    if (variable == null) continue;
                    SharedVariable bound = string.IsNullOrEmpty(variable.Name) ? null : owner.GetVariable(variable.Name);
                    field.SetValue(copy, bound != null && field.FieldType.IsInstanceOfType(bound) ? bound : variable.Clone());
                }
            }
            return copy;
        }
    }

    public abstract class Action : Task
    {
    }
}
