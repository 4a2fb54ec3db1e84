/*
 * Names one additional document, its group name and whether it is hidden.
 */
using System.Diagnostics;

namespace DRADELIN.Base.AdditionalDocuments
{
    [DebuggerDisplay("{Name}, group: {GroupName}, hidden: {Hidden}")]
    public class DocName
    {
        public string Name { get; set; }

        public string GroupName { get; set; }

        public bool Hidden { get; set; }
    }
}
