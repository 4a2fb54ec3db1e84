/*
 * Represents one warehouse balance record as a SmartTask stored in the table named by Config: a
 * nomenclature item's count and price in a warehouse, plus group, vendor code, contract and
 * related-object details. Loading goes through LoadAdditionalFields, which reads each column from
 * a SqlDataReader after the base class has read its own. Saving goes through AddAdditionalFields
 * or UpdateAdditionalFields, which bind one identical parameter set after the base ones. All three
 * methods share the private fields and auto-properties, so a new column must be added to all three
 * to round-trip.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Base.WarehouseBalance
{
    /// <summary>
    /// Its constant is the table name that GetTableName returns for this type.
    /// </summary>
    public class Config
    {
        public const string WarehouseBalanceTableName = "warehouse_balance";
    }

    /// <summary>
    /// Reports itself through IBaseObject with the base task's Id, CreationTime and Title, and a
    /// fixed type of WarehouseBalance.
    /// </summary>
    public class WarehouseBalance : SmartTask, IBaseObject, IBaseObject<long>
    {
        #region Constructors

        public WarehouseBalance() { }

        public WarehouseBalance(long id) : base(id) { }

        public WarehouseBalance(long id, IDbTransaction transaction) : base(id, transaction) { }

        public WarehouseBalance(Task task) : base(task) { }

        #endregion


        #region Implementation - IBaseObject<long>

        public long BaseObjectId
        {
            get { return Id; }
        }

        public DateTime BaseObjectDate
        {
            get { return CreationTime; }
        }

        public BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.WarehouseBalance; }
        }

        public string BaseObjectName
        {
            get { return Title; }
        }

        #endregion

        
        #region Fields - Base

        private long _warehouseId;

        private string _warehouseName = string.Empty;

        private long _nomenclatureId;

        private string _nomenclatureName = string.Empty;

        private double _realCount;

        private double _realPrice;

        private long _groupId;

        /// <summary>
        /// Unlike the name fields, _groupName and _vendorCode start as null, so they are saved as
        /// DBNull until something sets or loads them.
        /// </summary>
        private string _groupName;

        private string _vendorCode;

        private long _contractId;

        private string _contractNumber = "";

        public string ContractClientFio { get; set; } = "";
        public string LastContractNumber { get; set; } = "";
        public string LastContractClientFio { get; set; } = "";

        public string RelativeObjectName { get; set; } = "";

        #endregion



        #region Properties

        public long WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }
        public string WarehouseName
        {
            get { return _warehouseName; }
            set { _warehouseName = value; }
        }

        public long NomenclatureId
        {
            get { return _nomenclatureId; }
            set { _nomenclatureId = value; }
        }
        public string NomenclatureName
        {
            get { return _nomenclatureName; }
            set { _nomenclatureName = value; }
        }

        public double RealCount
        {
            get { return _realCount; }
            set { _realCount = value; }
        }
        public double RealPrice
        {
            get { return _realPrice; }
            set { _realPrice = value; }
        }

        public long GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        public string VendorCode
        {
            get { return _vendorCode; }
            set { _vendorCode = value; }
        }

        public long ContractId
        {
            get { return _contractId; }
            set { _contractId = value; }
        }
        public string ContractNumber
        {
            get { return _contractNumber; }
            set { _contractNumber = value; }
        }

        public long ContractClientId { get; set; }

        public long LastContractId { get; set; }

        public long LastContractClientId { get; set; }

        /// <summary>
        /// Overrides the base hook for the table name and returns the shared constant from Config.
        /// </summary>
        protected override string GetTableName()
        {
            return Config.WarehouseBalanceTableName;
        }
        
        public long RelativeObjectId { get; set; }

        public BaseObjectTypes RelativeObjectType { get; set; }

        /// <summary>
        /// Base loading runs first, then each named column is copied into a field. A missing column
        /// makes the reader indexer throw IndexOutOfRangeException. A NULL in a numeric column
        /// makes Convert throw InvalidCastException, while a NULL in a text column becomes an empty
        /// string through ToString.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            _warehouseId = Convert.ToInt32(reader["warehouseId"]);
            _warehouseName = reader["warehouseName"].ToString();

            _nomenclatureId = Convert.ToInt32(reader["nomenclatureId"]);
            _nomenclatureName = reader["nomenclatureName"].ToString();

            _realCount = Convert.ToDouble(reader["realCount"]);
            // The price is loaded here and written back through the @realPrice parameter on add
            // and update.
            _realPrice = Convert.ToDouble(reader["realPrice"]);

            _groupId = Convert.ToInt32(reader["groupId"]);
            // A NULL groupName loads as an empty string, so a later save sends an empty string
            // rather than DBNull.
            _groupName = reader["groupName"].ToString();

            _vendorCode = reader["vendorCode"].ToString();

            _contractId = Convert.ToInt32(reader["contractId"]);
            _contractNumber = reader["contractNumber"].ToString();

            ContractClientId = Convert.ToInt32(reader["ContractClientId"]);
            ContractClientFio = reader["ContractClientFio"].ToString();
            RelativeObjectId = Convert.ToInt32(reader["RelativeObjectId"]);
            RelativeObjectName = reader["RelativeObjectName"].ToString();
            // The stored number is cast straight to the enum, so a value with no matching member
            // still loads as an unnamed enum value.
            RelativeObjectType = (BaseObjectTypes)Convert.ToInt64(reader["RelativeObjectType"]);
            LastContractId = Convert.ToInt64(reader["LastContractId"]);
            LastContractNumber = reader["LastContractNumber"].ToString();
            LastContractClientId = Convert.ToInt64(reader["LastContractClientId"]);
            LastContractClientFio = reader["LastContractClientFio"].ToString();
        }

        /// <summary>
        /// Both hooks are empty, so add and update make no checks or adjustments before the
        /// parameters are bound.
        /// </summary>
        protected override void PreUpdate() { }
        protected override void PreAdd() { }

        /// <summary>
        /// Binds the insert parameters after the base ones. The names and values match
        /// UpdateAdditionalFields one for one, so a change to one list belongs in the other.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@warehouseId", _warehouseId);
            cmd.Parameters.AddWithValue("@warehouseName", _warehouseName);

            cmd.Parameters.AddWithValue("@nomenclatureId", _nomenclatureId);
            cmd.Parameters.AddWithValue("@nomenclatureName", _nomenclatureName);

            cmd.Parameters.AddWithValue("@realCount", _realCount);
            cmd.Parameters.AddWithValue("@realPrice", _realPrice);

            cmd.Parameters.AddWithValue("@groupId", _groupId);
            cmd.Parameters.AddWithValue("@groupName", (object)_groupName ?? DBNull.Value);

            // A null VendorCode or GroupName is passed as DBNull.
            cmd.Parameters.AddWithValue("@vendorCode", (object)_vendorCode ?? DBNull.Value);

            cmd.Parameters.AddWithValue("@contractId", _contractId);

            cmd.Parameters.AddWithValue("@contractNumber", _contractNumber);
            cmd.Parameters.AddWithValue("@ContractClientId", ContractClientId);
            cmd.Parameters.AddWithValue("@ContractClientFio", ContractClientFio);
            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            // The enum is passed as a long, which is the number LoadAdditionalFields reads back
            // with ToInt64 and casts to the enum.
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);

            cmd.Parameters.AddWithValue("@LastContractId", LastContractId);
            cmd.Parameters.AddWithValue("@LastContractNumber", LastContractNumber);
            cmd.Parameters.AddWithValue("@LastContractClientId", LastContractClientId);
            cmd.Parameters.AddWithValue("@LastContractClientFio", LastContractClientFio);
        }

        /// <summary>
        /// Binds the update parameters after the base ones, with the same names and values as the
        /// insert path.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@warehouseId", _warehouseId);
            cmd.Parameters.AddWithValue("@warehouseName", _warehouseName);

            cmd.Parameters.AddWithValue("@nomenclatureId", _nomenclatureId);
            cmd.Parameters.AddWithValue("@nomenclatureName", _nomenclatureName);

            cmd.Parameters.AddWithValue("@realCount", _realCount);
            cmd.Parameters.AddWithValue("@realPrice", _realPrice);

            cmd.Parameters.AddWithValue("@groupId", _groupId);
            cmd.Parameters.AddWithValue("@groupName", (object)_groupName ?? DBNull.Value);

            cmd.Parameters.AddWithValue("@vendorCode", (object)_vendorCode ?? DBNull.Value);

            cmd.Parameters.AddWithValue("@contractId", _contractId);
            cmd.Parameters.AddWithValue("@contractNumber", _contractNumber);
            cmd.Parameters.AddWithValue("@ContractClientId", ContractClientId);
            cmd.Parameters.AddWithValue("@ContractClientFio", ContractClientFio);
            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);
            cmd.Parameters.AddWithValue("@LastContractId", LastContractId);
            cmd.Parameters.AddWithValue("@LastContractNumber", LastContractNumber);
            cmd.Parameters.AddWithValue("@LastContractClientId", LastContractClientId);
            cmd.Parameters.AddWithValue("@LastContractClientFio", LastContractClientFio);
        }

        #endregion
    }
}
