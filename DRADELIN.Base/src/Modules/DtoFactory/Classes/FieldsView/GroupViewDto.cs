/*
 * Describes one group of fields in a view. It carries the title and code, display options such as
 * a hidden title and a custom or system color, and the fields themselves. It also holds an
 * optional command, an optional linked object and an aggregate value. String members start empty
 * rather than null.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes.Command;
using DRADELIN.Controls;


namespace DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView
{
    public class GroupViewDto 
    {   
        public string Title { get; set; } = "";
        public bool HideTitle { get; set; } 
        public string Code { get; set; } = "";
        public string Detailing { get; set; } = "";
        public string CustomColor { get; set; } = "";
        public GroupViewTypes GroupType { get; set; } 
        public DataValueTypes SystemColor { get; set; } = DataValueTypes.OBJECT_UNKNOWN;
        public List<FieldViewDto> Fields { get; set; } = new List<FieldViewDto>();

        /// <summary>
        /// Command and LinkedBaseObject have no initializer and stay null unless set.
        /// </summary>
        public FieldViewCommand Command { get; set; }
        public string AggregateValue { get; set; } = "";

        public BaseObjectProxy LinkedBaseObject { get; set; }

        public bool AccessDenied { get; set; }

        public string FieldsEmptyReason { get; set; } = "";
    }


}
