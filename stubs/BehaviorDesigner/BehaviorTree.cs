// Stand-in for the Behavior Designer library's Behavior and BehaviorTree components: runs an
// ExternalBehaviorTree. EnableBehavior starts a run (ExecutionStatus becomes Running at once); the
// component's own Update ticks the root task each frame while it is enabled and active, until the
// root returns Success or Failure, which becomes ExecutionStatus. Setting ExternalBehavior stops
// any run, copies the tree's variables for this object, and starts the new tree when
// StartWhenEnabled is set and the component is enabled. DisableBehavior() stops a run (status
// Inactive); DisableBehavior(true) pauses it until the next EnableBehavior. A disabled or inactive
// component keeps its run but does not tick.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class Behavior : MonoBehaviour
    {
        ExternalBehaviorTree externalBehavior;
        Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
        Task root;
        bool running, paused;
        int runId;

        public bool StartWhenEnabled = true;

        public TaskStatus ExecutionStatus { get; private set; }

        public ExternalBehaviorTree ExternalBehavior
        {
            get { return externalBehavior; }
            set
            {
                StopRun();
                externalBehavior = value;
                CopyVariables();
                ExecutionStatus = TaskStatus.Inactive;
                if (value != null && StartWhenEnabled && isActiveAndEnabled) EnableBehavior();
            }
        }

        void Awake()
        {
            // A copy made by Instantiate must not share the original's variables or run.
            running = paused = false;
            root = null;
            ExecutionStatus = TaskStatus.Inactive;
            CopyVariables();
        }

        void OnEnable()
        {
            if (StartWhenEnabled && externalBehavior != null && !running) EnableBehavior();
        }

        void CopyVariables()
        {
            variables = new Dictionary<string, SharedVariable>();
            if (externalBehavior == null) return;
            foreach (SharedVariable v in externalBehavior.Variables)
                variables[v.Name] = v.Clone();
        }

        public void EnableBehavior()
        {
            if (externalBehavior == null) return;
            if (running)
            {
                paused = false;
                return;
            }
            paused = false;
            root = externalBehavior.Root != null ? externalBehavior.Root.CloneFor(this) : null;
            running = true;
            runId++;
            ExecutionStatus = TaskStatus.Running;
            BehaviorManager.running.Add(this);
        }

        public void DisableBehavior() { DisableBehavior(false); }

        public void DisableBehavior(bool pause)
        {
            if (!running) return;
            if (pause)
            {
                paused = true;
                return;
            }
            StopRun();
            ExecutionStatus = TaskStatus.Inactive;
        }

        void StopRun()
        {
            if (!running) return;
            Task stopping = root;
            running = paused = false;
            root = null;
            BehaviorManager.running.Remove(this);
            stopping?.Abort();
        }

        void Update()
        {
            if (!running || paused) return;
            int thisRun = runId;
            TaskStatus status = root != null ? root.Run() : TaskStatus.Success;
            // A task may have stopped or restarted this tree while it ran.
            if (status == TaskStatus.Running || !running || runId != thisRun) return;
            running = false;
            root = null;
            BehaviorManager.running.Remove(this);
            ExecutionStatus = status;
        }

        void OnDestroy()
        {
            BehaviorManager.running.Remove(this);
        }

        // The named variable of this object's copy of the tree, or null.
        public SharedVariable GetVariable(string name)
        {
            return name != null && variables.TryGetValue(name, out SharedVariable v) ? v : null;
        }

        // The running leaf tasks, or null when the tree is not running.
        public List<Task> GetActiveTasks()
        {
            if (!running) return null;
            var active = new List<Task>();
            root?.CollectActive(active);
            return active;
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}
