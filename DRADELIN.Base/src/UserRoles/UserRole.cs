using System.Collections.Generic;

using DRADELIN.Base.Common;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles
{
    /// <summary>
    /// Представляет описание роли сотрудника.
    /// </summary>
    public class UserRole : VerySmartTaskStringGuidId, IUserRole
    {
        /// <summary>
        /// Имя в БД.
        /// </summary>
        public new const string TableName = "UserRole";

        /// <summary>
        /// Группа с основными свойствами.
        /// </summary>
        private const string CorePg = "Core";

        /// <summary>
        /// Группа с мометаданными.
        /// </summary>
        private const string MetaPg = "Meta";

        /// <summary>
        /// Разрешет управлять настройками.
        /// </summary>
        public bool SettingsManagmentPermitted
        {
            get
            {
                // The stored value is a level, not a flag. Any value of 30000 or more counts as
                // permitted, so 40000 reads true and 29999 reads false.
                return SettingsManagment >= 30000;
            }
            set
            {
                // Setting true always writes exactly 30000 and false writes 0. Assigning true to a
                // role stored at 40000 lowers it to 30000, and the Changed flag is raised either
                // way.
                SettingsManagment = value ? 30000 : 0;
            }
        }

        /// <summary>
        /// Разрешает управлять пользователями.
        /// </summary>
        public bool UsersManagmentPermitted
        {
            get
            {
                // UsersManagment is shared with UsersManagmentAccessLevel. This boolean view and
                // the enum view read and overwrite the same number.
                return UsersManagment >= 30000;
            }
            set
            {
                // Writing here replaces whatever level UsersManagmentAccessLevel stored with 30000
                // or 0.
                UsersManagment = value ? 30000 : 0;
            }
        }

        /// <summary>
        /// Разрешает управлять ролями.
        /// </summary>
        public bool RolesManagmentPermitted
        {
            get
            {
                return RolesManagment >= 30000;
            }
            set
            {
                RolesManagment = value ? 30000 : 0;
            }
        }

        /// <summary>
        /// Устанавливает уровень доступа к персональным данным пользователей системы для данной роли.
        /// </summary>
        public Base.UserRoles.RoleModuleSettings.CommonPermitionLevels PersonalDataAccessLevel
        {
            get
            {
                // The stored long is mapped back to CommonPermitionLevels. The setter stores the
                // enum's numeric value, so the two views round-trip.
                return PersonalDataAccess.ToEnumValue<RoleModuleSettings.CommonPermitionLevels>();
            }

            set
            {
                // The enum value goes through int before being widened into the long field. The
                // stored number equals the enum's numeric value.
                PersonalDataAccess = (int)value;
            }
        }

        /// <summary>
        /// Устанавливает тип доступа ролей к управлению пользователями.
        /// </summary>
        public Base.UserRoles.RoleModuleSettings.CommonPermitionLevels UsersManagmentAccessLevel
        {
            get
            {
                return UsersManagment.ToEnumValue<RoleModuleSettings.CommonPermitionLevels>();
            }

            set
            {
                // This writes the same field as UsersManagmentPermitted. After this,
                // UsersManagmentPermitted reports true only if the enum's numeric value is at
                // least 30000.
                UsersManagment = (long)value;
            }
        }

        /// <summary>
        /// Устанавливает тип доступа ролей ихменять текущий филиал.
        /// </summary>
        public Base.UserRoles.RoleModuleSettings.CommonPermitionLevels AllFilialsAccessLevel
        {
            get
            {
                return AllFilialsAccess.ToEnumValue<RoleModuleSettings.CommonPermitionLevels>();
            }

            set
            {
                // This stores the enum's numeric value in AllFilialsAccess. No separate boolean
                // view of this field exists.
                AllFilialsAccess = (int)value;
            }
        }

        /// <summary>
        /// Разрешает доступ ко всем модулям.
        /// </summary>
        public bool AllModulesAccessPermitted
        {
            get
            {
                // This is the same 30000 threshold as the other boolean views. GetAccessLevel
                // relies on it to short-circuit every module check to Full.
                return AllModulesAccess >= 30000;
            }
            set
            {
                // Clearing this flag writes 0, which makes every per-module answer fall back to
                // the role's stored module settings.
                AllModulesAccess = value ? 30000 : 0;
            }
        }

        /// <summary>
        /// Разрешает управлять глобальными уведомлениями.
        /// </summary>
        public bool NotificationsManagmentPermitted
        {
            get
            {
                return NotificationsManagment >= 30000;
            }
            set
            {
                NotificationsManagment = value ? 30000 : 0;
            }
        }

        /// <summary>
        /// Возвращает уровень доступа к данным модуля для данной роли, извлекаемый из настройки роли для модуля
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к данным модуля для данной роли</returns>
        private CommonPermitionLevels GetAccessLevel(string module, System.Func<RoleModuleSettings.RoleModuleSetting, CommonPermitionLevels> extractor, System.Data.IDbTransaction transaction = null)
        {
            // The all-modules check runs first, so a role with AllModulesAccess at or above 30000
            // gets Full for every module. This holds even when module is null or empty or
            // extractor is null. Moving the argument check above it would deny such roles on those
            // inputs.
            if (AllModulesAccessPermitted)
            {
                return CommonPermitionLevels.Full;
            }
            // Without an extractor or a module identifier there is nothing to look up, so the
            // answer is None rather than an exception.
            if (extractor == null || string.IsNullOrEmpty(module))
            {
                return CommonPermitionLevels.None;
            }
            // Every call builds a new factory and reads the setting for this role's Id and the
            // module, so each permission query costs one lookup. Pass the caller's transaction so
            // the read sees rows written earlier in that transaction.
            var setting  = new RoleModuleSettings.RoleModuleSettingItemsFactory()
                .GetByRoleAndModule(this.Id, module, transaction);
            // A role with no setting row for the module gets None for every kind of access.
            // Absence means denial, not inheritance.
            if (setting != null)
            {
                // The extractor picks one level out of the same setting row. All the public
                // Get…AccessLevel methods differ only in this selector.
                return extractor(setting);
            }
            return CommonPermitionLevels.None;
        }

        /// <summary>
        /// This returns the reading level for the module. It is Full for an all-modules role, and
        /// None when the module is empty or has no setting.
        /// </summary>
        public CommonPermitionLevels GetDataReadingAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataReadingAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к добавлению данных модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к добавлению данных модуля для данной роли</returns>
        public CommonPermitionLevels GetDataAddingAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataAddingAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к функциональным возможностям сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к функциональным возможностям сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetModuleFunctionsAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.ModuleFunctionsAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к возможности изменения данных сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к возможности изменения данных сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetDataModificationAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataModificationAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к возможности сброса состояния сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к возможности сброса состояния сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetDataDropAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataDropAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к возможности выгрузки данных сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к возможности выгрузки данных сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetDataOutloadingAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataOutloadingAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к финансовым данным сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к финансовым данным сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetFinancialDataAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.FinancialDataAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к формированию отчётов модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к формированию отчётов модуля для данной роли</returns>
        public CommonPermitionLevels GetDataReportsAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.DataReportsAccessLevel, transaction);
        }

        /// <summary>
        /// Возвращает уровень доступа к флагам сущностей модуля для данной роли
        /// </summary>
        /// <param name="module">Идентификатор модуля</param>
        /// <returns>Уровень доступа к флагам сущностей модуля для данной роли</returns>
        public CommonPermitionLevels GetFlagsAccessLevel(string module, System.Data.IDbTransaction transaction = null)
        {
            return GetAccessLevel(module, setting => setting.FlagsAccessLevel, transaction);
        }
        
        /// <summary>
        /// The persisted name comes from the constant declared with new, which hides the base
        /// class's TableName for this type.
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }
        public override IEnumerable<string> AllPropertyGroups()
        {
            // These are the property groups the base class can work with. Each group name used in
            // a TaskPropertyAttribute below must appear in this list.
            return new[]
            {
                CorePg,
                BindingPg,
                DataPg,
                MetaPg,
                RedundancyPg
            };
        }

        /// <summary>
        /// Имя группы со свойствами, относящимися к связям с внешними объектами.
        /// </summary>
        private const string BindingPg = "Binding";

        /// <summary>
        /// Имя группы со свойствами, относящимися к записанным данным.
        /// </summary>
        private const string DataPg = "Data";

        /// <summary>
        /// Имя группы со свойствами, дублирующими свойства и методы родительской сущности.
        /// </summary>
        private const string RedundancyPg = "Redundancy";


        /// <summary>
        /// Значение по умолчанию свойства <see cref="RoleName"/>
        /// </summary>
        private const string RoleNameDefaultValue = "";
        /// <summary>
        /// This is set by the RoleName setter on every assignment, including assigning the same
        /// value. It is not cleared here.
        /// </summary>
        public bool RoleNameChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее наименование роли.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(RoleNameChanged), DefaultValue = RoleNameDefaultValue, PropertyGroup = BindingPg)]
        public string RoleName
        {
            get
            {
                return _roleName;
            }
            set
            {
                _roleName = value;
                // The flag is raised even when the new value equals the old one, so any assignment
                // marks the property as changed.
                RoleNameChanged = true;
            }
        }
        /// <summary>
        /// The field starts as the empty string to match RoleNameDefaultValue declared in the
        /// attribute.
        /// </summary>
        private string _roleName = "";

        /// <summary>
        /// Значение по умолчанию свойства <see cref="CommonDescription"/>
        /// </summary>
        private const string CommonDescriptionDefaultValue = "";
        public bool CommonDescriptionChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее описание роли.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(CommonDescriptionChanged), DefaultValue = CommonDescriptionDefaultValue, PropertyGroup = BindingPg)]
        public string CommonDescription
        {
            get
            {
                return _commonDescription;
            }
            set
            {
                _commonDescription = value;
                // As with RoleName, any assignment marks the description as changed.
                CommonDescriptionChanged = true;
            }
        }
        private string _commonDescription = "";

        /// <summary>
        /// This is a read-only alias of CommonDescription. It has no change flag of its own, and
        /// writes must go through CommonDescription.
        /// </summary>
        public string Description
        {
            get { return CommonDescription; }
        }

        /// <summary>
        /// Значение по умолчанию свойства <see cref="SettingsManagment"/>
        /// </summary>
        private const long SettingsManagmentDefaultValue = 0;
        public bool SettingsManagmentChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа для конфигуриривая системы.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(SettingsManagmentChanged), DefaultValue = SettingsManagmentDefaultValue, PropertyGroup = CorePg)]
        public long SettingsManagment
        {
            get
            {
                // This is the raw level behind SettingsManagmentPermitted. Values here are
                // compared against 30000 there.
                return _settingsManagment;
            }
            set
            {
                _settingsManagment = value;
                // The change flag is raised on every write, including those made through the
                // boolean and enum views.
                SettingsManagmentChanged = true;
            }
        }
        /// <summary>
        /// The field defaults to 0, matching SettingsManagmentDefaultValue. A new role therefore
        /// reads as not permitted.
        /// </summary>
        private long _settingsManagment;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="UsersManagment"/>
        /// </summary>
        private const long UsersManagmentDefaultValue = 0;
        public bool UsersManagmentChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа к управлению персоналом.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(UsersManagmentChanged), DefaultValue = UsersManagmentDefaultValue, PropertyGroup = CorePg)]
        public long UsersManagment
        {
            get
            {
                return _usersManagment;
            }
            set
            {
                // This field is shared by UsersManagmentPermitted and UsersManagmentAccessLevel,
                // and both route their writes through this setter.
                _usersManagment = value;
                UsersManagmentChanged = true;
            }
        }
        private long _usersManagment;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="RolesManagment"/>
        /// </summary>
        private const long RolesManagmentDefaultValue = 0;
        public bool RolesManagmentChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа к настройке ролей.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(RolesManagmentChanged), DefaultValue = RolesManagmentDefaultValue, PropertyGroup = CorePg)]
        public long RolesManagment
        {
            get
            {
                return _rolesManagment;
            }
            set
            {
                _rolesManagment = value;
                RolesManagmentChanged = true;
            }
        }
        private long _rolesManagment;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="AllFilialsAccess"/>
        /// </summary>
        private const long AllFilialsAccessDefaultValue = 0;
        public bool AllFilialsAccessChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа к изменениею филиалов.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(AllFilialsAccessChanged), DefaultValue = AllFilialsAccessDefaultValue, PropertyGroup = CorePg)]
        public long AllFilialsAccess
        {
            get
            {
                return _allFilialsAccess;
            }
            set
            {
                _allFilialsAccess = value;
                // This is also raised when AllFilialsAccessLevel is assigned, since that setter
                // writes through here.
                AllFilialsAccessChanged = true;
            }
        }
        private long _allFilialsAccess;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="AllModulesAccess"/>
        /// </summary>
        private const long AllModulesAccessDefaultValue = 0;
        public bool AllModulesAccessChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа ко всем модулям системы.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(AllModulesAccessChanged), DefaultValue = AllModulesAccessDefaultValue, PropertyGroup = CorePg)]
        public long AllModulesAccess
        {
            get
            {
                return _allModulesAccess;
            }
            set
            {
                // Any value of 30000 or more here grants Full access in every per-module query.
                _allModulesAccess = value;
                AllModulesAccessChanged = true;
            }
        }
        private long _allModulesAccess;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="PersonalDataAccess"/>
        /// </summary>
        private const long PersonalDataAccessDefaultValue = 0;
        public bool PersonalDataAccessChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее уровень доступа для просмотра и редактирования персональных данных.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(PersonalDataAccessChanged), DefaultValue = PersonalDataAccessDefaultValue, PropertyGroup = CorePg)]
        public long PersonalDataAccess
        {
            get
            {
                return _personalDataAccess;
            }
            set
            {
                _personalDataAccess = value;
                // PersonalDataAccessLevel assigns through here, so this flag is raised by enum
                // writes too.
                PersonalDataAccessChanged = true;
            }
        }
        private long _personalDataAccess;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="NotificationsManagment"/>
        /// </summary>
        private const long NotificationsManagmentDefaultValue = 0;
        public bool NotificationsManagmentChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее, разрешает ли данная роль просматривать и управлять глобальными уведомлениями.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(NotificationsManagmentChanged), DefaultValue = NotificationsManagmentDefaultValue, PropertyGroup = CorePg)]
        public long NotificationsManagment
        {
            get
            {
                return _notificationsManagment;
            }
            set
            {
                _notificationsManagment = value;
                // NotificationsManagmentPermitted writes 30000 or 0 through this setter.
                NotificationsManagmentChanged = true;
            }
        }
        private long _notificationsManagment;

        /// <summary>
        /// Значение по умолчанию свойства <see cref="SortIndex"/>
        /// </summary>
        private const int SortIndexDefaultValue = 0;
        public bool SortIndexChanged { get; set; }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее произвольное значенеие для сортировки строк в представлениях.
        /// </summary>
        [TaskPropertyAttribute(IsChangedName = nameof(SortIndexChanged), DefaultValue = SortIndexDefaultValue, PropertyGroup = CorePg)]
        public int SortIndex
        {
            get
            {
                return _sortIndex;
            }
            set
            {
                // This value is only used for ordering rows in views. It has no threshold, and any
                // int value is accepted.
                _sortIndex = value;
                SortIndexChanged = true;
            }
        }
        private int _sortIndex;
    }
}
