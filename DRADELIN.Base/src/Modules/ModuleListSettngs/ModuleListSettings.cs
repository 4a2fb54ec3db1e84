/*
 * Stores one list's column layout as a task record: module id, list id, description, and the
 * columns as JSON in Data. Each property setter raises the Changed flag that its TaskProperty
 * attribute names through IsChangedName. ToDto decodes the columns and derives the default sort
 * column and direction. ModuleListSettingsFactory reads these records from the same table and can
 * find one by list id.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.Modules.ModuleListSettngs
{
    public class ModuleListSettings : VerySmartTask<long>
    {
        /// <summary>
        /// Shared by the record and its factory, so both work on the same table.
        /// </summary>
        public const string TableName = "ModuleListSettings";
        protected override string GetTableName() => TableName;

        private const string BindingPg = "Binding";
        private const string CorePg = "Core";

        private const string ModuleIdDefaultValue = "";
        public bool ModuleIdChanged { get; set; }
        [TaskProperty(IsChangedName = "ModuleIdChanged", DefaultValue = ModuleIdDefaultValue, PropertyGroup = CorePg)]
        public string ModuleId
        {
            get => _moduleId;
            // Any assignment sets the flag, even one that repeats the current value.
            set
            {
                _moduleId = value;
                ModuleIdChanged = true;
            }
        }
        /// <summary>
        /// The initializer writes the field directly, bypassing the setter, so a new object starts
        /// with ModuleIdChanged false.
        /// </summary>
        private string _moduleId = ModuleIdDefaultValue;

        private const string ListIdDefaultValue = "";
        public bool ListIdChanged { get; set; }
        [TaskProperty(IsChangedName = "ListIdChanged", DefaultValue = ListIdDefaultValue, PropertyGroup = CorePg)]
        public string ListId
        {
            get => _listId;
            set
            {
                _listId = value;
                ListIdChanged = true;
            }
        }
        private string _listId = ListIdDefaultValue;

        private const string DataDefaultValue = "";
        public bool DataChanged { get; set; }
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
        private string _data = DataDefaultValue;

        private const string DescriptionDefaultValue = "";
        public bool DescriptionChanged { get; set; }
        [TaskProperty(IsChangedName = "DescriptionChanged", DefaultValue = DescriptionDefaultValue, PropertyGroup = CorePg)]
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                DescriptionChanged = true;
            }
        }
        private string _description = DescriptionDefaultValue;

        /// <summary>
        /// Returns null when Data is empty; ToDto treats that as an empty column list.
        /// </summary>
        public List<ColumnSettings> GetSettings()
        {
            // If Data holds invalid JSON, Json.NET throws instead of returning null.
            return (List<ColumnSettings>)JsonConvert.DeserializeObject(Data, typeof(List<ColumnSettings>));
        }

        public void SetData(List<ColumnSettings> data)
        {
            // Goes through the Data setter, so DataChanged becomes true. A null list is stored as
            // "null", which GetSettings reads back as null.
            Data = JsonConvert.SerializeObject(data);
        }

        public ModuleListSettingsDto ToDto()
        {
            var dto = new ModuleListSettingsDto
            {
                Id = Id,
                Description = Description,
                Columns = GetSettings() ?? new List<ColumnSettings>(),
                ModuleId = ModuleId,
                ListId = ListId
            };
            // The first column that is both in use and sorted sets the default; if none qualifies,
            // the default column is "".
            dto.DefaultSortColumn = dto.Columns.FirstOrDefault(x => x.IsUsage && x.IsSorted)?.Id ?? "";
            var sortDirection = dto.Columns.FirstOrDefault(x => x.IsUsage && x.IsSorted)?.SortedDirection ?? 1;
            // A SortedDirection of -1 maps to 1, and any other value maps to 0. That includes the
            // fallback of 1 used when no sorted column exists. For example, -1 gives 1, while 1 or
            // no sorted column gives 0.
            dto.DefaultSortDirection = sortDirection == -1 ? 1 : 0;

            return dto;
        }
    }

    /// <summary>
    /// Its GetAll is what BaseDtoModuleManager.InitTableSettings turns into table settings DTOs.
    /// </summary>
    public class ModuleListSettingsFactory : DefaultMyVerySmartTaskItemsFactory<ModuleListSettings, long>
    {
        protected override string TableName => ModuleListSettings.TableName;

        /// <summary>
        /// Filters on ListId equal to listId, appending the built text to the filter's
        /// AdditionalFilter. Returns the first match in the order GetByFilter gives, or null when
        /// there is none.
        /// </summary>
        public ModuleListSettings GetSettingsByList(string listId, IDbTransaction transaction = null)
        {
            var filter =  NewFilter;
            var filterText = new StringBuilder();
            AppendFilter(filter, filterText, listId, null, Conditions.Equal, nameof(ModuleListSettings.ListId), new[] { nameof(ModuleListSettings.ListId) });
            filter.AdditionalFilter += filterText.ToString();
            return GetByFilter(filter, transaction).FirstOrDefault();
        }
    }
}
