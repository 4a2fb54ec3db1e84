using System.Collections.Generic;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Filters
{
    /// <summary>
    /// Фильтр
    /// </summary>
    public class FilterDto
    {
        /// <summary>
        /// Идентификатор текущего фильтра
        /// </summary>
        public long FilterId { get; set; } = -1;
        
        /// <summary>
        /// Наименование фильтра
        /// </summary>
        public string FilterName { get; set; } = "";
        
        /// <summary>
        /// Полня фильтрации
        /// </summary>
        public List<FilterFieldDto> PrimaryFields { get; set; }

        /// <summary>
        /// Дополнительные поля
        /// </summary>
        public List<FilterFieldDto> SecondaryFields { get; set; }

        /// <summary>
        /// Текущее значение <see cref="SmartFilter"/> (необходимо для AJAX выполнения)
        /// </summary>
        public string SmartFilterValue { get; set; } = "";
    }
}
