using System;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Класс для сощдания таблиц, описывает поле таблицы
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Имя поля
        /// </summary>
        public string Name;
        /// <summary>
        /// Тип поля
        /// </summary>
        public Type FieldType;
        /// <summary>
        /// Может ли поле быть пустым
        /// </summary>
        public bool IsNullable;
        /// <summary>
        /// Значение поля по умолчанию
        /// </summary>
        public String DefaultValue;
        /// <summary>
        /// Будет ли разбиваться слово на части
        /// </summary>
        public bool IsShort;
        
        /// <summary>
        /// Создает поле, которое не может содержать неопределенность
        /// </summary>
        /// <param name="name">Имя поля</param>
        /// <param name="type">Тип поля</param>
        public Field(string name, Type type)
        {
            this.Name = name;
            this.FieldType = type;
            // IsShort is set only here; the other constructors leave it at the field default of
            // false.
            this.IsNullable = false;
            // Defaults to an empty string rather than null, so callers can read DefaultValue
            // without a null check.
            this.DefaultValue = "";
            IsShort = false;
        }

        /// <summary>
        /// Создает поле
        /// </summary>
        /// <param name="name">Имя поля</param>
        /// <param name="type">Тип поля</param>
        /// <param name="isNullable">Может ли содержать неопределенность</param>
        public Field(string name, Type type, bool isNullable)
        {
            this.Name = name;
            this.FieldType = type;
            this.IsNullable = isNullable;
            this.DefaultValue = "";
        }

        /// <summary>
        /// Создает поле, которое не может содержать неопределенность
        /// </summary>
        /// <param name="name">Имя поля</param>
        /// <param name="type">Тип поля</param>
        /// <param name="defaultValue">Значение для заполнения</param>
        public Field(string name, Type type, string defaultValue)
        {
            this.Name = name;
            this.FieldType = type;
            this.IsNullable = false;
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Создает поле
        /// </summary>
        /// <param name="name">Имя поля</param>
        /// <param name="type">Тип поля</param>
        /// <param name="isNullable">Может ли содержать неопределенность</param>
        /// <param name="defaultValue">Значение для заполнения</param>
        public Field(string name, Type type, bool isNullable, string defaultValue)
        {
            this.Name = name;
            this.FieldType = type;
            this.IsNullable = isNullable;
            this.DefaultValue = defaultValue;
        }
    }
}
