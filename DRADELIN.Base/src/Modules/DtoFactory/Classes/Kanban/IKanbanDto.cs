/*
 * Data for one kanban card: a header field, a column code, a group of fields, and primary and
 * secondary commands.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Kanban
{
	public interface IKanbanDto
	{
		FieldViewDto KanbanHeader { get; set; }

		string KanbanColumnCode { get; set; }

		GroupViewDto KanbanFields { get; set; }

		CommandDto KanbanPrimaryCommand { get; set; }

		CommandDto KanbanSecondaryCommand { get; set; }
	}
}
