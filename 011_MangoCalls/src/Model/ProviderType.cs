namespace MangoCalls.Model
{
    /// <summary>
    /// Values are implicit, so Mirerel is 2; the summary stores it as a long, so do not reorder
    /// them.
    /// </summary>
    public enum ProviderType
    {
        Mango,
        Uis,
        Mirerel,
    }
}
