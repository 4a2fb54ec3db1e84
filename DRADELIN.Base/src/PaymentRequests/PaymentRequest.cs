/*
 * Holds a payment request, a CalculationInfo whose PaymentObjectType every constructor forces to
 * PaymentRequest. It adds a request type, security-approval status fields, regular-payment
 * settings and a flag list. The flags live in one JSON string column: they are decoded lazily on
 * first read and re-encoded whenever they are set. The extra columns flow through
 * LoadAdditionalFields, AddAdditionalFields and UpdateAdditionalFields in the same order.
 * UpdatePaymentRequest and DeletePaymentRequest turn a false result from the base task call into
 * an exception, so a caller's transaction sees the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Money;
using DRADELIN.Base.Security;

namespace DRADELIN.Base.PaymentRequests
{
    public class PaymentRequest : CalculationInfo, ISecurityStatement, IFlags
    {
        public string AggregatedSecurityStatusString { get; set; } = "";
        public string LastSecurityStepCode { get; set; } = "";
        public string LastSecurityStepAuthorName { get; set; } = "";
        public PaymentRequestTypes PaymentRequestType { get; set; } = PaymentRequestTypes.Unknown;
        
        /// <summary>
        /// Each constructor sets PaymentObjectType after its base constructor has finished, so the
        /// value is PaymentRequest whatever the base assigned.
        /// </summary>
        public PaymentRequest()
        {
            PaymentObjectType = PayTypes.PaymentRequest;
        }

        public PaymentRequest(long id) : base(id)
        {
            PaymentObjectType = PayTypes.PaymentRequest;
        }

        public PaymentRequest(long id, IDbTransaction transaction) : base(id, transaction)
        {
            PaymentObjectType = PayTypes.PaymentRequest;
        }

        public PaymentRequest(OBBELOR.Libs.Services.Tasks.Task task) : base(task)
        {
            PaymentObjectType = PayTypes.PaymentRequest;
        }

        /// <summary>
        /// The transaction is cast to SqlTransaction, so any other IDbTransaction implementation
        /// throws InvalidCastException before the update runs.
        /// </summary>
        public void UpdatePaymentRequest(IDbTransaction transaction)
        {
            if (!this.UpdateTask((SqlTransaction)transaction))
            {
                throw new Exception("ошибка обновления заявки на оплату");
            }
        }

        public void DeletePaymentRequest(IDbTransaction transaction)
        {
            // Deletion requires an open transaction; a null one is rejected before any database
            // work.
            if (transaction == null) throw new Exception("transaction is null");
            if (!this.DeleteTask((SqlTransaction)transaction))
            {
                throw new Exception("ошибка удаления заявки на оплату");
            }
        }

        public override BaseObjectTypes BaseObjectType
        {
            get => BaseObjectTypes.PaymentRequest;
        }

        // агрегированный код статуса
        public long AggregatedSecurityStatusCode { get; set; }
        
        /// <summary>
        /// The long code is narrowed to int before the enum cast, and in an unchecked context large
        /// values wrap: for example, 4294967297 becomes 1.
        /// </summary>
        public SecurityStatementStates SecurityStatement => (SecurityStatementStates) (int) this.AggregatedSecurityStatusCode;
        public Dictionaries.DictValue AggregatedSecurityStatus => Security.Utils.GetStatusValue(this.AggregatedSecurityStatusString);

        public bool IsRegularPayment { get; set; }
        public PaymentRequestRegularType PaymentRequestRegularType { get; set; }
        /// <summary>
        /// Zero means no later copy exists yet. AutoCreateRegularPaymentRequests selects only rows
        /// with 0 here and then stores the new copy's Id, so each regular request is copied at most
        /// once.
        /// </summary>
        public long PaymentRequestRegularIdInFuture { get; set; }

        /// <summary>
        /// Cached decoded flags. The field stays null until Flags is first read or assigned.
        /// </summary>
        protected List<FlagInfo> _flags;

        private string FlagsString { get; set; } = "";
        

        public IEnumerable<FlagInfo> Flags
        {
            // On first read, FlagsString is deserialized with an empty list as the default, and a
            // null result is replaced by an empty list. The cached list is then returned even if
            // FlagsString is reloaded later.
            get => this._flags ?? (this._flags =
                       this.FlagsString.Deserialize(new List<FlagInfo> ()) ?? new List<FlagInfo>());
            set
            {
                // The incoming sequence is copied into a new list, and its JSON replaces
                // FlagsString, so the flags are persisted by the next add or update.
                this._flags = value.ToList();
                if (this._flags != null)
                {
                    this.FlagsString = Newtonsoft.Json.JsonConvert.SerializeObject(this._flags);
                }
                else
                {
                    this.FlagsString = "";
                }
            }
        }


        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // The enum columns are read as 64-bit numbers and cast directly, so an unknown stored
            // number becomes an undefined enum value.
            PaymentRequestType = (PaymentRequestTypes) Convert.ToInt64(reader["PaymentRequestType"]);
            AggregatedSecurityStatusCode = Convert.ToInt64(reader["AggregatedSecurityStatusCode"]);
            AggregatedSecurityStatusString = reader["AggregatedSecurityStatusString"].ToString();
            LastSecurityStepCode = reader["LastSecurityStepCode"].ToString();
            LastSecurityStepAuthorName = reader["LastSecurityStepAuthorName"].ToString();
            // Convert.ToBoolean accepts a bit or numeric column; a DBNull there throws
            // InvalidCastException.
            IsRegularPayment = Convert.ToBoolean(reader["IsRegularPayment"]);
            PaymentRequestRegularType = (PaymentRequestRegularType) Convert.ToInt64(reader["PaymentRequestRegularType"]);
            PaymentRequestRegularIdInFuture = Convert.ToInt64(reader["PaymentRequestRegularIdInFuture"]);
            // Only the raw JSON is refreshed here; any list already cached in _flags is left
            // unchanged.
            FlagsString = reader["Flags"].ToString();
        }

        protected override void PreUpdate()
        {
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            // Enums are bound as long values, and the boolean is bound as 0 or 1, so the numbers
            // match what LoadAdditionalFields converts back.
            cmd.Parameters.AddWithValue("@PaymentRequestType", (long) PaymentRequestType);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusCode", AggregatedSecurityStatusCode);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusString", AggregatedSecurityStatusString);
            cmd.Parameters.AddWithValue("@LastSecurityStepCode", LastSecurityStepCode);
            cmd.Parameters.AddWithValue("@LastSecurityStepAuthorName", LastSecurityStepAuthorName);
            cmd.Parameters.AddWithValue("@IsRegularPayment", Convert.ToInt64(IsRegularPayment));
            cmd.Parameters.AddWithValue("@PaymentRequestRegularType", Convert.ToInt64(PaymentRequestRegularType));
            cmd.Parameters.AddWithValue("@PaymentRequestRegularIdInFuture", PaymentRequestRegularIdInFuture);
            cmd.Parameters.AddWithValue("@Flags", FlagsString);

        }

        /// <summary>
        /// Binds the same parameters as AddAdditionalFields; the two methods must stay in step with
        /// each other and with LoadAdditionalFields.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@PaymentRequestType", (long) PaymentRequestType);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusCode", AggregatedSecurityStatusCode);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusString", AggregatedSecurityStatusString);
            cmd.Parameters.AddWithValue("@LastSecurityStepCode", LastSecurityStepCode);
            cmd.Parameters.AddWithValue("@LastSecurityStepAuthorName", LastSecurityStepAuthorName);
            cmd.Parameters.AddWithValue("@IsRegularPayment", Convert.ToInt64(IsRegularPayment));
            cmd.Parameters.AddWithValue("@PaymentRequestRegularType", Convert.ToInt64(PaymentRequestRegularType));
            cmd.Parameters.AddWithValue("@PaymentRequestRegularIdInFuture", PaymentRequestRegularIdInFuture);
            cmd.Parameters.AddWithValue("@Flags", FlagsString);
        }

        protected override void PreAdd()
        {
            
        }

    }
}
