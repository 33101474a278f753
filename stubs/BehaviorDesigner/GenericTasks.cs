// Stand-in for the Behavior Designer library's Wait task, plus a task that runs C# delegates so
// that trees can be built in code: ActionTask (start and tick delegates returning a TaskStatus).
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    // Waits waitTime seconds of game time, read when the task starts.
    public class Wait : Action
    {
        public SharedFloat waitTime = 1f;
        float startTime, duration;

        public Wait(SharedFloat waitTime) { this.waitTime = waitTime; }

        public override void OnStart()
        {
            startTime = Time.time;
            duration = waitTime != null ? waitTime.Value : 0f;
        }

        public override TaskStatus OnUpdate()
        {
            return Time.time - startTime >= duration ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    // Calls start (if any) when entered, then update on each tick until it returns Success or
    // Failure. State is free for the delegates' own use during one run; it is cleared on start.
    public class ActionTask : Action
    {
        readonly System.Action<Task> start;
        readonly Func<Task, TaskStatus> update;
        public object State;

        public ActionTask(string name, Func<Task, TaskStatus> update) : this(name, null, update) { }

        public ActionTask(string name, System.Action<Task> start, Func<Task, TaskStatus> update)
        {
            FriendlyName = name;
            this.start = start;
            this.update = update;
        }

        public override void OnStart()
        {
            State = null;
            start?.Invoke(this);
        }

        public override TaskStatus OnUpdate()
        {
            return update != null ? update(this) : TaskStatus.Success;
        }
    }
}
