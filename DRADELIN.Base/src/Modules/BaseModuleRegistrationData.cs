/*
 * Holds the registration settings of one module plus a set of extra modules whose type the main
 * Module is an instance of. Module must be set before AddDerivedModule is called. AllModules
 * yields Module followed by the added modules, while Register registers Module only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Modules.ModuleContracts;

namespace DRADELIN.Base.Modules
{
    public class BaseModuleRegistrationData : IModuleRegistrationData
    {
        private readonly HashSet<IBaseModule> _derivedModules = new HashSet<IBaseModule>();

        public bool IsInvisible { get; set; }
        public string TabName { get; set; }
        public int PageOrder { get; set; }
        public bool UseAsBaseTypeModule { get; set; }

        public IBaseModule Module { get; set; }

        public IEnumerable<IBaseModule> DerivedModules => _derivedModules;

        public IEnumerable<IBaseModule> AllModules => Module.One().Concat(_derivedModules);

        /// <summary>
        /// Rejects the call when Module is unset, module is null, Module is not an instance of
        /// module's runtime type, or module is Module itself. Adding a module already in the set
        /// leaves the set unchanged, but register still calls its Register.
        /// </summary>
        public void AddDerivedModule(IBaseModule module, bool register = false)
        {
            if (Module == null)
            {
                throw new InvalidOperationException();
            }

            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            if (!module.GetType().IsInstanceOfType(Module))
            {
                throw new ArgumentException(nameof(module));
            }

            if (module == Module)
            {
                throw new ArgumentException(nameof(module));
            }

            _derivedModules.Add(module);

            if (register)
            {
                module.Register();
            }
        }

        public void RemoveDerivedModule(IBaseModule module)
        {
            _derivedModules.Remove(module);
        }

        public BaseObjectTypes BaseObjectType { get; set; }

        public void Register()
        {
            Module.Register();
        }
    }
}
