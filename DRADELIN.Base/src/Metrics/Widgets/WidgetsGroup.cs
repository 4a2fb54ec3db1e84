using System.Collections.Generic;
using Newtonsoft.Json;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Metrics.Widgets
{
    /// <summary>
    /// A group of metric widgets of a user, shown also to the users and roles it is shared with.
    /// The widgets and the sharing lists are kept as JSON strings; the lists are matched by
    /// substring in WidgetsGroupsFactory.
    /// </summary>
    public class WidgetsGroup : VerySmartTask<long>
    {
        public const string TableName = "WidgetsGroups";

        private const string CorePg = "Core";

        public WidgetsGroup()
        {
        }

        #region UserCode

        public bool UserCodeChanged { get; set; }

        private long _userCode;

        /// <summary> Owner of the group </summary>
        [TaskProperty(IsChangedName = nameof(UserCodeChanged), DefaultValue = 0L, PropertyGroup = CorePg)]
        public long UserCode
        {
            get { return _userCode; }
            set
            {
                _userCode = value;
                UserCodeChanged = true;
            }
        }

        /// <summary>
        /// The owner; setting it sets UserCode.
        /// </summary>
        [JsonIgnore]
        public User Author
        {
            get { return UserCode > 0 ? UserItemsFactory.Instance.GetUser(UserCode) : null; }
            set { UserCode = value?.ID ?? 0L; }
        }

        #endregion

        #region GroupName

        public bool GroupNameChanged { get; set; }

        private string _groupName = "";

        [TaskProperty(IsChangedName = nameof(GroupNameChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                GroupNameChanged = true;
            }
        }

        #endregion

        #region GroupOrder

        public bool GroupOrderChanged { get; set; }

        private int _groupOrder;

        [TaskProperty(IsChangedName = nameof(GroupOrderChanged), DefaultValue = 0, PropertyGroup = CorePg)]
        public int GroupOrder
        {
            get { return _groupOrder; }
            set
            {
                _groupOrder = value;
                GroupOrderChanged = true;
            }
        }

        #endregion

        #region WidgetList

        public bool WidgetListStringChanged { get; set; }

        private string _widgetListString = "";

        [TaskProperty(IsChangedName = nameof(WidgetListStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string WidgetListString
        {
            get { return _widgetListString; }
            set
            {
                _widgetListString = value;
                WidgetListStringChanged = true;
            }
        }

        /// <summary>
        /// Read from WidgetListString on each access; assign the list back to keep changes.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<WidgetInfo> WidgetList
        {
            get { return WidgetListString.Deserialize<List<WidgetInfo>>(null) ?? new List<WidgetInfo>(); }
            set { WidgetListString = JsonConvert.SerializeObject(value ?? new List<WidgetInfo>()); }
        }

        #endregion

        #region Sharing

        public bool TargetUserCodesStringChanged { get; set; }

        private string _targetUserCodesString = "";

        /// <summary> JSON array of the user ids the group is shared with </summary>
        [TaskProperty(IsChangedName = nameof(TargetUserCodesStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string TargetUserCodesString
        {
            get { return _targetUserCodesString; }
            set
            {
                _targetUserCodesString = value;
                TargetUserCodesStringChanged = true;
            }
        }

        [JsonIgnore]
        public List<long> TargetUserCodes
        {
            get { return TargetUserCodesString.Deserialize<List<long>>(null) ?? new List<long>(); }
            set { TargetUserCodesString = JsonConvert.SerializeObject(value ?? new List<long>()); }
        }

        public bool TargetRoleCodesStringChanged { get; set; }

        private string _targetRoleCodesString = "";

        /// <summary> JSON array of the role ids (as strings) the group is shared with </summary>
        [TaskProperty(IsChangedName = nameof(TargetRoleCodesStringChanged), DefaultValue = "", PropertyGroup = CorePg)]
        public string TargetRoleCodesString
        {
            get { return _targetRoleCodesString; }
            set
            {
                _targetRoleCodesString = value;
                TargetRoleCodesStringChanged = true;
            }
        }

        [JsonIgnore]
        public List<string> TargetRoles
        {
            get { return TargetRoleCodesString.Deserialize<List<string>>(null) ?? new List<string>(); }
            set { TargetRoleCodesString = JsonConvert.SerializeObject(value ?? new List<string>()); }
        }

        #endregion

        protected override string GetTableName()
        {
            return TableName;
        }
    }
}
