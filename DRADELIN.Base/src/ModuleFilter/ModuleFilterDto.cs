/*
 * Plain transfer shape filled by ModuleFilter.ToDto; every member starts non-null until it is
 * reassigned.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.ModuleFilter
{
    public class ModuleFilterDto
    {
        public long Id { get; set; } = -1;
        public string FilterName { get; set; } = "";
        public Dictionary<string, string> FilterValues = new Dictionary<string, string>();
        public List<string> DisabledControls = new List<string>();
    }
}
