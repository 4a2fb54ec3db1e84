namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    /// <summary>
    /// Receipt recipient. When the receipt has no client, AtolReceipt fills email with the seller's
    /// email instead.
    /// </summary>
    public class AtolClient
    {
        /// <summary>
        /// email получателя чека
        /// </summary>
        public string email { get; set; } = "";

        /// <summary>
        /// телефон получателя чека
        /// </summary>
        public string phone { get; set; } = "";
    }
}
