// Stand-in for the Behavior Designer library's TaskStatus: the result of a task or of a whole tree.
namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }
}
