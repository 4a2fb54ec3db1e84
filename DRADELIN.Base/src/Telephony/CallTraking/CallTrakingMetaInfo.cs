/*
 * Stores call-tracking metadata for a client phone call as a task row: provider, call id, client
 * phone and a JSON string of MetaInfoObject. MetaInfoString is what is read from and written to
 * the database, while MetaInfo is a lazily parsed copy of it. The PreAdd and PreUpdate hooks
 * serialise that copy back into the string before the base class runs the insert or update, so
 * edits to MetaInfo's properties reach the row.
 */
using System;
using System.Threading.Tasks;

using System.Data;
using System.Data.SqlClient;

using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Task = OBBELOR.Libs.Services.Tasks.Task;

namespace DRADELIN.Base.Telephony.CallTraking
{
    public class CallTrakingMetaInfo : DRADELIN.Base.Common.OldTasks.SmartTask
    {
        /// <summary>
        /// Cache behind MetaInfo, where null means it has not yet been parsed from MetaInfoString.
        /// </summary>
        private MetaInfoObject _metaInfo = null;

        public string DataProvider { get; set; } = "";
        public string MetaInfoString { get; private set; } = "";
        public string CallId { get; set; } = "";
        public string ClientPhone { get; set; } = "";

        public CallTrakingMetaInfo(){}
        public CallTrakingMetaInfo(long id) : base(id) { }
        public CallTrakingMetaInfo(long id, IDbTransaction transaction) : base(id, transaction) { }
        public CallTrakingMetaInfo(Task task) : base(task) { }
        /// <summary>
        /// Shares the table name with the factory, so loads and saves by this class hit the same
        /// table.
        /// </summary>
        protected override string GetTableName() => CallTrakingMetaInfoFactory.TableName;

        /// <summary>
        /// The getter parses MetaInfoString once and caches the result. When the string is empty it
        /// caches a new empty object instead, so callers never get null from a blank row. The
        /// setter rewrites the JSON string and replaces the cache.
        /// </summary>
        public MetaInfoObject MetaInfo
        {
            get
            {
                if (_metaInfo == null)
                {
                    if (!String.IsNullOrEmpty(MetaInfoString))
                    {
                        _metaInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(MetaInfoString,
                            typeof(MetaInfoObject), Config.JsonDateFormatSettings) as MetaInfoObject;
                    }
                    else
                    {
                        _metaInfo = new MetaInfoObject();
                    }
                }
                return _metaInfo;
            }
            set
            {
                _metaInfo = value;
                SetCurrentMetaInfo(value);
            }
        }
        
        /// <summary>
        /// Passing null clears the string to empty, so the next MetaInfo read yields a new empty
        /// object rather than null.
        /// </summary>
        protected void SetCurrentMetaInfo(MetaInfoObject metaInfo)
        {
            if(metaInfo == null)
            {
                MetaInfoString = "";
                return;
            }

            MetaInfoString = Newtonsoft.Json.JsonConvert.SerializeObject(metaInfo, Config.JsonDateFormatSettings);
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            // Each column is read with ToString, so a DBNull value becomes an empty string.
            MetaInfoString = reader["MetaInfoString"].ToString();
            DataProvider = reader["DataProvider"].ToString();
            CallId = reader["CallId"].ToString();
            ClientPhone = reader["ClientPhone"].ToString();
        }

        protected override void PreUpdate()
        {
            // Goes through the getter rather than the field. A row never read as an object is
            // therefore parsed and written back, and an empty string is saved as the JSON of a new
            // empty object.
            SetCurrentMetaInfo(MetaInfo);
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            // These are the same four parameters as in UpdateAdditionalFields, added after the
            // base class's own.
            cmd.Parameters.AddWithValue("@MetaInfoString", MetaInfoString);
            cmd.Parameters.AddWithValue("@DataProvider", DataProvider);
            cmd.Parameters.AddWithValue("@CallId", CallId);
            cmd.Parameters.AddWithValue("@ClientPhone", ClientPhone);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@MetaInfoString", MetaInfoString);
            cmd.Parameters.AddWithValue("@DataProvider", DataProvider);
            cmd.Parameters.AddWithValue("@CallId", CallId);
            cmd.Parameters.AddWithValue("@ClientPhone", ClientPhone);
        }

        /// <summary>
        /// Writes the cached object, if any, back to JSON before an add, so changes made to
        /// MetaInfo's properties are saved.
        /// </summary>
        protected override void PreAdd()
        {
            if (_metaInfo != null)
            {
                SetCurrentMetaInfo(_metaInfo);
            }
        }
    }
}
