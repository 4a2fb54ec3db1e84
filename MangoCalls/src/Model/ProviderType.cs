namespace MangoCalls.Model
{
    /// <summary>
    /// Values are implicit, so Mirerel is 2; the summary stores it as a long, so do not reorder
    /// them. MangoOffice is another name of Mango.
    /// </summary>
    public enum ProviderType
    {
        Mango,
        Uis,
        Mirerel,
        MangoOffice = Mango,
    }
}
