using System.Collections.Generic;

namespace DRADELIN.Base.Filials
{

    /// <summary>
    /// Класс представляет упрощенное описание филиала (или валидного поля таблицы филиала)
    /// </summary>
    public class FilialSimpleDTO
    {
        /// <summary>
        /// Id Филиала
        /// </summary>
        public long ID { get; set; } = -1;

        /// <summary>
        /// Наименование
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Префикс
        /// </summary>
        public string FilialPrefix { get; set; } = "";

        /// <summary>
        /// Сокращенное наименование
        /// </summary>
        public string ShortTitle { get; set; } = "";

        /// <summary>
        /// Город
        /// </summary>
        public string City { get; set; } = "";

        /// <summary>
        /// Short legal-entity name, filled from Filial.StructName.
        /// </summary>
        public string StructName { get; set; } = "";

        public string FilialRegionName { get; set; } = "";

        /// <summary>
        /// Массив идентификаторов компаний в которых филиал задействован (Билет, ломбард и тд)
        /// </summary>
        public List<long> AviableCompaniesIds { get; set; }

        /// <summary>
        /// Данный филиал задействован во всех компаниях (в поле AviableCompaniesIds игнорируется)
        /// </summary>
        public bool AviableAllCompanies { get; set; }

        /// <summary>
        /// Не отображать филиал в общих списках филиалов
        /// </summary>
        public bool NotViewFilialInLists { get; set; }
    }

    /// <summary>
    /// Доп. свойства филиала - связь с компаниями
    /// </summary>
    public class CompanyLink
    {
        /// <summary>
        /// Id Компании
        /// </summary>
        public long CompanyId { get; set; }

        /// <summary>
        /// Generic per-company attributes; this code gives them no meaning.
        /// </summary>
        public string Attr1 { get; set; } = "";
        public string Attr2 { get; set; } = "";
        public string Attr3 { get; set; } = "";
        public string Attr4 { get; set; } = "";
        public string Attr5 { get; set; } = "";
        public string Attr6 { get; set; } = "";
        public string Attr7 { get; set; } = "";
        public string Attr8 { get; set; } = "";
        public string Attr9 { get; set; } = "";
        public string Attr10 { get; set; } = "";
    }
}
