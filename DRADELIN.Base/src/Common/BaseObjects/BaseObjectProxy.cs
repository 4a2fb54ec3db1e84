using System;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.Common.BaseObjects
{
    /// <summary>
    /// Ссылка на базовый объект: только его тип, идентификатор, имя и дата, без загрузки самого
    /// объекта. Полный объект получают через BaseObjectsFactory.ReLoadItem.
    /// </summary>
    public class BaseObjectProxy : IBaseObject, IBaseObject<long>
    {
        public BaseObjectProxy() { }

        public BaseObjectProxy(long baseObjectId, BaseObjectTypes baseObjectType, string baseObjectName)
        {
            BaseObjectId = baseObjectId;
            BaseObjectType = baseObjectType;
            BaseObjectName = baseObjectName;
        }

        public BaseObjectProxy(long baseObjectId, BaseObjectTypes baseObjectType, string baseObjectName, DateTime baseObjectDate)
            : this(baseObjectId, baseObjectType, baseObjectName)
        {
            BaseObjectDate = baseObjectDate;
        }

        /// <summary>
        /// Копирует тип, идентификатор, имя и дату указанного объекта.
        /// </summary>
        public BaseObjectProxy(IBaseObject baseObject)
            : this(baseObject.BaseObjectId, baseObject.BaseObjectType, baseObject.BaseObjectName, baseObject.BaseObjectDate)
        {
        }

        /// <summary>
        /// Уникальный идентификатор Базового Обьекта.
        /// </summary>
        public long BaseObjectId { get; set; }

        /// <summary>
        /// Тип Базового Обьекта.
        /// </summary>
        public BaseObjectTypes BaseObjectType { get; set; }

        /// <summary>
        /// Имя Базового Обьекта.
        /// </summary>
        public string BaseObjectName { get; set; }

        /// <summary>
        /// Дата Базового Обьекта.
        /// </summary>
        public DateTime BaseObjectDate { get; set; }

        /// <summary>
        /// Объект в JSON (так его кладут в ячейки таблиц).
        /// </summary>
        [JsonIgnore]
        public string Json => JsonConvert.SerializeObject(this, Config.JsonDateFormatSettings);
    }
}
