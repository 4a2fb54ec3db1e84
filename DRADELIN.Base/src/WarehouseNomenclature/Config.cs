namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Конфигурация номенклатуры основных средств
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Имя таблицы
        /// </summary>
        public const string WarehouseNomenclatureTableName = "warehouse_nomenclature";
    }
}
