namespace DRADELIN.Base.UserLogs
{
    /// <summary>
    ///     Действия пользователей в системе, которые логируются в журнале действий
    /// </summary>
    public enum UserActionType
    {
        //Еще не задано
        None,

        /// <summary>
        /// Numbered by position after None, which is 0, so reordering changes the logged values.
        /// </summary>
        Login,

        Logout,

        Change,

        Create,

        Delete,

        View,

        Open,

        Close,

        Start,

        Stop,

        Pause,

        Action
    }
}
