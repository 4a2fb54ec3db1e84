/*
 * Decides whether the modules of a user allow reading, adding, changing or deleting an object
 * type, and returns a fixed denial message when they do not. Each public method fetches the
 * matching access level from the module manager and passes it to Check.
 */
using System;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles
{
    /// <summary>
    /// Проверка прав на чтение, добавление, изменение и удаление базовых объектов по уровням доступа модулей пользователя
    /// </summary>
    public static class AccessFactory
    {
        public static bool ReadyToAdd(IModuleManager moduleManager, BaseObjectTypes type, User user, DateTime accountingTime, out string denialReason)
        {
            return Check(moduleManager?.GetDataAddingAccessLevel(type), "Нет прав на добавление", out denialReason);
        }

        public static bool ReadyToRead(IModuleManager moduleManager, IBaseObject obj, User user, DateTime objectDate, out string denialReason)
        {
            // A null object or manager gives a null level, which Check treats as denied.
            return Check(obj == null ? null : moduleManager?.GetDataReadingAccessLevel(obj.BaseObjectType), "Нет прав на просмотр", out denialReason);
        }

        public static bool ReadyToModify(IModuleManager moduleManager, IBaseObject obj, User user, DateTime objectDate, DateTime accountingTime, out string denialReason)
        {
            return Check(obj == null ? null : moduleManager?.GetDataModificationAccessLevel(obj.BaseObjectType), "Нет прав на изменение", out denialReason);
        }

        public static bool ReadyToDrop(IModuleManager moduleManager, IBaseObject obj, User user, DateTime objectDate, out string denialReason)
        {
            return Check(obj == null ? null : moduleManager?.GetDataDropAccessLevel(obj.BaseObjectType), "Нет прав на удаление", out denialReason);
        }

        /// <summary>
        /// Доступ есть при уровне выше None; без менеджера модулей или объекта доступа нет
        /// </summary>
        private static bool Check(CommonPermitionLevels? level, string denial, out string denialReason)
        {
            // A null level or None denies access. For example, any level above None returns true
            // with an empty reason, and a null level returns false with the denial text.
            var allowed = level.HasValue && level.Value > CommonPermitionLevels.None;
            denialReason = allowed ? "" : denial;
            return allowed;
        }
    }
}
