using System.Collections.Generic;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Cells stays null until it is filled.
    /// </summary>
    public class TableRowDto
    {
        public string Title { get; set; } = "";

        /// <summary>
        /// Идетификатор (для возможного выполнения действия на сервере)
        /// </summary>
        public long Id { get; set; }

        public string Color { get; set; } = "";

        public List<TableCellDto> Cells { get; set; }

    }
}
