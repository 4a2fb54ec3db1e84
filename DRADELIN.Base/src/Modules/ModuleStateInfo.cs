/*
 * Stores a user's per-module UI state as rows of the ModuleStateInfo table, and loads it back
 * through a factory. Each persisted property raises its own changed flag on every set; the
 * TaskProperty attribute links the property to that flag, its default and its group. Filter state
 * is held as a JSON string and converted to and from FilterStateInfo on access. The factory can
 * query by user, by user and exact module id, or by user and module id prefix.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Modules
{
    /// <summary>
    /// Filter and paging state of a module, serialized to JSON under the property names given in
    /// the attributes.
    /// </summary>
    public class FilterStateInfo
    {
        

        [JsonProperty("DataPerPageCount")] 
        public long DataPerPageCount { get; set; }

        [JsonProperty("CurrentPage")]
        public long CurrentPage { get; set; }

        [JsonProperty("CurrentViewId")]
        public long CurrentViewId { get; set; }

        [JsonProperty("CurrentFilterId")]
        public long CurrentFilterId { get; set; }

        [JsonProperty("IsFilterCollapsed")]
        public bool IsFilterCollapsed { get; set; }

        [JsonProperty("CurrentFilterData")]
        public string CurrentFilterDataString { get; set; }


        /// <summary>
        /// Parsed from CurrentFilterDataString on every read; changing the returned dictionary does
        /// not change the stored string.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> CurrentFilterData =>
            CurrentFilterDataString.Deserialize<Dictionary<string, string>>();

    }


    /// <summary>Описание состояния модуля.
    /// Поля:
    /// ModuleId - Id модуля, для которого создано состояние.
    /// UserId - Id пользователя.
    /// FilterStateStr - JSON строка, которая хранит данные о состоянии фильтра для модуля.
    /// OrderColumnIndex - Индекс столбца, по которуму идет сортировка. 
    /// Если отрицательный, сортировка вообще не производится.
    /// OrderDirection - Направление сортировки. 
    /// Если равно нулю, то порядок node->Nodes[не важно].Order.OrdNum, иначе обратный.
    /// </summary>
    public class ModuleStateInfo : VerySmartTask<long>
    {
        /// <summary>
        /// Shared with the factory so both read and write the same table.
        /// </summary>
        public const string TableName = "ModuleStateInfo";


        /// <summary>
        /// Group names placed on the TaskProperty attributes: UserId goes under Binding, the other
        /// stored fields under Core.
        /// </summary>
        private const string BindingPg = "Binding";
        private const string CorePg = "Core";

        #region ModuleId

        private const string ModuleIdDefaultValue = "";

        public ModuleStateInfo()
        {
        }

        private string _moduleId = ModuleIdDefaultValue;

        /// <summary>
        /// Set by the ModuleId setter even when the new value equals the old one.
        /// </summary>
        public bool ModuleIdChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ModuleIdChanged), DefaultValue = ModuleIdDefaultValue, PropertyGroup = CorePg)]
        public string ModuleId
        {
            get { return _moduleId; }
            // Every assignment marks the field as changed, including one that repeats the current
            // value.
            set
            {
                _moduleId = value;
                ModuleIdChanged = true;
            }
        }

        #endregion

        #region UserId

        private const long UserIdDefaultValue = 0;

        private long _userId;

        public bool UserIdChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(UserIdChanged), DefaultValue = UserIdDefaultValue, PropertyGroup = BindingPg)]
        public long UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                UserIdChanged = true;
            }
        }

        #endregion

        #region FilterStateStr

        private const string FilterStateStrDefaultValue = "";

        private string _filterStateStr = FilterStateStrDefaultValue;


        public bool FilterStateStrChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(FilterStateStrChanged), DefaultValue = FilterStateStrDefaultValue, PropertyGroup = CorePg)]
        public string FilterStateStr
        {
            get { return _filterStateStr; }
            set
            {
                _filterStateStr = value;
                FilterStateStrChanged = true;
            }
        }

        /// <summary>
        /// The getter parses FilterStateStr each time, so a changed FilterStateInfo is stored only
        /// when it is assigned back through the setter.
        /// </summary>
        public FilterStateInfo FilterState
        {
            get { return FilterStateStr.Deserialize<FilterStateInfo>(); }
            // Assigning goes through FilterStateStr, so FilterStateStrChanged is set as well.
            set { FilterStateStr = value.Serialize(); }
        }


        #endregion

        #region OrederColumnIndex

        private const int OrderColumnIndexDefaultValue = 0;

        private int _orderColumnIndex;


        public bool OrderColumnIndexChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(OrderColumnIndexChanged), DefaultValue = OrderColumnIndexDefaultValue, PropertyGroup = CorePg)]
        public int OrderColumnIndex
        {
            get { return _orderColumnIndex; }
            set
            {
                _orderColumnIndex = value;
                OrderColumnIndexChanged = true;
            }
        }

        #endregion

        #region OrderDirection

        private const int OrderDirectionDefaultValue = 0;

        private int _orderDirection;

        public bool OrderDirectionChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(OrderDirectionChanged), DefaultValue = OrderDirectionDefaultValue, PropertyGroup = CorePg)]
        public int OrderDirection
        {
            get { return _orderDirection; }
            set
            {
                _orderDirection = value;
                OrderDirectionChanged = true;
            }
        }

        #endregion


        /// <summary>
        /// Returns the same constant that the factory uses as its table name.
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }
    }

    /// <summary>
    /// Builds filtered queries against the ModuleStateInfo table for a user's module states.
    /// </summary>
    public class ModuleStateInfoFactory : DefaultMyVerySmartTaskItemsFactory<ModuleStateInfo, long>
    {
        protected override string TableName => ModuleStateInfo.TableName;

        /// <summary>
        /// Matches both UserId and ModuleId exactly and returns the first row found, or null when
        /// none match.
        /// </summary>
        public ModuleStateInfo GetModuleState(long? userId, string moduleId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;

            var where = new StringBuilder();
            AppendFilter(filter, where, userId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(filter, where, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");
            // The conditions collected in the builder are appended to any additional filter
            // already present.
            filter.AdditionalFilter += where.ToString();

            return GetByFilter(filter, transaction).FirstOrDefault();
        }

        /// <summary>
        /// All state rows stored for the user; ModuleManager uses this to fill its state cache.
        /// </summary>
        public IEnumerable<ModuleStateInfo> GetAllModuleStatesForUser(long? userId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;

            var where = new StringBuilder();
            AppendFilter(filter, where, userId, null, Conditions.Equal, "UserId", "UserId");
            filter.AdditionalFilter += where.ToString();

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Prefix match on ModuleId: "Orders" matches "Orders", "Orders_12" and also
        /// "OrdersArchive". An empty or null moduleId leaves only the user condition, so every
        /// state of that user is returned.
        /// </summary>
        public IEnumerable<ModuleStateInfo> GetStatesByParentModule(long? userId, string moduleId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;

            var where = new StringBuilder();
            AppendFilter(filter, where, userId, null, Conditions.Equal, "UserId", "UserId");
            if (!string.IsNullOrEmpty(moduleId))
                AppendFilter(filter, where, $"{moduleId}%", null, Conditions.Like, "ModuleId", "ModuleId");
            filter.AdditionalFilter += where.ToString();

            return GetByFilter(filter, transaction);
        }
    }
}
