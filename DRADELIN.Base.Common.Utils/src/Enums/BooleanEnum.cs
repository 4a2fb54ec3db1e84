namespace DRADELIN.Base.Common.Utils.Enums
{
    /// <summary>
    /// The values match the usual 0 and 1 integer form of false and true; No and Yes are the same
    /// values under the names the view code uses.
    /// </summary>
    public enum BooleanEnum
    {
        False = 0,
        True = 1,
        No = False,
        Yes = True
    }
}
