/*
 * Holds a payment order record in the "paymentOrders" table on top of the SmartTask base. It adds
 * columns for the amount, the linked object, the operation, the manager, the company, an external
 * number, a status and a bank type. LoadAdditionalFields reads these columns after the base fields
 * are read, and AddAdditionalFields and UpdateAdditionalFields bind the same names as SQL
 * parameters after the base ones. Through IBaseObject the order presents itself with the fixed
 * type PaymentOrder, its Id, its Title and its CreationTime.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.PaymentOrders
{
    public class PaymentOrderItem : SmartTask, IBaseObject, IBaseObject<long>
    {
        public string OperationName { get; set; } = "";
        
        public PaymentOrderItem() {}
        public PaymentOrderItem(long id) : base(id) {}
        public PaymentOrderItem(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public PaymentOrderItem(OBBELOR.Libs.Services.Tasks.Task task) : base(task) {}

        /// <summary>
        /// Returns this class's static TableName, which hides any base member of the same name, so
        /// the base persistence code works against "paymentOrders".
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }

        public new static string TableName = "paymentOrders";
        public decimal Summ { get; set; }
        public long LinkedObjectId { get; set; }
        /// <summary>
        /// Unlike OperationName, these strings start as null. A parameter whose value is null is
        /// not sent by SqlClient, so set them before a fresh instance is added.
        /// </summary>
        public string LinkedObjectName { get; set; }
        public Common.BaseObjects.BaseObjectTypes LinkedObjectType { get; set; }
        public long OperationId { get; set; }
        public long ManagerId { get; set; }
        public long CompanyId { get; set; }
        public string ManagerName { get; set; }
        public string ExternalNumber { get; set; }

        public Integration.PaymentOrders.PaymentOrderStates OrderStatus { get; set; }
        public Integration.PaymentOrders.PaymentOrderBankTypes BankType { get; set; }


        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // Convert throws InvalidCastException on DBNull, so every numeric column read here
            // must be non-null. The string columns, read with ToString, come back as "" when NULL.
            Summ = Convert.ToDecimal(reader["Summ"]);
            LinkedObjectId = Convert.ToInt64(reader["LinkedObjectId"]);
            LinkedObjectName = reader["LinkedObjectName"].ToString();
            // The stored integer is cast without a range check, so a number with no matching
            // member is kept as an undefined enum value rather than rejected.
            LinkedObjectType = (Common.BaseObjects.BaseObjectTypes) Convert.ToInt32(reader["LinkedObjectType"]);
            OperationId = Convert.ToInt64(reader["OperationId"]);
            OperationName = reader["OperationName"].ToString();
            ManagerId = Convert.ToInt64(reader["ManagerId"]);
            CompanyId = Convert.ToInt64(reader["CompanyId"]);
            ManagerName = reader["ManagerName"].ToString();
            ExternalNumber = reader["ExternalNumber"].ToString();
            OrderStatus = (Integration.PaymentOrders.PaymentOrderStates) Convert.ToInt32(reader["OrderStatus"]);
            BankType = (Integration.PaymentOrders.PaymentOrderBankTypes) Convert.ToInt32(reader["BankType"]);
        }

        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@Summ", Summ);
            cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);
            // The enum is bound as-is, and SqlClient infers its SQL type from the enum's
            // underlying integer type.
            cmd.Parameters.AddWithValue("@LinkedObjectType", LinkedObjectType);
            cmd.Parameters.AddWithValue("@OperationId", OperationId);
            cmd.Parameters.AddWithValue("@OperationName", OperationName);
            cmd.Parameters.AddWithValue("@ManagerId", ManagerId);
            cmd.Parameters.AddWithValue("@CompanyId", CompanyId);
            cmd.Parameters.AddWithValue("@ManagerName", ManagerName);
            cmd.Parameters.AddWithValue("@ExternalNumber", ExternalNumber);
            cmd.Parameters.AddWithValue("@OrderStatus", OrderStatus);
            cmd.Parameters.AddWithValue("@BankType", BankType);
        }

        /// <summary>
        /// Binds exactly the same parameter set as AddAdditionalFields, so a new column has to be
        /// added to both methods and to LoadAdditionalFields.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@Summ", Summ);
            cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);
            cmd.Parameters.AddWithValue("@LinkedObjectType", LinkedObjectType);
            cmd.Parameters.AddWithValue("@OperationId", OperationId);
            cmd.Parameters.AddWithValue("@OperationName", OperationName);
            cmd.Parameters.AddWithValue("@ManagerId", ManagerId);
            cmd.Parameters.AddWithValue("@CompanyId", CompanyId);
            cmd.Parameters.AddWithValue("@ManagerName", ManagerName);
            cmd.Parameters.AddWithValue("@ExternalNumber", ExternalNumber);
            cmd.Parameters.AddWithValue("@OrderStatus", OrderStatus);
            cmd.Parameters.AddWithValue("@BankType", BankType);
        }

        /// <summary>
        /// The IBaseObject view maps onto inherited task fields: Title serves as the display name
        /// and CreationTime as the object date.
        /// </summary>
        public long BaseObjectId => Id;
        public Common.BaseObjects.BaseObjectTypes BaseObjectType => Common.BaseObjects.BaseObjectTypes.PaymentOrder;
        public string BaseObjectName => Title;
        public DateTime BaseObjectDate => CreationTime;
    }
}
