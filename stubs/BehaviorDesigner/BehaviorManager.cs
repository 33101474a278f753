// Stand-in for the Behavior Designer library's BehaviorManager: lists the behaviours whose trees
// are running (paused ones included).
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime
{
    public class BehaviorManager
    {
        public static readonly BehaviorManager instance = new BehaviorManager();

        internal static readonly List<Behavior> running = new List<Behavior>();

        public class BehaviorTree
        {
            public Behavior behavior;
        }

        public List<BehaviorTree> BehaviorTrees
        {
            get
            {
                running.RemoveAll(b => b == null);
                return running.ConvertAll(b => new BehaviorTree { behavior = b });
            }
        }
    }
}
