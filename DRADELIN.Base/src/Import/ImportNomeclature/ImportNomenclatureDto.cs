using System.ComponentModel.DataAnnotations.Schema;
using DRADELIN.Base.WarehouseNomenclature;

namespace DRADELIN.Base.Import.ImportNomeclature
{
    /// <summary>
    /// One parsed line of a nomenclature import file; it extends the stored item type so the same
    /// fields can be saved directly, with the extra flags steering validation and the receipt
    /// document.
    /// </summary>
    public class ImportNomenclatureDto : WarehouseNomenclature.WarehouseNomenclature
    {
        /// <summary>
        /// Флаг показывает что текущая строка есть в БД
        /// </summary>
        public bool ExistInDb { get; set; }

        /// <summary>
        /// Флаг показывает что текущая строка считана с ошибками
        /// </summary>
        public bool Invalid { get; set; }

        /// <summary>
        /// Указывает, что для создания поступления не удалось получить кол-во или цену
        /// </summary>
        public bool InvalidWarehouse { get; set; }

        /// <summary>
        /// Кол-во указанное в файле импорта
        /// </summary>
        public double CountNom { get; set; }

        /// <summary>
        /// Цена указанная в файле импорта
        /// </summary>
        public double PriceNom { get; set; }

        /// <summary>
        /// Сумма рассчитывается из CountNom * PriceNom
        /// </summary>
        [NotMapped]
        public double SumNom => PriceNom * CountNom;

        /// <summary>
        /// Текст с описанием ошибки
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Номенклатура успешно создана
        /// </summary>
        public bool IsCreatedSuccess { get; set; }

        /// <summary>
        /// id созданной записи номенклатуры
        /// </summary>
        public long DbId { get; set; }

        /// <summary>
        /// Отображаемое имя номенклатуры для табличной части
        /// </summary>
        public string TitleTablePart { get; set; }
    }
}
