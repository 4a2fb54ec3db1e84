using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{

    // Класс-контейнер для данных из ответа
    [XmlType("Document")]
    public class Document
    {
        #region Свойства
        
        /// <summary>
        /// Версия прикладной схемы ВК НБКИ, в соответствии с которой сформирован файл
        /// </summary>
        [XmlAttribute(AttributeName = "schemaVersion")]
        public string SchemaVersion { get; set; }

        /// <summary>
        /// Индивидуальный номер налогоплательщика (ИНН)
        /// </summary>
        [XmlAttribute(AttributeName = "inn")]
        public string Inn { get; set; }

        /// <summary>
        /// Основной государственный регистрационный номер (ОГРН)
        /// </summary>
        [XmlAttribute(AttributeName = "ogrn")]
        public string Ogrn { get; set; }

        /// <summary>
        /// Префикс (уникальный идентификатор) источника данных (и-получателя)
        /// </summary>
        [XmlAttribute(AttributeName = "sourceID")]
        public string SourceID { get; set; }

        /// <summary>
        /// Регистрационный номер файла запроса в списке
        /// </summary>
        [XmlAttribute(AttributeName = "regNumberDoc")]
        public string RegNumberDoc { get; set; }
        
        /// <summary>
        /// Дата создания файла в формате ГГГГ-ММ-ДД
        /// </summary>
        [XmlAttribute(AttributeName = "dateDoc")]
        public string DateDoc { get; set; }
        
        /// <summary>
        /// Количество запрашиваемых (по результатам проверки) субъектов
        /// </summary>
        [XmlAttribute(AttributeName = "subjectsCount")]
        public int SubjectsCount { get; set; }
        
        /// <summary>
        /// Количество информационных блоков (согласно параметрам источника)
        /// </summary>
        [XmlAttribute(AttributeName = "groupBlocksCount")]
        public int GroupBlocksCount { get; set; }

        /// <summary>
        /// Регистрационный номер документа (файла) в списке
        /// </summary>
        [XmlAttribute(AttributeName = "regNumberDocInaccept")]
        public string RegNumberDocInaccept { get; set; }
        
        /// <summary>
        /// Элемент контейнера с информацией кредитора
        /// </summary>
        [XmlElement(ElementName = "Source")]
        public Source Source { get; set; }
        
        /// <summary>
        /// Блоки идентификации субъекта
        /// </summary>
        [XmlArray("Data")]
        [XmlArrayItem(typeof(Subject_FL))]
        [XmlArrayItem(typeof(Subject_UL))]
        public List<SubjectBase> Data { get; set; }

        #endregion

        #region Сериализация

        /// <summary>
        /// XmlSerializer calls ShouldSerialize&lt;Property&gt; by naming convention; renaming this
        /// method or the property breaks the link silently.
        /// </summary>
        public bool ShouldSerializeRegNumberDocInaccept()
        {
            // Null or empty values drop the regNumberDocInaccept attribute from the output instead
            // of writing an empty one.
            return !string.IsNullOrEmpty(RegNumberDocInaccept);
        }

        #endregion
    }
}
