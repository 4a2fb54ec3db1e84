/*
 * Holds a titled, coded block of field groups tied to one linked object, with a DataLoaded flag
 * and optional string metadata.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView
{
    public class AsyncBlockDto
    {
        public string Title { get; set; } = "";
        public string Code { get; set; } = "";
        public bool DataLoaded { get; set; } 
        public long LinkedObjectId { get; set; } 
        public BaseObjectTypes LinkedObjectType { get; set; } 
        public List<GroupViewDto> Groups { get; set; } = new List<GroupViewDto>();
        /// <summary>
        /// Unlike Groups, this has no initializer and stays null until assigned.
        /// </summary>
        public Dictionary<string, string> MetaInfo { get; set; }
    }

}
