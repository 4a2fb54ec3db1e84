namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>
    /// State of a stored task (the state column). Undefined (0) also means "any state" in a
    /// filter; an auto-sent SMS waiting to be sent is Accepted (1).
    /// </summary>
    public enum TaskStates
    {
        Undefined = 0,
        Accepted = 1,
        Created = 2,
        Enable = 3,
        Active = 4,
        Running = 5,
        Confirmed = 6,
        Completed = 7,
        Cancelled = 8,
        InError = 9,
        SendedToClient = 10
    }
}
