/*
 * Carries one list's stored settings (ids, description, columns and default sort) as a plain
 * object with non-null string defaults.
 */
using System.Collections.Generic;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.Modules.ModuleListSettngs
{
    public class ModuleListSettingsDto
    {
        /// <summary>
        /// Defaults to -1 until a stored Id is assigned.
        /// </summary>
        public long Id { get; set; } = -1;

        public string ModuleId { get; set; } = string.Empty;

        public string ListId { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;


        public List<ColumnSettings> Columns { get; set; }

        public string DefaultSortColumn { get; set; } = string.Empty;

        public int DefaultSortDirection { get; set; }
    }
}
