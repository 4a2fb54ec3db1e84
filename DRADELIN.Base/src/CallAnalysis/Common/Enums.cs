namespace DRADELIN.Base.CallAnalysis.Common
{
    /// <summary>
    /// Whether a call was on topic. Unknown is -1, so 0 is a real answer and not a default.
    /// </summary>
    public enum TargetCallTypes
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Целевой
        /// </summary>
        Yes = 0,

        /// <summary>
        /// Посторонний
        /// </summary>
        No = 1,

        /// <summary>
        /// Нераспознанный
        /// </summary>
        Unrecognized = 2

    }

    /// <summary>
    /// Who led the conversation. -1 marks the unknown case.
    /// </summary>
    public enum LeaderTypes
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Ведущий МОП
        /// </summary>
        MOP = 0,

        /// <summary>
        /// Ведущий клиент
        /// </summary>
        Client = 1,

        /// <summary>
        /// Равноправные диалоги 
        /// </summary>
        Equal = 2
    }
}
