/*
 * Stores one saved filter for a module in the "ModuleFilters" table through the VerySmartTask
 * base. The filter values live as JSON text in Data, and the disabled control names live as JSON
 * text in DisabledControlsStr. The typed accessors convert between those strings and a dictionary
 * or list. Every persisted property setter raises its own Changed flag, and each TaskProperty
 * attribute names that flag through IsChangedName. ToDto gathers the id, the name, the disabled
 * controls and the decoded values into a ModuleFilterDto.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.ModuleFilter
{
    public class ModuleFilter : VerySmartTask<long>
    {
        /// <summary>
        /// This is public so that ModuleFilterFactory reads the same table that GetTableName
        /// reports for writes.
        /// </summary>
        public const string TableName = "ModuleFilters";
        #region свойства и поля

        #region PropertyGroupNames

        /// <summary>
        /// These names are passed as PropertyGroup: UserId alone goes into Binding, and every other
        /// persisted property goes into Core.
        /// </summary>
        const string BindingPg = "Binding";
        const string CorePg = "Core";

        #endregion

        #region Field default values

        /// <summary>
        /// Each constant serves both as the field initializer and as the attribute DefaultValue, so
        /// the two stay equal only as long as both read the same constant.
        /// </summary>
        const string  FilterNameDefaultValue = @"";
        const long    UserIdDefaultValue = -1;
        const string  DataDefaultValue = @"";
        const string  ModuleIdDefaultValue = @"";
        const string  DisabledControlsStrDefaultValue = @"";

        #endregion

        #region Методы
        public Dictionary<string, string> GetFilterValues()
        {
            // With the empty default Data, Newtonsoft returns null rather than an empty
            // dictionary, so callers must handle null, as ToDto does. JSON that is not an object
            // of string pairs throws.
            return (Dictionary<string, string>)JsonConvert.DeserializeObject(Data, typeof(Dictionary<string, string>));
        }

        public void SetData(Dictionary<string, string> data)
        {
            // Assigning through the Data setter sets DataChanged. A null dictionary is stored as
            // the text "null", which GetFilterValues reads back as null.
            Data = JsonConvert.SerializeObject(data);
        }

        public List<string> DisabledControls
        {
            // Whenever the extension yields null, a new empty list is returned instead. The stored
            // text changes only through the setter, so an edited list must be assigned back to
            // persist.
            get => DisabledControlsStr.Deserialize<List<string>>(null) ?? new List<string>();
            // A null list is stored as "", which is the same value as the field default.
            set => DisabledControlsStr = value?.Serialize() ?? "";
        }


        public ModuleFilterDto ToDto()
        {
            // The controls are copied into the DTO's own list, so the DTO does not share a list
            // instance with this object.
            var dto = new ModuleFilterDto { Id = Id, FilterName = FilterName, DisabledControls = new List<string>() };
            dto.DisabledControls.AddRange(DisabledControls);
            dto.FilterValues=new Dictionary<string, string>();
            // This replaces the dictionary just created unless Data yields no values.
            dto.FilterValues = GetFilterValues() ?? dto.FilterValues;

            return dto;
        }
        #endregion
        #region переопределения в производном классе

        protected override string GetTableName() { return TableName; }

        #endregion


        #region свойства

        /// <summary>
        /// The field initializers bypass the setters, so a new object starts with every Changed
        /// flag false. Any assignment sets the flag, even one that writes back the same value.
        /// </summary>
        private string _filterName = FilterNameDefaultValue;
        [TaskProperty(IsChangedName = "FilterNameChanged", DefaultValue = FilterNameDefaultValue, PropertyGroup = CorePg)]
        public string FilterName
        {
            get => _filterName;
            set
            {
                _filterName = value;
                FilterNameChanged = true;
            }
        }
        public bool FilterNameChanged { get; set; }


        private long _userId = UserIdDefaultValue;
        [TaskProperty(IsChangedName = "UserIdChanged", DefaultValue = UserIdDefaultValue, PropertyGroup = BindingPg)]
        public long UserId
        {
            get => _userId;
            set
            {
                _userId = value;
                UserIdChanged = true;
            }
        }
        public bool UserIdChanged { get; set; }

        /// <summary>
        /// Holds a JSON object that maps string keys to string values. Write it through SetData to
        /// keep that shape.
        /// </summary>
        private string _data = DataDefaultValue;
        [TaskProperty(IsChangedName = "DataChanged", DefaultValue = DataDefaultValue, PropertyGroup = CorePg)]
        public string Data
        {
            get => _data;
            set
            {
                _data = value;
                DataChanged = true;
            }
        }
        public bool DataChanged { get; set; }


        private string _moduleId = ModuleIdDefaultValue;
        [TaskProperty(IsChangedName = "ModuleIdChanged", DefaultValue = ModuleIdDefaultValue, PropertyGroup = CorePg)]
        public string ModuleId
        {
            get => _moduleId;
            set
            {
                _moduleId = value;
                ModuleIdChanged = true;
            }
        }
        public bool ModuleIdChanged { get; set; }

        /// <summary>
        /// Raw JSON text behind DisabledControls; the same flag rules apply when it is assigned
        /// directly.
        /// </summary>
        private string _disabledControlsStr = DisabledControlsStrDefaultValue;
        [TaskProperty(IsChangedName = "DisabledControlsStrChanged", DefaultValue = DisabledControlsStrDefaultValue, PropertyGroup = CorePg)]
        public string DisabledControlsStr
        {
            get => _disabledControlsStr;
            set
            {
                _disabledControlsStr = value;
                DisabledControlsStrChanged = true;
            }
        }
        public bool DisabledControlsStrChanged { get; set; }

        #endregion
        #endregion
    }
}
