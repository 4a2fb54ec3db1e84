using System.Collections.Generic;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Группа модулей
    /// </summary>
    public class ModuleGroupsDto
    {
        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Ид.
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Список модулей
        /// </summary>
        public List<ModuleDto> Modules { get; set; }
    }
}
