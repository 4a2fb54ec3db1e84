/*
 * Business task filter views by role, including two combined views.
 */
namespace DRADELIN.Base.BusinessTasks.View
{
    public enum BusinessTaskSmartStates
    {
        Author = 1,
        Executor = 2,
        PotentialExecutor = 3,
        AllMyTasks = 4,
        PotentialExecutorAndAllMyTasks = 5
    }
}
