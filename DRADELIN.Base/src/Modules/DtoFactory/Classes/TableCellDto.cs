/*
 * One table cell: its type, owning column id, string value, and its text and background colors.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    public class TableCellDto
    {
        public TableCellTypes CellType { get; set; }

        public string ColumnId { get; set; } = "";

        public string Value { get; set; } = "";

        public string TextColor { get; set; } = "";

        public string BackColor { get; set; } = "";
    }
}
