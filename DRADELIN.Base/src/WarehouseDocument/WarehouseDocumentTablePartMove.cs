using System;
using System.Data;
using System.Data.SqlClient;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    /// Структура строки в таблице позиций накладной для документа перемещения
    /// </summary>
    public class WarehouseDocumentTablePartMove : SmartTask, IBaseObject, IBaseObject<long>
    {
        #region Constructor

        /// <summary>
        /// constructor for custom load
        /// </summary>
        public WarehouseDocumentTablePartMove() { }

        /// <summary>
        /// 2.constructor for custom load
        /// </summary>
        public WarehouseDocumentTablePartMove(long id)
            : base(id) { }

        /// <summary>
        /// Loads by id inside the given transaction.
        /// </summary>
        public WarehouseDocumentTablePartMove(long id, IDbTransaction transaction)
            : base(id, transaction) { }

        public WarehouseDocumentTablePartMove(Task task)
            : base(task) { }

        #endregion

        #region Properties - IBaseObject

        /// <summary>
        /// Always returns 0, because this row is built in memory and has no record id of its own.
        /// </summary>
        public long BaseObjectId
        {
            get { return 0; }
        }
        public DateTime BaseObjectDate
        {
            get { return CreationTime; }
        }
        public BaseObjectTypes BaseObjectType
        {
            // Reports no object type and an empty name, so code that looks objects up by type will
            // not treat these rows as real records.
            get { return BaseObjectTypes.None; }
        }
        public string BaseObjectName
        {
            get { return ""; }
        }

        #endregion

        #region Эти поля уже незачем запрашивать в базе, т.к. они идентичны с родительской структурой и
        #region не имеют необходимости ставится в ИЛИска с разными типами документов

        /// <summary>
        /// These three keep their defaults unless the caller fills them from the parent document,
        /// since the factory never sets them.
        /// </summary>
        public DateTime AccountDate { get; set; } = DateTime2.MinSystemDate;

        public string VendorCode { get; set; } = "";

        public WarehouseDocumentType DocumentType { get; set; } = WarehouseDocumentType.Moving;

        #endregion

        #region Fields - Base

        /// <summary>
        /// Идентификатор строки в ИЛИской для дальнейшего формирование документаов типа перемещение
        /// </summary>
        public long TablePartFictionId { get; set; }
        /// <summary>
        /// идентификатор накладной к котрой принадлежит данная строка
        /// </summary>
        public long DocumentId { get; set; }

        #region Nomenclature properties

        /// <summary>
        /// идентификатор номенклатуры
        /// </summary>
        public long NomenclatureId { get; set; }
        /// <summary>
        /// название номенклатуры
        /// </summary>
        public string NomenclatureTitle { get; set; }

        #endregion

        #region Warehouse properties

        /// <summary>
        /// Always positive when built by the factory: the amount moved, written off or sold.
        /// </summary>
        public double Count { get; set; }

        /// <summary>
        /// ID склада источника
        /// </summary>
        public long WarehouseSourceId { get; set; }
        /// <summary>
        /// Название склада источника 
        /// </summary>
        public string WarehouseSourceTitle { get; set; }

        /// <summary>
        /// ID склада приемника
        /// </summary>
        public long WarehouseDestiantionId { get; set; }
        /// <summary>
        /// Название склада приемника
        /// </summary>
        public string WarehouseDestinationTitle { get; set; }

        #endregion

        #endregion

        #endregion
    }
}
