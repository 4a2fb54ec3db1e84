namespace BaseKassaInteraction.Model.CashOperations
{
    /// <summary>
    /// Информация для операции внесения или выемки наличных.
    /// </summary>
    public class CashOperation
    {
        /// <summary>
        /// Наличные, выемка = -.
        /// </summary>
        public decimal CashValue { get; set; }
    }
}
