namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    /// Настройки модуля "Складской документ "
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Таблица Складских документов в БД
        /// </summary>
        public const string WarehouseDocumentsTableName = "warehouse_documents";

        /// <summary>
        /// Таблица Табличной части документа в БД
        /// </summary>
        public const string WarehouseDocumentTablePartTableName = "warehouse_documents_tablepart";
    }
}
