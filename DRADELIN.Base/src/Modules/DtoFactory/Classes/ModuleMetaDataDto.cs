using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Метаданные модуля
    /// </summary>
    public class ModuleMetaDataDto
    {
        /// <summary>
        /// Колонки
        /// </summary>
        public List<ColumnSettings> Columns { get; set; }

        /// <summary>
        /// Сортировка по умолчанию: колонка, по которой производится сортировка
        /// </summary>
        public string DefaultSortedColumn { get; set; } = "";

        /// <summary>
        /// Сортировка по умолчанию: направление сортировки
        /// </summary>
        public SortModes DefaultSortedDirection { get; set; }
    }
}
