/*
 * Describes how a group action is offered: its title, icon, system colour, operation name,
 * expected result type and whether a confirmation code is required. Strings default to empty, and
 * the result type defaults to Untyped.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.GroupAction
{
    public class GroupActionInfo
    {
        public string Title { get; set; } = "";
        public string Icon { get; set; } = "";
        public DataValueTypes SystemColor { get; set; } = DataValueTypes.Default;
        public string Operation { get; set; } = "";
        public GroupActionResultTypes ActionResultType { get; set; } = GroupActionResultTypes.Untyped;
        public bool IsCodeConfirmation { get; set; }
    }
}
