/*
 * Describes one kind of base object a module can create: its object type, display title, icon and
 * the module identifier.
 */
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    public class CreationOperationDto
    {
        public BaseObjectTypes ObjectType { get; set; }
        public string Title { get; set; } = "";
        public string Icon { get; set; } = "";

        /// <summary>
        /// Идентификатор модуля
        /// </summary>
        public string ModuleId { get; set; } = "";
    }
}
