using System;

namespace DRADELIN.Base.Classes
{
	/// <summary>
	/// Интерфейс, описывающий общую информацию об удостоверении личности
	/// </summary>
	public interface IPassport
	{
        /// <summary>
        /// Гражданство
        /// </summary>
	    string Citizenship { get; }

	    /// <summary>
        /// Вид документа (Тип паспорта)
        /// </summary>
        PassportType DocumentType { get; }

        /// <summary>
        /// Является ли паспорт действительным. 
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Является ли паспорт пустым. Не заполнены даже серия, номер и тип
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Серийный номер
        /// </summary>
        string Number { get; set; }

        /// <summary>
        /// Дата выдачи
        /// </summary>
        DateTime RegistryDate { get; set; }

        /// <summary>
        /// Заполнены ли все данные
        /// </summary>
        bool IsFullData { get; set; }

        /// <summary>
        /// Адрес регистрации
        /// </summary>
        Address RegisterAddress { get; set; }

        /// <summary>
        /// Место выдачи
        /// </summary>
        string IssuedPlace { get; set; }

        /// <summary>
        /// Место рождения
        /// </summary>
        string Birthplace { get; set; }

        /// <summary>
        /// ОКЦМ в месте рождения
        /// </summary>
        string BirthplaceOKCMCode { get; set; }

        /// <summary>
        /// ОКАТО в месте рождения
        /// </summary>
        string BirthplaceOKATOCode { get; set; }

        // Методы

        /// <summary>
        /// Возвращает краткое описание паспорта
        /// </summary>
        /// <returns>Краткое описание паспорта</returns>
        string DocumentSimpeDiscription();
	}

    /// <summary>
    /// Тип удостоверения личности
    /// </summary>
    public enum PassportType
    {
        /// <summary>
        /// Неопределен
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// РФ
        /// </summary>
        Rf = 0,

        /// <summary>
        /// Вид на жительство (РФ)
        /// </summary>
        Residence = 1,

        /// <summary>
        /// Иностранный
        /// </summary>
        Foregin = 2
    }
}
