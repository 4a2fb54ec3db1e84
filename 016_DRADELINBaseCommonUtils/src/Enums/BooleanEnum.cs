namespace DRADELIN.Base.Common.Utils.Enums
{
    /// <summary>
    /// The values match the usual 0 and 1 integer form of false and true.
    /// </summary>
    public enum BooleanEnum
    {
        False = 0,
        True = 1
    }
}
