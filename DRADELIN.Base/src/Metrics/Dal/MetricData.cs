using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Metrics.Common;

namespace DRADELIN.Base.Metrics.Dal
{
    /// <summary>
    /// Saved settings of a widget's metric: the metric class, what it aggregates, its groupings,
    /// the date field of its period and its filter. The aggregate and the groupings are kept as
    /// JSON strings.
    /// </summary>
    public class MetricData : VerySmartTask<long>
    {
        public const string TableName = "MetricData";

        private const string CorePg = "Core";

        #region MetricClassId

        public bool MetricClassIdChanged { get; set; }

        private string _metricClassId = "";

        /// <summary> Id of the ModuleMetric class (MetricsManager key) </summary>
        [TaskProperty(IsChangedName = nameof(MetricClassIdChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string MetricClassId
        {
            get { return _metricClassId; }
            set
            {
                _metricClassId = value;
                MetricClassIdChanged = true;
            }
        }

        #endregion

        #region ScalarData

        public bool ScalarDataStringChanged { get; set; }

        private string _scalarDataString = "";

        [TaskProperty(IsChangedName = nameof(ScalarDataStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string ScalarDataString
        {
            get { return _scalarDataString; }
            set
            {
                _scalarDataString = value;
                ScalarDataStringChanged = true;
            }
        }

        /// <summary>
        /// Read from ScalarDataString on each access; assign it back to keep changes.
        /// </summary>
        [JsonIgnore]
        public ScalarData ScalarData
        {
            get { return ScalarDataString.Deserialize<ScalarData>(null); }
            set { ScalarDataString = value == null ? "" : JsonConvert.SerializeObject(value); }
        }

        #endregion

        #region GroupingData

        public bool GroupingDataStringChanged { get; set; }

        private string _groupingDataString = "";

        [TaskProperty(IsChangedName = nameof(GroupingDataStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string GroupingDataString
        {
            get { return _groupingDataString; }
            set
            {
                _groupingDataString = value;
                GroupingDataStringChanged = true;
            }
        }

        /// <summary>
        /// Grouping keys; read from GroupingDataString on each access.
        /// </summary>
        [JsonIgnore]
        public string[] GroupingData
        {
            get { return GroupingDataString.Deserialize<string[]>(null) ?? new string[0]; }
            set { GroupingDataString = JsonConvert.SerializeObject(value ?? new string[0]); }
        }

        #endregion

        #region DateTimeFieldString

        public bool DateTimeFieldStringChanged { get; set; }

        private string _dateTimeFieldString = "";

        /// <summary> Key of the period's date field (ModuleMetric.NowDateKey: current moment) </summary>
        [TaskProperty(IsChangedName = nameof(DateTimeFieldStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string DateTimeFieldString
        {
            get { return _dateTimeFieldString; }
            set
            {
                _dateTimeFieldString = value;
                DateTimeFieldStringChanged = true;
            }
        }

        #endregion

        #region FilterData

        public bool FilterDataChanged { get; set; }

        private string _filterData = "";

        /// <summary> Saved filter of the metric (its FilterDataString) </summary>
        [TaskProperty(IsChangedName = nameof(FilterDataChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string FilterData
        {
            get { return _filterData; }
            set
            {
                _filterData = value;
                FilterDataChanged = true;
            }
        }

        #endregion

        protected override string GetTableName()
        {
            return TableName;
        }
    }
}
