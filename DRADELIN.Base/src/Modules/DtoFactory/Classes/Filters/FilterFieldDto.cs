using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Filters
{
    /// <summary>
    /// Объект выбора из выпадающего списка
    /// </summary>
    public class FilterFieldValueDto
    {
        /// Значение
        public string Value { get; set; } = "";

        /// <summary>
        /// Отображемое имя
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Ключ
        /// </summary>
        public string Key { get; set; } = "";
    }

    /// <summary>
    /// DTO поля фильтрации
    /// </summary>
    public class FilterFieldDto
    {
        /// <summary>
        /// The JSON names are short lowercase keys that the web client reads. Renaming the C#
        /// property does not change the JSON, but changing a key does.
        /// </summary>
        [JsonProperty("id")]
        /// <summary>
        /// Идентификатор поля
        /// </summary>
        public string FieldId { get; set; } = "";

        [JsonProperty("title")]
        /// <summary>
        /// Отображаемое имя поля
        /// </summary>
        public string FieldTitle { get; set; } = "";

        [JsonProperty("currentVal")]
        /// <summary>
        /// Текущее значение поля
        /// </summary>
        public string CurrentValue { get; set; } = "";

        [JsonProperty("defaultVal")]
        /// <summary>
        /// Значение поля по умолчанию
        /// </summary>
        public string DefaultValue { get; set; } = "";

        [JsonProperty("disabled")]
        /// <summary>
        /// Признак заблокированного поля
        /// </summary>
        public bool Disabled { get; set; }

        [JsonProperty("type")]
        /// <summary>
        /// Тип поля
        /// </summary>
        public FilterFieldTypes FieldType { get; set; }

        /// <summary>
        /// Null unless set. ClientAccountViewDto sets an empty list for its combos.
        /// </summary>
        [JsonProperty("values")]
        /// <summary>
        /// Возможные значения поля <see cref="FilterFieldValueDto"/> (для выпадающих списков)
        /// </summary>
        public List<FilterFieldValueDto> Values { get; set; }

        /// <summary>
        /// Filled per parent choice. In ClientAccountViewDto there is one entry per branch, in
        /// branch order.
        /// </summary>
        [JsonProperty("subItems")]
        /// <summary>
        /// Подчиненные поля (появляются при выборе данного поля)
        /// </summary>
        public List<FilterFieldDto> SubItems { get; set; }

        [JsonProperty("searchable")]
        /// <summary>
        /// Признак, что комбобокс поиска
        /// </summary>
        public bool AllowSearchable { get; set; }
    }
}
