using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Events
{
    /// <summary>Интерфейс для отображения события клиента в ленте</summary>
    public interface IEventTapeItem
    {
        /// <summary>Id строки</summary>
        long Id { get; }
        /// <summary>Id клиента</summary>
        System.Guid ClientId { get; }
        /// <summary>Время записи</summary>
        System.DateTime CreationTime { get; set; }
        /// <summary>Наименование создателя. Может быть как сотрудник, так и процессы, например, &quot;Веб-сервис звонков&quot;</summary>
        string OwnerTitle { get; set; }
        /// <summary>Объект отображения</summary>
        string SlaveObjectTitle { get; }
        /// <summary>Описание в ленте</summary>
        string Description { get; set; }
        /// <summary>Тип главного объекта. Например, заявка</summary>
        BaseObjectTypes MasterObjectType { get; set; }
        /// <summary>Id главного объекта</summary>
        long MasterObjectId { get; set; }
        /// <summary>Тип вложенного объекта (совершаемое действие). Например, звонок</summary>
        EventSlaveObjectType SlaveObjectType { get; set; }
        /// <summary>Id вложенного объекта</summary>
        string SlaveObjectId { get; set; }
        /// <summary>Событие важное</summary>
        bool IsImportant { get; set; }
    }
}
