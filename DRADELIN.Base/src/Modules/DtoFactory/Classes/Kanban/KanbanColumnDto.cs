/*
 * Represents one kanban column by its title, color and code, with the view DTOs of its items in a
 * list that starts empty.
 */
using System.Collections.Generic;
using DRADELIN.Base.BusinessTasks.View;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Kanban
{
    public class KanbanColumnDto
    {
        public string Title { get; set; } = "";
        public string Color { get; set; } = "";
        public string Code { get; set; } = "";
        public List<BaseObjectViewDto> Items { get; set; } = new List<BaseObjectViewDto>();

    }
}
