namespace BaseKassaInteraction.Model.Positions
{
    /// <summary>
    /// Ставка НДС.
    /// </summary>
    public enum VatTypes
    {
        /// <summary>
        /// НДС предыдущего общего счетчика ККМ.
        /// </summary>
        TaxDepartment,

        /// <summary>
        /// НДС 20%.
        /// </summary>
        Vats20,

        /// <summary>
        /// НДС 10%.
        /// </summary>
        Vats10,

        /// <summary>
        /// НДС 20/120%.
        /// </summary>
        Vats120,

        /// <summary>
        /// НДС 10/110%.
        /// </summary>
        Vats110,

        /// <summary>
        /// НДС 0%.
        /// </summary>
        Vats0,

        /// <summary>
        /// Не облагается.
        /// </summary>
        NoVats,

        /// <summary>
        /// НДС 5/105.
        /// </summary>
        Vats105,

        /// <summary>
        /// НДС 7/107.
        /// </summary>
        Vats107,

        /// <summary>
        /// НДС 5%.
        /// </summary>
        Vats5,

        /// <summary>
        /// НДС 7%.
        /// </summary>
        Vats7
    }
}
