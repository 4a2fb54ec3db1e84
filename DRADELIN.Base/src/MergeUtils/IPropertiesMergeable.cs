using System.Collections.Generic;

namespace DRADELIN.Base.MergeUtils
{
    /// <summary>Сущность, для необходимой объединяемой модели, реализующая выражение объединимости свойств модели</summary>
    public interface IPropertiesMergeable
    {
        /// <summary>Получает набор свойств для объединения</summary>
        Dictionary<string, IMergeItem> GetMergeProperties(string mergeTypeCode, bool source);

        /// <summary>Применяет сделанные изменения для объекта</summary>
        void ApplyChanges(Dictionary<string, IMergeItem> changes, string mergeTypeCode);
    }
}
