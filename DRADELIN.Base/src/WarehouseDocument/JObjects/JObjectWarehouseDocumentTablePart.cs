/*
 * Carries one table-part line of a warehouse document as plain auto-properties: item, count,
 * price, sum, vendor code, and source and destination warehouses.
 */
namespace DRADELIN.Base.WarehouseDocument.JObjects
{
    using System;

    using DRADELIN.Base.Common.BaseObjects;


    /// <summary>
    /// Обертка под позицию табличной части
    /// </summary>
    public class JObjectWarehouseDocumentTablePart
    {
        public long Id { get; set; }
        public BaseObjectTypes BaseObjectType { get; set; }
        public string BaseObjectName { get; set; }
        public long DocumentId { get; set; }
        public long NomenclatureId { get; set; }
        public string NomenclatureTitle { get; set; }
        public double Count { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Sum is a plain value, and nothing here derives it from Count and Price.
        /// </summary>
        public double Sum { get; set; }
        public DateTime AccountingDate { get; set; }
        public string VendorCode { get; set; }
        public long WarehouseSourceId { get; set; }
        public string WarehouseSourceTitle { get; set; }
        public long WarehouseDestiantionId { get; set; }
        public string WarehouseDestinationTitle { get; set; }
        /// <summary>
        /// Defaults to Admission unless a caller sets it, whereas the move structure defaults to
        /// Moving.
        /// </summary>
        public WarehouseDocumentType DocumentType { get; set; } = WarehouseDocumentType.Admission;
    }
}
