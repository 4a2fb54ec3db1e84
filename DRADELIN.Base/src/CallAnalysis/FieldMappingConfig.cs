using System.Collections.Generic;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;

namespace DRADELIN.Base.CallAnalysis
{
    /// <summary>
    /// Класс, который описывает поле спец. структуры, на основании неё, формируются колонки в таблице анализа звонков
    /// </summary>
    public class FieldMappingConfig
    {
        /// <summary>
        /// Название поля, для отображения его в UI
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Ключ для поиска данных, в результатах от сервиса.
        /// </summary>
        public string ResponseName { get; set; }

        /// <summary>
        /// Строковое значение смысла описываемого поля
        /// </summary>
        public string FieldContextTypeString { get; set; }

        /// <summary>
        /// Строковое значение типа описываемого поля
        /// </summary>
        public string FieldTypeString { get; set; }

        /// <summary>
        /// Если описываемое поле, имеет тип "enum", то тут перечислены строковые значения элементов данного перечисления.
        /// </summary>
        public List<string> FieldEnumValues { get; set; }

        /// <summary>
        /// Флаг, указывающий, что данное поле необходимо добавить в фильтр.
        /// </summary>
        public bool UseInFilter { get; set; }

        /// <summary>
        /// Если описываемое поле, г=должно быть сохранено в базе данных, то для этого необходимо указать название колонки в таблице, где будет сохраняться значения от сервиса.
        /// </summary>
        public string DatabaseColumnName { get; set; }

        /// <summary>
        /// максимальное возможное количество баллов за метрику квалификации
        /// </summary>
        public int? MaxPoints { get; set; }

        /// <summary>
        /// метрика квалификации, итоговое количество баллов за которую будет равно указанному
        /// </summary>
        public string ValueOf { get; set; }
    }
}
