/*
 * Records one change of a request's working state as a row in the request state log table, built
 * on the generic SmartTask persistence base. Request id, working state, contract id and request
 * creation date are kept in inherited generic slots. Deal sum, deal profit and contract number are
 * extra columns that this class reads and writes itself by extending the base load, insert and
 * update hooks.
 */
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Requests.RequestStateLog
{
    public class StateLogItem : SmartTask
    {
        /// <summary>
        /// The base class uses this name to pick its table, and it comes from the shared constant,
        /// so the factory works against the same table.
        /// </summary>
        protected override string GetTableName()
        {
            return Config.DbTableName;
        }


        public string ContractNumber { get; set; } = "";


        public StateLogItem() : base() { }

        public StateLogItem(long id) : base(id) { }

        public StateLogItem(long id, IDbTransaction transaction) : base(id, transaction) { }

        public StateLogItem(Task task) : base(task) { }

        public long RequestId
        {
            get
            {
                return Object1; 
            }
            set
            {
                Object1 = value;
            }
        }

        /// <summary>
        /// Stored as the enum's numeric value in the inherited Object2 slot; the getter casts it
        /// back without checking that the number is a defined member.
        /// </summary>
        public RequestWorkingState WorkingState
        {
            get
            {
                return (RequestWorkingState)Object2;
            }
            set
            {
                Object2 = (long)value;
            }
        }

        public long ContractId
        {
            get
            {
                return Object3;
            }
            set
            {
                Object3 = value;
            }
        }

        /// <summary>
        /// Mapped onto the inherited StartTime, so that slot holds the request's creation date.
        /// </summary>
        public System.DateTime RequestCreationDate
        {
            get
            {
                return StartTime;
            }
            set
            {
                StartTime = value;
            }
        }

        public double DealSum { get; set; }
        
        public double DealProfit { get; set; }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            DealSum = System.Convert.ToDouble(reader["DealSum"], CultureInfo.InvariantCulture);
            DealProfit = System.Convert.ToDouble(reader["DealProfit"], CultureInfo.InvariantCulture);
            ContractNumber = reader["ContractNumber"].ToString();
        }

        protected override void PreUpdate()
        {

        }

        protected override void PreAdd()
        {

        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // Base parameters are added first, and insert and update then add the same three names
            // that LoadAdditionalFields reads back as columns.
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@DealSum", DealSum);
            cmd.Parameters.AddWithValue("@DealProfit", DealProfit);
            cmd.Parameters.AddWithValue("@ContractNumber", ContractNumber);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@DealSum", DealSum);
            cmd.Parameters.AddWithValue("@DealProfit", DealProfit);
            cmd.Parameters.AddWithValue("@ContractNumber", ContractNumber);
        }
    }
}
