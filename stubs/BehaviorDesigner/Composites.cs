// Stand-in for the Behavior Designer library's parent tasks: Sequence runs its children in order
// until one fails; a child that returns Running keeps its parent running, and the next child
// starts in the same tick when the previous one finishes.
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks
{
    public abstract class ParentTask : Task
    {
        public List<Task> children = new List<Task>();

        internal override void Abort()
        {
            foreach (Task child in children) child.Abort();
            base.Abort();
        }

        internal override void CollectActive(List<Task> into)
        {
            if (!isRunning) return;
            foreach (Task child in children) child.CollectActive(into);
        }

        internal override Task CloneFor(Behavior owner)
        {
            var copy = (ParentTask)base.CloneFor(owner);
            copy.children = new List<Task>();
            foreach (Task child in children) copy.children.Add(child.CloneFor(owner));
            return copy;
        }
    }

    public abstract class Composite : ParentTask
    {
        int current;

        // The status that ends this composite early (Failure for a sequence).
        protected abstract TaskStatus StopsOn { get; }

        public override void OnStart() { current = 0; }

        public override TaskStatus OnUpdate()
        {
            while (current < children.Count)
            {
                TaskStatus status = children[current].Run();
                if (status == TaskStatus.Running || status == StopsOn) return status;
                current++;
            }
            return StopsOn == TaskStatus.Failure ? TaskStatus.Success : TaskStatus.Failure;
        }
    }

    public class Sequence : Composite
    {
        public Sequence(params Task[] children) { this.children.AddRange(children); }

        protected override TaskStatus StopsOn { get { return TaskStatus.Failure; } }
    }
}
