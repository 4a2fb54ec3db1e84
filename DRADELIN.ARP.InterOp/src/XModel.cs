namespace DRADELIN.ARP.InterOp
{

    /// <summary>
    /// Модель
    /// </summary>
    public class XModel : XItem
    {
        /// <summary>
        /// Needed so Clone can create this type through Activator.
        /// </summary>
        public XModel() { }
    } // class XModel

} // namespace DRADELIN.ARP.InterOp
