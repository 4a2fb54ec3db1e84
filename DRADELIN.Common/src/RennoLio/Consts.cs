namespace RennoLio
{
    /// <summary>
    /// Values of the text settings that the contract code compares against (a switched-on flag
    /// is stored as "1").
    /// </summary>
    public static class Consts
    {
        public const string One = "1";
    }
}
