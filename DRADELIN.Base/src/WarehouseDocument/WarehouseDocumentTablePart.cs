/*
 * Holds one line of a warehouse document: a nomenclature item with its count, price and sum on a
 * warehouse at an accounting date, plus an optional link to a related object by id, type and name.
 * The class extends SmartTask, so identity, parent link, creation time and title come from the
 * base task, and the IBaseObject members simply re-expose them. The line's own columns are mapped
 * by three overrides: LoadAdditionalFields reads them from a data reader, and AddAdditionalFields
 * and UpdateAdditionalFields bind them as command parameters. VendorCode, GroupId, GroupTitle,
 * FictionId and CountSelected are not part of that mapping; factory queries fill some of them on
 * objects that are never loaded from the table.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.WarehouseNomenclature;

namespace DRADELIN.Base.WarehouseDocument
{
    public class WarehouseDocumentTablePart : SmartTask, IBaseObject, IBaseObject<long>
    {
        #region Properties

        /// <summary>
        /// Gives generic base-object code the task Id, so a saved line and its base-object id are
        /// the same number.
        /// </summary>
        public long BaseObjectId
        {
            get
            {
                return this.Id;
            }
        }

        public DateTime BaseObjectDate
        {
            get
            {
                return this.CreationTime;
            }
        }

        /// <summary>
        /// Constant for every instance; it does not depend on the row's data.
        /// </summary>
        public BaseObjectTypes BaseObjectType
        {
            get
            {
                return BaseObjectTypes.WarehouseDocumentTablePart;
            }
        }

        public string BaseObjectName
        {
            get
            {
                return this.Title;
            }
        }

        /// <summary>
        /// The line has no document column of its own: the task's parent link carries the document
        /// id, which is why the factories filter a document's lines with ParentId or parentid.
        /// </summary>
        public long DocumentId
        {
            get
            {
                return base.ParentId;
            }
            set
            {
                base.ParentId = value;
            }
        }

        /// <summary>
        /// Only factory queries fill this, from the balance or nomenclature tables; it is never
        /// saved, so it is empty on lines read back through the base loader.
        /// </summary>
        public string VendorCode { get; set; } = "";

        private long _warehouseId;
        public long WarehouseId
        {
            get
            {
                return _warehouseId;
            }
            set
            {
                _warehouseId = value;
            }
        }

        private string _warehouseTitle = "";
        public string WarehouseTitle
        {
            get
            {
                return _warehouseTitle;
            }
            set
            {
                _warehouseTitle = value;
            }
        }

        private long _nomenclatureId;
        public long NomenclatureId
        {
            get
            {
                return _nomenclatureId;
            }
            set
            {
                _nomenclatureId = value;
            }
        }
        
        public string GroupTitle { get; set; } = "";

        private string _nomenclatureTitle;
        public string NomenclatureTitle
        {
            get
            {
                return _nomenclatureTitle;
            }
            set
            {
                _nomenclatureTitle = value;
            }
        }

        /// <summary>
        /// The sign carries the direction: the realisation filter selects CountNom &lt; 0, and
        /// write-off and selling readers negate negative counts to get a positive quantity.
        /// </summary>
        private double _count;
        public double Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

        private double _price;
        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }
        
        /// <summary>
        /// Stored exactly as set; nothing here derives it from Count and Price, so a line with
        /// Count 3 and Price 10 keeps whatever Sum the caller gave it.
        /// </summary>
        private double _sum;
        public double Sum
        {
            get
            {
                return _sum;
            }
            set
            {
                _sum = value;
            }
        }

        /// <summary>
        /// FictionId, CountSelected and GroupId are held in memory only; none of the overrides
        /// below reads or writes them.
        /// </summary>
        public long FictionId { get; set; }

        public double CountSelected { get; set; }

        public long GroupId { get; set; }

        /// <summary>
        /// Starts at DateTime2.MinSystemDate, the same value the factory's period filter treats as
        /// "no bound".
        /// </summary>
        private DateTime _accountingDate = DateTime2.MinSystemDate;

        public DateTime AccountingDate
        {
            get
            {
                return _accountingDate;
            }
            set
            {
                _accountingDate = value;
            }
        }

        public string RelativeObjectName { get; set; } = "";

        #endregion

        #region Constructors

        public WarehouseDocumentTablePart()
        {
        }

        public WarehouseDocumentTablePart(long id)
            : base(id)
        {
        }

        public WarehouseDocumentTablePart(long id, IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        public WarehouseDocumentTablePart(OBBELOR.Libs.Services.Tasks.Task task)
            : base(task)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The factory passes the same table name to its base constructor; both must change
        /// together.
        /// </summary>
        protected override string GetTableName()
        {
            return "warehouse_documents_tablepart";
        }

        /// <summary>
        /// Link to another base object, stored in the RelativeObjectId, RelativeObjectName and
        /// RelativeObjectType columns.
        /// </summary>
        public long RelativeObjectId { get; set; }
        public BaseObjectTypes RelativeObjectType { get; set; }

        /// <summary>
        /// Base fields are read first, then this table's columns. A NULL in any numeric or date
        /// column makes its Convert call throw, while a NULL title becomes an empty string because
        /// DBNull.ToString() returns one. AccountingDate is backed by the operationDate column, and
        /// the enum is restored from the integer written by the Add and Update overrides.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            _sum = Convert.ToDouble(reader["SumNom"]);
            _price = Convert.ToDouble(reader["PriceNom"]);
            _count = Convert.ToDouble(reader["CountNom"]);

            _nomenclatureId = Convert.ToInt32(reader["NomenclatureId"]);
            _nomenclatureTitle = reader["NomenclatureTitle"].ToString();

            _warehouseId = Convert.ToInt32(reader["WarehouseId"]);
            _warehouseTitle = reader["WarehouseTitle"].ToString();

            _accountingDate = Convert.ToDateTime(reader["operationDate"]);

            RelativeObjectId = Convert.ToInt32(reader["RelativeObjectId"]);
            RelativeObjectName = reader["RelativeObjectName"].ToString();
            RelativeObjectType = (BaseObjectTypes) Convert.ToInt64(reader["RelativeObjectType"]);
        }

        /// <summary>
        /// No preparation before an update; the unique-position check is done in the factory's
        /// Create.
        /// </summary>
        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        /// <summary>
        /// Parameter names mirror the column names read in LoadAdditionalFields, so a saved line
        /// reads back with the same values; the enum is written as long to match the
        /// Convert.ToInt64 on load.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            
            cmd.Parameters.AddWithValue("@SumNom", _sum);
            cmd.Parameters.AddWithValue("@PriceNom", _price);
            cmd.Parameters.AddWithValue("@CountNom", _count);
            cmd.Parameters.AddWithValue("@NomenclatureId", _nomenclatureId);
            cmd.Parameters.AddWithValue("@NomenclatureTitle", _nomenclatureTitle);
            cmd.Parameters.AddWithValue("@WarehouseId", _warehouseId);
            cmd.Parameters.AddWithValue("@WarehouseTitle", _warehouseTitle);
            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);

            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);
        }

        /// <summary>
        /// Binds the same set as AddAdditionalFields; a column added to one of these two methods or
        /// to LoadAdditionalFields must be added to all three, or inserts and updates will store
        /// different fields.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@SumNom", _sum);
            cmd.Parameters.AddWithValue("@PriceNom", _price);
            cmd.Parameters.AddWithValue("@CountNom", _count);
            cmd.Parameters.AddWithValue("@NomenclatureId", _nomenclatureId);
            cmd.Parameters.AddWithValue("@NomenclatureTitle", _nomenclatureTitle);
            cmd.Parameters.AddWithValue("@WarehouseId", _warehouseId);
            cmd.Parameters.AddWithValue("@WarehouseTitle", _warehouseTitle);
            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);

            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);
        }

        #endregion
    }
}
