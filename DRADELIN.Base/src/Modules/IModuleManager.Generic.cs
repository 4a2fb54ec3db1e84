/*
 * Adds typed registration data to the module manager. Modules are registered under a string id and
 * read back either one at a time or all together.
 */
using System.Collections.Generic;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Modules
{
    public interface IModuleManager<TData> : IModuleManager where TData : IModuleRegistrationData
    {
        TData GetSettings(string id);
        IEnumerable<KeyValuePair<string, TData>> BaseModulesSettings { get; }
        void RegisterModule(string id, TData value);

    }
}
