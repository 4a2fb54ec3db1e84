namespace BaseKassaInteraction.Model.Positions
{
    /// <summary>
    /// A receipt line. Quantity is uint, so it cannot be negative or fractional, and a weighed
    /// amount such as 1.5 kg cannot be given. Price is the price before discount, and FullSumm is
    /// the total after discount. The nullable members keep "not set" apart from zero or false.
    /// VatType is always set, and its default is TaxDepartment.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Наименование товара/услуги/другое.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Цена (без скидок).
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Кол-во.
        /// </summary>
        public uint Quantity { get; set; }

        /// <summary>
        /// Ставка НДС позиции.
        /// </summary>
        public VatTypes VatType { get; set; }

        /// <summary>
        /// Общая стоимость позиции, с учетом скидки.
        /// </summary>
        public decimal? FullSumm { get; set; }

        /// <summary>
        /// Отдел ККМ по которому можно искать профиль НДС.
        /// </summary>
        public string DepartmentName { get; set; }

        /// <summary>
        /// Сумма НДС позиции.
        /// </summary>
        public decimal? VatSumm { get; set; }

        /// <summary>
        /// Применять только модель налогообложения к позиции.
        /// </summary>
        public bool? OnlyTaxType { get; set; }

        /// <summary>
        /// Режим применения НДС.
        /// </summary>
        public VatModes? VatMode { get; set; }

        /// <summary>
        /// Значение скидки позиции.
        /// </summary>
        public decimal? DiscountSumm { get; set; }

        /// <summary>
        /// Признак расчетного предмета расчета.
        /// </summary>
        public bool? CountingPosition { get; set; }

        /// <summary>
        /// Позиция проходит по кассовому аппарату.
        /// </summary>
        public bool? CheckCashFlag { get; set; }

        /// <summary>
        /// Информация о позиции товара.
        /// </summary>
        public PositionsCatalogEntity CatalogItem { get; set; }
    }
}
