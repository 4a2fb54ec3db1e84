using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Информация о физическом лице
    /// </summary>
    public class Subject_FL : SubjectBase
    {
        #region Свойства
        
        /// <summary>
        /// Идентификатор в базе источника
        /// </summary>
        [XmlElement(ElementName = "idBase")]
        public string BaseId { get; set; }

        /// <summary>
        /// ФИО субъекта
        /// </summary>
        [XmlElement(ElementName = "FIO")]
        public FIO FIO { get; set; }

        /// <summary>
        /// ИНН
        /// </summary>
        [XmlElement(ElementName = "INNFL")]
        public string INN { get; set; }

        /// <summary>
        /// Пол
        /// </summary>
        [XmlElement(ElementName = "Gender")]
        public string Gender { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [XmlElement(ElementName = "BirthDate")]
        public string BirthDate { get; set; }

        /// <summary>
        /// Страна рождения
        /// </summary>
        [XmlElement(ElementName = "BirdthCountry")]
        public string BirdthCountry { get; set; }

        /// <summary>
        /// Место рождения
        /// </summary>
        [XmlElement(ElementName = "BirthPlace")]
        public string BirthPlace { get; set; }

        /// <summary>
        /// Гражданство
        /// </summary>
        [XmlElement(ElementName = "Citizenship")]
        public string Citizenship { get; set; }

        /// <summary>
        /// Пенсионное удостоверение (доставшееся от УГТДЗ НБКИ, перенесённое в ГУТДФ без изменений)
        /// </summary>
        [XmlElement(ElementName = "PFR")]
        public string PFR { get; set; }

        /// <summary>
        /// СНИЛС
        /// </summary>
        [XmlElement(ElementName = "SNILS")]
        public string SNILS { get; set; }

        /// <summary>
        /// № контракта/счета по кредитному договору
        /// </summary>
        [XmlElement(ElementName = "NumberDoc")]
        public string NumberDoc { get; set; }
        
        /// <summary>
        /// Дата формирования контракта/счета по кредитному договору
        /// </summary>
        [XmlElement(ElementName = "DateDoc")]
        public string DateDoc { get; set; }

        /// <summary>
        /// Документ
        /// </summary>
        [XmlElement(ElementName = "Document")]
        public new List<Document> Document { get; set; }
        
        /// <summary>
        /// Адрес (устанавливается согласование адреса, после межзонной сверки, в этом случае тег содержит только идентификатор)
        /// </summary>
        [XmlElement(ElementName = "Address")]
        public List<Address> Address { get; set; }

        /// <summary>
        /// № дела
        /// </summary>
        [XmlElement(ElementName = "CaseNumber")]
        public string CaseNumber { get; set; }

        /// <summary>
        /// Информация об исполнительном производстве
        /// </summary>
        [XmlElement(ElementName = "Enforcement")]
        public string Enforcement { get; set; }

        /// <summary>
        /// Лизинговые сделки
        /// </summary>
        [XmlElement(ElementName = "Leasing")]
        public Leasing Leasing { get; set; }
        #endregion
    }
}
