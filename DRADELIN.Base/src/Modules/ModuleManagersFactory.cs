/*
 * Holds one process-wide module manager: Init stores it, rejecting null and replacing any earlier
 * manager.
 */
using System;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Modules
{
    /// <summary>
    ///     Класс являющийся фабрикой для получения менеджеров модулей
    /// </summary>
    public class ModuleManagersFactory
    {
        private static IModuleManager _instance;

        public static void Init(IModuleManager manager)
        {
            _instance = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        /// <summary>
        /// Throws InvalidInitializationException until Init has stored a manager.
        /// </summary>
        public static IModuleManager Instance => _instance ??
            throw new InvalidInitializationException(nameof(ModuleManagersFactory), "");
    }
}
