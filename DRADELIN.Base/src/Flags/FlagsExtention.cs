using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserRoles;
using RoleModuleSettings = DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Flags
{
    public static class FlagsExtention
    {
        /// <summary>
        /// Проверяет доступ авторизированного пользлователя к определенному флагу.<para/>
        /// Private = Yes - Доступен только системе. Доступ по этой настройке <para/>
        /// 0 - Нет доступа<br/>
        /// 1 - Доступ только к флагам, которые создал<br/>
        /// 25 - Доступ только к системным флагам, которые созданы не пользователем из sp_flags_access <br/>
        /// 50 - Доступ по пользователям Указанных филиалов из sp_flags_access (основной филиал всегда)<br/>
        /// 100+ - Доступ по Номеру филиалам Указанных филиалов из sp_flags_access  (основной филиал всегда)<br/>
        /// 20 000 - Доступ по пользователям Всех филиалов из sp_flags_access (основной филиал всегда)<br/>
        /// 30 000 - Доступ по Номеру филиалов Всех филиалов из sp_flags_access (основной филиал всегда)<br/>
        /// </summary>
        /// <param name="flagInfo">Данные о флаге</param>
        /// <param name="moduleId">Идентификатор модуля, по которому определяется уровень доступа к флагу</param>
        /// <param name="user">Пользователь (сотрудник) для которого определяется уровень доступа</param>
        /// <returns></returns>
        public static bool CanUserSee(this FlagInfo flagInfo, string moduleId, Tortalor.Aquilon2.Core.User user)
        {
            // The access level comes from the user's role settings for the given module.
            RoleModuleSettings.CommonPermitionLevels userFlagsAccess = Users.UserExtension.GetFlagsAccessLevel(user, moduleId);

            // Level 0 or below means no access to any flag.
            if (userFlagsAccess <= RoleModuleSettings.CommonPermitionLevels.None)
                return false;

            // Minimal access shows only flags the user added.
            if (userFlagsAccess == RoleModuleSettings.CommonPermitionLevels.Minimal)
                return flagInfo.UserId == user.ID;

            // Below 30000, private flags added by someone else are hidden; every other flag is
            // visible.
            if (userFlagsAccess < RoleModuleSettings.CommonPermitionLevels.Full)
            {
                if (flagInfo.IsPrivate && flagInfo.UserId != user.ID)
                    return false;

                return true;
            }

            // Level 30000 and above shows every flag, private ones included.
            return true;
        }
    }
}
