/*
 * Represents one row of the recording_action table as a SmartTask with an action type, a subaction
 * string, three counters and two detail texts. The base task code calls LoadAdditionalFields when
 * reading and AddAdditionalFields or UpdateAdditionalFields when writing, and both writers bind
 * the same parameter names. The item also presents itself as a base object for logging, built from
 * its id, title and creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRADELIN.Base.Common.OldTasks;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Base.RecordingAction
{
    public class RecordingActionItem : SmartTask, IBaseObject
    {
        protected override string GetTableName()
        { 
            return "recording_action";
        }

        public ActionTypes ActionType { get; set; } = ActionTypes.None;
        public string SubActionTypeStr { get; set; } = "";

        public long BaseObjectId => Id;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.RequestBigDataItem;

        public string BaseObjectName => Title;

        public DateTime BaseObjectDate => CreationTime;

        /// <summary>
        /// Stores the enum as its number in text form, so 3 becomes "3"; reading fails when
        /// SubActionTypeStr is empty or not numeric, because Convert.ToInt32 cannot parse it.
        /// </summary>
        public VinInfoCheckType ChecksSubActionType
        {
            set { SubActionTypeStr = ((int)value).ToString(); }
            get { return (VinInfoCheckType)Convert.ToInt32(SubActionTypeStr); }
        }

        public long TotalCount { get; set; }
        public long SuccessCount { get; set; }
        public long FailedCount { get; set; }

        public string SuccessDetail { get; set; } = "";
        public string FailedDetail { get; set; } = "";

        /// <summary>
        /// Write-only shortcuts that store ids in the same "1, 2, 3" form that the factory splits
        /// on commas when merging.
        /// </summary>
        public List<long> SuccessIds { set { SuccessDetail = String.Join(", ", value); } }
        public List<long> FailedIds { set { FailedDetail = String.Join(", ", value); } }

        public RecordingActionItem()
        {
        }

        public RecordingActionItem(long id) : base(id)
        {
        }

        public RecordingActionItem(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public RecordingActionItem(OBBELOR.Libs.Services.Tasks.Task task) : base(task)
        {
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            ActionType = (ActionTypes)Convert.ToInt32(reader["ActionType"]);
            // A database null turns into an empty string through ToString, so the string fields
            // are never null after loading.
            SubActionTypeStr = reader["SubActionTypeStr"].ToString();

            TotalCount = Convert.ToInt64(reader["TotalCount"]);
            SuccessCount = Convert.ToInt64(reader["SuccessCount"]);
            FailedCount = Convert.ToInt64(reader["FailedCount"]);

            SuccessDetail = reader["SuccessDetail"].ToString();
            FailedDetail = reader["FailedDetail"].ToString();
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
            // The add and update parameter sets must stay identical, since both commands expect
            // the same names.
            cmd.Parameters.AddWithValue("@ActionType", ActionType);
            cmd.Parameters.AddWithValue("@SubActionTypeStr", SubActionTypeStr);

            cmd.Parameters.AddWithValue("@TotalCount", TotalCount);
            cmd.Parameters.AddWithValue("@SuccessCount", SuccessCount);
            cmd.Parameters.AddWithValue("@FailedCount", FailedCount);
            cmd.Parameters.AddWithValue("@SuccessDetail", SuccessDetail);            
            cmd.Parameters.AddWithValue("@FailedDetail", FailedDetail);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@ActionType", ActionType);
            cmd.Parameters.AddWithValue("@SubActionTypeStr", SubActionTypeStr);

            cmd.Parameters.AddWithValue("@TotalCount", TotalCount);
            cmd.Parameters.AddWithValue("@SuccessCount", SuccessCount);
            cmd.Parameters.AddWithValue("@FailedCount", FailedCount);
            cmd.Parameters.AddWithValue("@SuccessDetail", SuccessDetail);
            cmd.Parameters.AddWithValue("@FailedDetail", FailedDetail);
        }
    }
}
