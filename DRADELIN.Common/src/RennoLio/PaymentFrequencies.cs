namespace RennoLio
{
    /// <summary>
    /// Payment frequency codes of the credit-bureau payment section (field 5 of the payment block).
    /// </summary>
    public enum PaymentFrequencies
    {
        Ежемесячно = 1
    }
}
