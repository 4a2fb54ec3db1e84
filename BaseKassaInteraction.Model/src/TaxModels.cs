namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Допустимые СНО.
    /// </summary>
    public enum TaxModels
    {
        /// <summary>
        /// Не установлено.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// РФ - Общая.
        /// </summary>
        Osn = 1,

        /// <summary>
        /// РФ - Упрощеный, доход.
        /// </summary>
        UsnIncome = 2,

        /// <summary>
        /// РФ - Упрощеный, доход минус расход.
        /// </summary>
        UsnIncomeOutcome = 3,

        /// <summary>
        /// РФ - Единый налог на вмененный доход.
        /// </summary>
        Envd = 4,

        /// <summary>
        /// M РФ - Единый сельскохозяйственный налог.
        /// </summary>
        Esn = 5,

        /// <summary>
        /// РФ - Патентная система налогообложения.
        /// </summary>
        Patent = 6
    }
}
