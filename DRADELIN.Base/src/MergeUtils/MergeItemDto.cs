using System;

namespace DRADELIN.Base.MergeUtils
{
    /// <summary>
    /// Представляет состояние поля для слияния клиентов DTO
    /// </summary>
    public class MergeItemDto
    {
        /// <summary>
        /// Первый элемент отсутствует
        /// </summary>
        public bool NotExistsSource { get; set; }

        /// <summary>
        /// Второй элемент отсутствует
        /// </summary>
        public bool NotExistsTarget { get; set; }

        /// <summary>
        /// Запись только на чтение (для атрибутов "Создано", "Изменено")
        /// </summary>
        public bool Readonly { get; set; }

        /// <summary>
        /// Элемент отмечен как выбранный
        /// </summary>
        public bool Checked { get; set; }
        
        /// <summary>
        /// Название поля
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Тип свойства 
        /// </summary>
        public Type ObjectType { get; set; }

        /// <summary>
        /// Первый элемент для больших объектов
        /// </summary>
        public string DisplaySource { get; set; }

        /// <summary>
        /// Значение первого элемента
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Второй элемент для больших объектов
        /// </summary>
        public string DisplayTarget { get; set; }

        /// <summary>
        /// Значение второго элемента
        /// </summary>
        public string Target { get; set; }
    }
}
