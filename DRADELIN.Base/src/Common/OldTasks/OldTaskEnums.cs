using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Common.OldTasks
{
    /// <summary>
    /// Comparison operators for old task filters; Nothing stands for no condition.
    /// </summary>
    public enum Conditions
    {
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Equal,
        NotEqual,
        Like,
        Nothing
    }

    /// <summary>
    /// Шаблон поиска - всегда OR или AND, независимо от того, как написано в базе
    /// </summary>
    public enum SmartTextSearchPattern
    {
        /// <summary>
        /// The stored pattern is ignored; only these two values apply.
        /// </summary>
        Or,
        And
    }
}
