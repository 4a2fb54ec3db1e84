namespace BaseKassaInteraction.Model.Positions
{
    /// <summary>
    /// Режим применения ставки НДС.
    /// </summary>
    public enum VatModes
    {
        /// <summary>
        /// На всю позицию.
        /// </summary>
        Position,

        /// <summary>
        /// За единицу.
        /// </summary>
        Unit
    }
}
