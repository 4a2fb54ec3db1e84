/*
 * Minimal IBaseModule that only holds its ids; registering and disposing do nothing.
 */
using DRADELIN.Base.Modules.ModuleContracts;

namespace DRADELIN.Base.Modules
{
    public class ModuleMock : IBaseModule
    {
        /// <summary>
        /// Null ids become "", and a null moduleId falls back to the base module id.
        /// </summary>
        public ModuleMock(string baseModuleId, string moduleId)
        {
            BaseModuleId = baseModuleId ?? "";
            ModuleId = moduleId ?? BaseModuleId;
        }

        public string ModuleId { get; set; }

        public string BaseModuleId { get; }

        public bool IsRoleModule { get; set; }

        public void Register()
        {
            
        }

        public void Dispose()
        {

        }
    }

}
