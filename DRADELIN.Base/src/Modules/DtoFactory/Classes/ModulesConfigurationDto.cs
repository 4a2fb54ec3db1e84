/*
 * Carries the configuration for all modules as one serialized object. It holds module groups,
 * dictionaries and lookup maps keyed by name, table settings, color and type maps, the project
 * type and folder templates.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Dictionaries.VirtualDictionaries;
using DRADELIN.Base.Folders;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.Strategy;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Конфигурации модулей
    /// </summary>
    public class ModulesConfigurationDto
    {
        public string RegKey { get; set; } = "";
        public string DocServerUrl { get; set; } = "";
        public List<ModuleGroupsDto> ModuleGroups { get; set; }
        public List<DictInfoDto> Dictionaries { get; set; }
        public Dictionary<string, List<VirtualDictItem>> VirtualDictionaries { get; set; }
        /// <summary>
        /// The outer key picks a dictionary. The inner map goes from a long key to its display
        /// text.
        /// </summary>
        public Dictionary<string, Dictionary<long, string>> EnumDictionaries { get; set; }
        public List<ModuleListSettingsDto> TableSettings { get; set; }
        public Dictionary<string, string> SystemColors { get; set; }
        public Dictionary<string, string> BaseObjectsColors { get; set; }
        public Dictionary<string, string> BaseObjectsTypes { get; set; }
        public Dictionary<string, string> BaseObjectsTypeAliases { get; set; }
        public ProjectType SystemType { get; set; }

        public Dictionary<string, List<FolderTemplateDto>> FileFolders { get; set; }

        /// <summary>
        /// Json.NET skips this property, so the full module list stays in memory and never appears
        /// in the JSON output.
        /// </summary>
        [JsonIgnore]
        public List<ModuleDto> AllModules { get; set; }

        /// <summary>
        /// Also skipped by Json.NET. It is kept as a plain list of strings.
        /// </summary>
        [JsonIgnore]
        public List<string> DefaultUserModules { get; set; }
    }
}
