/*
 * Holds one named set of column settings for a table view, tied to a user and a module and stored
 * in the TableViewSettings table. Each property setter raises the Changed flag named in its
 * TaskProperty attribute. The column list is kept in Data as JSON, read with GetSettings and
 * written with SetData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.TableViewSettings
{
    public class TableViewSettings : VerySmartTask<long>
    {
        public const string TableName = "TableViewSettings";

        /// <summary>
        /// Property group names used by TaskProperty: UserId is in Binding, and the other three
        /// properties are in Core.
        /// </summary>
        private const string BindingPg = "Binding";
        private const string CorePg = "Core";

        private const string SettingsNameDefaultValue = "";
        private string _settingsName = SettingsNameDefaultValue;
        /// <summary>
        /// Any assignment to SettingsName sets this to true, even when the value is the same, and
        /// the setter never clears it.
        /// </summary>
        public bool SettingsNameChanged { get; set; }
        [TaskProperty(DefaultValue = SettingsNameDefaultValue, PropertyGroup = CorePg, IsChangedName = "SettingsNameChanged")]
        public string SettingsName
        {
            get { return _settingsName; }
            set
            {
                _settingsName = value;
                SettingsNameChanged = true;
            }
        }

        /// <summary>
        /// -1 is the default UserId until one is assigned.
        /// </summary>
        private const long UserIdDefaultValue = -1;
        private long _userId = UserIdDefaultValue;
        public bool UserIdChanged { get; set; }
        [TaskProperty(DefaultValue = UserIdDefaultValue, PropertyGroup = BindingPg, IsChangedName = "UserIdChanged")]
        public long UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                UserIdChanged = true;
            }
        }

        private const string DataDefaultValue = "";
        private string _data = DataDefaultValue;
        public bool DataChanged { get; set; }
        [TaskProperty(DefaultValue = DataDefaultValue, PropertyGroup = CorePg, IsChangedName = "DataChanged")]
        public string Data
        {
            get { return _data; }
            set
            {
                _data = value;
                DataChanged = true;
            }
        }

        private const string ModuleIdDefaultValue = "";
        private string _moduleId = ModuleIdDefaultValue;
        public bool ModuleIdChanged { get; set; }
        [TaskProperty(DefaultValue = ModuleIdDefaultValue, PropertyGroup = CorePg, IsChangedName = "ModuleIdChanged")]
        public string ModuleId
        {
            get { return _moduleId; }
            set
            {
                _moduleId = value;
                ModuleIdChanged = true;
            }
        }

        public List<ColumnSettings> GetSettings()
        {
            // An empty Data string, or the JSON literal null, deserializes to null, which is
            // replaced by an empty list. Malformed JSON throws.
            var data = (List<ColumnSettings>)JsonConvert.DeserializeObject(Data, typeof(List<ColumnSettings>));
            return data ?? new List<ColumnSettings>();
        }

        public void SetData(List<ColumnSettings> data)
        {
            // Assigning through Data also sets DataChanged. A null list is stored as the text
            // null, which GetSettings reads back as an empty list.
            Data = JsonConvert.SerializeObject(data);
        }

        protected override string GetTableName()
        {
            return TableName;
        }
    }
}
