/*
 * Outcome of a group action for display. The dialog title and description start empty, while each
 * typed value slot (bool, link, file, table) stays null unless set. BaseObjectType starts at the
 * enum's default.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.GroupAction
{
    public class GroupActionResult
    {
        public string ResultDialogTitle { get; set; } = "";
        public string ResultDescription { get; set; } = "";

        public BaseObjectTypes BaseObjectType { get; set; } 
        public bool? BoolValue { get; set; }
        public string LinkValue { get; set; }
        public string FileValue { get; set; }
        public ModuleTableDto TableValue { get; set; }
    }
}
