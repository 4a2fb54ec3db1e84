/*
 * Describes a command attached to a view, plus the base object and module it targets; values left
 * unset read as Unknown, -1 or an empty string.
 */
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Command
{
    public class FieldViewCommand 
    {   
        public CommandTypes CommandType { get; set; } = CommandTypes.Unknown;
        public string Title { get; set; } = "";
        public DtoObjectViewType DtoViewType { get; set; } = DtoObjectViewType.Unknown;
    
        public long BaseObjectId { get; set; } = -1;
        /// <summary>
        /// With no initializer, this starts at the enum's zero value.
        /// </summary>
        public BaseObjectTypes BaseObjectType { get; set; }
        public string ModuleId { get; set; } = "";

        public string CustomView { get; set; } = "";



   }
}
