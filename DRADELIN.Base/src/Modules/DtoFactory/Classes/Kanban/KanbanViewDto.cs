/*
 * Represents a kanban board: a title, a view code and its columns in list order.
 */
using System.Collections.Generic;
using DRADELIN.Base.BusinessTasks.View;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Kanban
{
    public class KanbanViewDto 
    {   
        public string Title { get; set; } = "";
        public string KanbanViewCode { get; set; } = "";
        public List<KanbanColumnDto> Columns { get; set; } = new List<KanbanColumnDto>();
        /// <summary>
        /// This value is stored as set and is not computed from Columns or their Items.
        /// </summary>
        public int TotalCount { get; set; }
    }
}
