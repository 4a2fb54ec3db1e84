/*
 * Holds one role's permission settings for one module as a stored task record in the
 * RoleModuleSetting table, keyed by role and module id strings. Each stored value sits in a
 * private field behind a property whose setter also raises a matching ...Changed flag. The
 * TaskProperty attribute on each such property names that flag, its default constant and one of
 * the property groups listed by AllPropertyGroups. The long access columns are also exposed as
 * CommonPermitionLevels wrappers that read and write through them. The module's tab list is stored
 * as a serialized id string: ModulesTabsIds converts it, and GetModuleTabs resolves the ids to
 * view settings and drops any that no longer resolve.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Users;
using DRADELIN.Base.Common.Utils.Enums;
using MyTasks = DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.UserRoles.RoleModuleSettings
{
    /// <summary>
    /// Derives from VerySmartTask&lt;long&gt;, so the record id is a long, and implements
    /// IRoleModuleSetting.
    /// </summary>
    public class RoleModuleSetting : MyTasks.VerySmartTask<long>, IRoleModuleSetting
    {
        /// <summary>
        /// The table name is shared with RoleModuleSettingItemsFactory and returned by
        /// GetTableName, so the entity and its factory address the same table.
        /// </summary>
        public const string TableName = "RoleModuleSetting";

        /// <summary>
        /// These are the property group names. Each TaskProperty attribute below picks one of them,
        /// and AllPropertyGroups yields all five in this order.
        /// </summary>
        private const string CorePg = "Core";
        private const string BindingPg = "Binding";
        private const string DataPg = "Data";
        private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";

        /// <summary>
        /// Field initializers use the default constants directly and bypass the setters, so a new
        /// instance starts with these values while every ...Changed flag is still false.
        /// </summary>
        private const string RoleIdDefaultValue = "";
        private string _roleId = RoleIdDefaultValue;
        private const string ModuleIdDefaultValue = "";
        private string _moduleId = ModuleIdDefaultValue;

        #region основные параметры

        /// <summary>
        /// Each access setting follows the same pattern: a long column with default 0, plus a
        /// ...Level wrapper. On read, the wrapper converts the column with
        /// ToEnumValue&lt;CommonPermitionLevels&gt;; on write, it casts the enum back to long.
        /// </summary>
        private const long DataReadingAccessDefaultValue = 0L;
        private long _dataReadingAccess = DataReadingAccessDefaultValue;
        public CommonPermitionLevels DataReadingAccessLevel
        {
            get { return DataReadingAccess.ToEnumValue<CommonPermitionLevels>(); }
            // Writing through DataReadingAccess rather than the field keeps
            // DataReadingAccessChanged set whenever the level is assigned.
            set { DataReadingAccess = (long)value; }
        }
        private const long DataAddingAccessDefaultValue = 0L;
        private long _dataAddingAccess = DataAddingAccessDefaultValue;
        public CommonPermitionLevels DataAddingAccessLevel
        {
            get { return DataAddingAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { DataAddingAccess = (long)value; }
        }

        private const long ModuleFunctionsAccessDefaultValue = 0L;
        private long _moduleFunctionsAccess = ModuleFunctionsAccessDefaultValue;
        public CommonPermitionLevels ModuleFunctionsAccessLevel
        {
            get { return ModuleFunctionsAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { ModuleFunctionsAccess = (long)value; }
        }

        private const long DataModificationAccessDefaultValue = 0L;
        private long _dataModificationAccess = DataModificationAccessDefaultValue;
        public CommonPermitionLevels DataModificationAccessLevel
        {
            get { return DataModificationAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { DataModificationAccess = (long)value; }
        }

        private const long DataDropAccessDefaultValue = 0L;
        private long _dataDropAccess = DataDropAccessDefaultValue;
        public CommonPermitionLevels DataDropAccessLevel
        {
            get { return DataDropAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { DataDropAccess = (long)value; }
        }

        private const long DataOutloadingAccessDefaultValue = 0L;
        private long _dataOutloadingAccess = DataOutloadingAccessDefaultValue;
        public CommonPermitionLevels DataOutloadingAccessLevel
        {
            get { return DataOutloadingAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { DataOutloadingAccess = (long)value; }
        }

        private const long PersonalDataAccessDefaultValue = 0L;
        private long _personalDataAccess = PersonalDataAccessDefaultValue;
        public CommonPermitionLevels PersonalDataAccessLevel
        {
            get { return PersonalDataAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { PersonalDataAccess = (long)value; }
        }

        private const long FinancialDataAccessDefaultValue = 0L;
        private long _financialDataAccess = FinancialDataAccessDefaultValue;
        public CommonPermitionLevels FinancialDataAccessLevel
        {
            get { return FinancialDataAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { FinancialDataAccess = (long)value; }
        }

        private const long DataReportsAccessDefaultValue = 0L;
        private long _dataReportsAccess = DataReportsAccessDefaultValue;
        public CommonPermitionLevels DataReportsAccessLevel
        {
            get { return DataReportsAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { DataReportsAccess = (long)value; }
        }

        private const long FlagsAccessDefaultValue = 0L;
        private long _flagsAccess = FlagsAccessDefaultValue;
        public CommonPermitionLevels FlagsAccessLevel
        {
            get { return FlagsAccess.ToEnumValue<CommonPermitionLevels>(); }
            set { FlagsAccess = (long)value; }
        }

        /// <summary>
        /// Resolves each id in ModulesTabsIds, in stored order, through a new
        /// ModuleViewSettingsFactory within the given transaction. Entries that come back null are
        /// dropped, and the id list is rewritten to the survivors. Example: ids [3, 7, 9] where 7
        /// yields null return two settings, and ModulesTabsIds becomes [3, 9], which rewrites
        /// ModulesTabsStr and sets ModulesTabsStrChanged. Nothing is saved here, so the cleanup
        /// lasts only if the caller saves this record.
        /// </summary>
        public List<ModuleViewSettings.ModuleViewSettings> GetModuleTabs(IDbTransaction tran)
        {
            var list = new List<ModuleViewSettings.ModuleViewSettings>();
            var factory = new ModuleViewSettingsFactory();
            foreach (var tabId in ModulesTabsIds)
                list.Add(factory.GetById(tabId, tran));
            // The id list is rewritten only when a null was found, so a fully resolved list leaves
            // ModulesTabsStr and its changed flag untouched.
            if (list.Contains(null))
            {
                // This is a lazy query, enumerated twice below: once to collect the ids and once
                // to build the returned list.
                var itemFiltered = list.Where(x => x != null);
                ModulesTabsIds = itemFiltered.Select(x => x.Id).ToList();
                list = itemFiltered.ToList();
            }
            return list;
        }

        private const string ModulesTabsStrDefaultValue = "";
        private string _modulesTabsStr = ModulesTabsStrDefaultValue;
        /// <summary>
        /// Each get deserializes ModulesTabsStr afresh, so edits to the returned list do not reach
        /// the stored string; assign the changed list back to keep them. A null deserialization
        /// result becomes an empty list.
        /// </summary>
        public List<long> ModulesTabsIds
        {
            get
            {
                return ModulesTabsStr.Deserialize<List<long>>() ?? new List<long>();
            }
            set
            {
                // Assigning null stores an empty string, the same value as the default, and still
                // marks ModulesTabsStrChanged.
                ModulesTabsStr = value?.Serialize() ?? "";
            }
        }

        #endregion

        #region метаданные

        /// <summary>
        /// Both meta flags default to false. Their properties below are tagged with CorePg, even
        /// though they sit in the meta region.
        /// </summary>
        private const bool DisableChangeViewDefaultValue = false;
        private bool _disableChangeView = DisableChangeViewDefaultValue;
        private const bool DisableBaseModuleDefaultValue = false;
        private bool _disableBaseModule = DisableBaseModuleDefaultValue;

        #endregion

        /// <summary>
        /// Returns the shared TableName constant as this record's table.
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Yields the five group names one at a time, CorePg first, in the order of the yield
        /// statements.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            yield return CorePg;

            yield return BindingPg;
            yield return DataPg;
            yield return MetaPg;
            yield return RedundancyPg;
        }


        #region Binding

        /// <summary>
        /// The RoleId setter sets this flag on every assignment, even when the value does not
        /// change. It has a public setter, so other code can also clear or set it.
        /// </summary>
        public bool RoleIdChanged { get; set; }
        /// <summary>
        /// The attribute ties RoleId to its changed flag by name, its empty-string default and the
        /// BindingPg group.
        /// </summary>
        [MyTasks.TaskProperty(IsChangedName = nameof(RoleIdChanged), DefaultValue = RoleIdDefaultValue, PropertyGroup = BindingPg)]
        public string RoleId
        {
            get { return _roleId; }
            set
            {
                _roleId = value;
                RoleIdChanged = true;
            }
        }
        /// <summary>
        /// Follows the same pattern as RoleId: the setter stores the value and then marks
        /// ModuleIdChanged.
        /// </summary>
        public bool ModuleIdChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(ModuleIdChanged), DefaultValue = ModuleIdDefaultValue, PropertyGroup = BindingPg)]
        public string ModuleId
        {
            get { return _moduleId; }
            set
            {
                _moduleId = value;
                ModuleIdChanged = true;
            }
        }
        #endregion

        #region Data

        /// <summary>
        /// Each long access column below is in CorePg. Its setter marks the matching flag on any
        /// write, including writes made through the ...Level wrappers.
        /// </summary>
        public bool DataReadingAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataReadingAccessChanged), DefaultValue = DataReadingAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataReadingAccess
        {
            get { return _dataReadingAccess; }
            set
            {
                _dataReadingAccess = value;
                DataReadingAccessChanged = true;
            }
        }
        public bool DataAddingAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataAddingAccessChanged), DefaultValue = DataAddingAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataAddingAccess
        {
            get { return _dataAddingAccess; }
            set
            {
                _dataAddingAccess = value;
                DataAddingAccessChanged = true;
            }
        }
        public bool ModuleFunctionsAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(ModuleFunctionsAccessChanged), DefaultValue = ModuleFunctionsAccessDefaultValue, PropertyGroup = CorePg)]
        public long ModuleFunctionsAccess
        {
            get { return _moduleFunctionsAccess; }
            set
            {
                _moduleFunctionsAccess = value;
                ModuleFunctionsAccessChanged = true;
            }
        }
        public bool DataModificationAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataModificationAccessChanged), DefaultValue = DataModificationAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataModificationAccess
        {
            get { return _dataModificationAccess; }
            set
            {
                _dataModificationAccess = value;
                DataModificationAccessChanged = true;
            }
        }
        public bool DataDropAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataDropAccessChanged), DefaultValue = DataDropAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataDropAccess
        {
            get { return _dataDropAccess; }
            set
            {
                _dataDropAccess = value;
                DataDropAccessChanged = true;
            }
        }
        public bool DataOutloadingAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataOutloadingAccessChanged), DefaultValue = DataOutloadingAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataOutloadingAccess
        {
            get { return _dataOutloadingAccess; }
            set
            {
                _dataOutloadingAccess = value;
                DataOutloadingAccessChanged = true;
            }
        }
        public bool PersonalDataAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(PersonalDataAccessChanged), DefaultValue = PersonalDataAccessDefaultValue, PropertyGroup = CorePg)]
        public long PersonalDataAccess
        {
            get { return _personalDataAccess; }
            set
            {
                _personalDataAccess = value;
                PersonalDataAccessChanged = true;
            }
        }
        public bool FinancialDataAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(FinancialDataAccessChanged), DefaultValue = FinancialDataAccessDefaultValue, PropertyGroup = CorePg)]
        public long FinancialDataAccess
        {
            get { return _financialDataAccess; }
            set
            {
                _financialDataAccess = value;
                FinancialDataAccessChanged = true;
            }
        }
        public bool DataReportsAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DataReportsAccessChanged), DefaultValue = DataReportsAccessDefaultValue, PropertyGroup = CorePg)]
        public long DataReportsAccess
        {
            get { return _dataReportsAccess; }
            set
            {
                _dataReportsAccess = value;
                DataReportsAccessChanged = true;
            }
        }
        public bool FlagsAccessChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(FlagsAccessChanged), DefaultValue = FlagsAccessDefaultValue, PropertyGroup = CorePg)]
        public long FlagsAccess
        {
            get { return _flagsAccess; }
            set
            {
                _flagsAccess = value;
                FlagsAccessChanged = true;
            }
        }
        /// <summary>
        /// Unlike the access columns, the tab id string is tagged BindingPg, which groups it with
        /// RoleId and ModuleId. It is written directly, via the ModulesTabsIds setter, or when
        /// GetModuleTabs prunes ids.
        /// </summary>
        public bool ModulesTabsStrChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(ModulesTabsStrChanged), DefaultValue = ModulesTabsStrDefaultValue, PropertyGroup = BindingPg)]
        public string ModulesTabsStr
        {
            get { return _modulesTabsStr; }
            set
            {
                _modulesTabsStr = value;
                ModulesTabsStrChanged = true;
            }
        }

        #endregion

        #region meta
        /// <summary>
        /// Both meta flags carry CorePg in their attribute, not MetaPg.
        /// </summary>
        public bool DisableChangeViewChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DisableChangeViewChanged), DefaultValue = DisableChangeViewDefaultValue, PropertyGroup = CorePg)]
        public bool DisableChangeView
        {
            get { return _disableChangeView; }
            set
            {
                _disableChangeView = value;
                DisableChangeViewChanged = true;
            }
        }
        public bool DisableBaseModuleChanged { get; set; }
        [MyTasks.TaskProperty(IsChangedName = nameof(DisableBaseModuleChanged), DefaultValue = DisableBaseModuleDefaultValue, PropertyGroup = CorePg)]
        public bool DisableBaseModule
        {
            get { return _disableBaseModule; }
            set
            {
                _disableBaseModule = value;
                DisableBaseModuleChanged = true;
            }
        }
        #endregion
    }
}
