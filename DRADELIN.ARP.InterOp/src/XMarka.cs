namespace DRADELIN.ARP.InterOp
{

    /// <summary>
    /// Марка
    /// </summary>
    public class XMarka : XItem
    {
        /// <summary>
        /// Needed so Clone can create this type through Activator.
        /// </summary>
        public XMarka() { }
    } // class XMarka

} // namespace DRADELIN.ARP.InterOp
