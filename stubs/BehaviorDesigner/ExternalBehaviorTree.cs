// Stand-in for the Behavior Designer library's ExternalBehaviorTree: a named tree (root task and
// its variables) built in code, shared by every BehaviorTree that runs it; each BehaviorTree takes
// its own copy of the variables and of the tasks.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    public class ExternalBehaviorTree
    {
        public string name;
        public Task Root;
        public List<SharedVariable> Variables = new List<SharedVariable>();

        public ExternalBehaviorTree(string name, Task root, params SharedVariable[] variables)
        {
            this.name = name;
            Root = root;
            Variables.AddRange(variables);
        }
    }
}
