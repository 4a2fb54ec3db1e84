using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Modules
{
    /// <summary>
    /// Supplies module identifiers and default access levels per object type.
    /// </summary>
    public interface IModuleManager
    {
        /// <summary>Возвращает все идентификаторы баз модулей</summary>
        /// <param name="onlyMainForTypes">Отображать только основной модуль для типа. В окне сотрудника это не нужно. В настройке доступа нужно всё</param>
        IEnumerable<string> GetAllBaseModuleIds(bool onlyMainForTypes = false);

        /// <summary>Возвращает типы объектов БД, которые реализуются модулями</summary>
        IEnumerable<BaseObjectTypes> GetImplementedModulesTypes();

        /// <summary>Возвращает уровень доступа для модуля по умолчанию, который может переопределяться состоянием отдельного модуля конкретного типа объекта для группы, а также настраиваться для сотрудника.</summary> 
        CommonPermitionLevels GetDataReadingAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Each getter returns the default level for one permission area; group and employee
        /// settings can override it.
        /// </summary>
        CommonPermitionLevels GetDataAddingAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access to module functions.
        /// </summary>
        CommonPermitionLevels GetModuleFunctionsAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access for changing data.
        /// </summary>
        CommonPermitionLevels GetDataModificationAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access for deleting data.
        /// </summary>
        CommonPermitionLevels GetDataDropAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access for exporting data.
        /// </summary>
        CommonPermitionLevels GetDataOutloadingAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access to financial data.
        /// </summary>
        CommonPermitionLevels GetFinancialDataAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access to reports.
        /// </summary>
        CommonPermitionLevels GetDataReportsAccessLevel(BaseObjectTypes type);

        /// <summary>
        /// Default access to flags.
        /// </summary>
        CommonPermitionLevels GetFlagsAccessLevel(BaseObjectTypes type);
   }
}
