namespace MangoCalls.Common
{
    /// <summary>
    /// The values are explicit, and 2 is unused; keep the numbers stable if they are stored.
    /// </summary>
    public enum CallDirections
    {
        Undefined = 0,
        In = 1,
        Out = 3,
        Unknown = 4
    }
}
