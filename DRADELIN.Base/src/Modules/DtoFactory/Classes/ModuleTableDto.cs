using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.ModuleFilter;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Modules.GroupAction;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// DTO для отображения табличных данных в модуле
    /// </summary>
    public class ModuleTableDto
    {
        /// <summary>
        /// Идентификатор вкладки
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Наименование вкладки
        /// </summary>
        public string TabName { get; set; } = "";

        /// <summary>
        /// Идентификатор вида в рамках модуля
        /// </summary>
        public string ViewId { get; set; } = "";

        /// <summary>
        /// Размер страницы
        /// </summary>
        public long PageSize { get; set; } = 50;

        /// <summary>
        /// Номер текущей страницы
        /// </summary>
        public long PageNumber { get; set; } = 1;

        /// <summary>
        /// Id колонки, по которой производится сортировка данных
        /// </summary>
        public string SortedColumn { get; set; } = "";

        /// <summary>
        /// Sort direction as a number. It defaults to 0.
        /// </summary>
        public long SortedDirection { get; set; }

        /// <summary>
        /// Текущие выбранные колонки
        /// </summary>
        public List<ColumnDto> CurrentColumns { get; set; } = new List<ColumnDto>();

        /// <summary>
        /// Текущие строки таблицы
        /// </summary>
        public List<TableRowDto> CurrentRows { get; set; }

        /// <summary>
        /// Текущий фильтр в таблице
        /// </summary>
        public FilterDto Filter { get; set; }

        /// <summary>
        /// Текущие значения фильтра (для AJAX выполнения)
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> CurrentFilterValues { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Фильтры модуля
        /// </summary>
        [JsonIgnore]
        public List<ModuleFilterDto> ModuleFilters { get; set; } = new List<ModuleFilterDto>();
        
        /// <summary>
        /// Коллекция фильтров для модуля
        /// </summary>
        public Dictionary<long, string> ModuleFilterCollection { get; set; } = new Dictionary<long, string>();

        /// <summary>
        /// Доступные варианты представлений
        /// </summary>
        public bool AvailableContextView { get; set; }

        /// <summary>
        /// Type of the objects linked to ContextObjectId.
        /// </summary>
        public BaseObjectTypes LinkedObjectsType { get; set; }

        /// <summary>
        /// Id of the object whose linked records the table shows. It defaults to 0.
        /// </summary>
        public long ContextObjectId { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public List<GroupActionInfo> AvailableGroupActions { get; set; } = new List<GroupActionInfo>();

        /// <summary>
        /// Строка с полным идентификатором (состоит из Id и необязательной части - ViewId
        /// </summary>
        public string FullViewId
        {
            get
            {
                // Joins Id and ViewId with "_" only when both are set. For example, Id "pays" and
                // ViewId "v2" give "pays_v2", Id "" and ViewId "v2" give "v2", and an empty ViewId
                // gives "pays".
                var ret = Id;
                if (!string.IsNullOrEmpty(ViewId))
                {
                    if (!string.IsNullOrEmpty(ret)) ret += "_";
                    ret += ViewId;
                }

                return ret;
            }
        }

        /// <summary>
        /// Дополнительны значения, заполняемые в методах
        /// </summary>
        public Dictionary<string, string> MetaInfo { get; set; }
    }
}
