using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DRADELIN.Base.Common.Utils.Numbers;

namespace DRADELIN.Services.Equifax.DataModel
{
    /// <summary>
    /// The credit history request data model class.
    /// </summary>
    /// <remarks>
    /// Версия формата Свода кредитных историй "Эквифакс Кредит Сервисиз": 3.4
    /// </remarks>
    [XmlRoot(ElementName = "fch")]
    public class CreditReport
    {
        /// <summary>
        /// The version attribute is always written as 3.4. The setter throws, so this type cannot
        /// be read back through XmlSerializer.
        /// </summary>
        [XmlAttribute("version")]
        public string Version
        {
            get => "3.4";
    	    set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// The header info part element.
        /// </summary>
        [XmlElement(ElementName = "head")]
        public HeaderPart Header { get; set; }

	    /// <summary>
        /// The credit history information part element collection.
	    /// </summary>
        [XmlElement(ElementName = "info")]
        public List<InfoPart> InfoParts
        {
            // The getter returns the internal list itself, so adding to the result changes the
            // report.
            get => _infoParts;
            set
            {
                // The list is cleared and refilled rather than replaced, so the readonly backing
                // list survives. Assigning null leaves it empty.
                _infoParts.Clear();

                if (value != null)
                {
                    _infoParts.AddRange(value);
                }
            }
        }
        
        /// <summary>
        /// The credit history information part with one element in it.
        /// </summary>
        [XmlIgnore]
        public InfoPart InfoPart
        {
            // This is a write-only shortcut that replaces all parts with a single one. Assigning
            // null clears the list.
            set => InfoParts = value == null ? null : new List<InfoPart> { value };
        }

        /// <summary>
        /// The footer element.
        /// </summary>
        [XmlElement(ElementName = "footer")]
        public FooterPart FooterPart
        {
            // The record count is computed from the info parts on every read, so reccount always
            // matches the number of info elements written. For example, 3 parts give reccount 3.
            get => new FooterPart
            {
                RecordsCount = _infoParts?.Count ?? 0
            };
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The internal storage for credit history information part.
        /// </summary>
        [XmlIgnore]
        readonly List<InfoPart> _infoParts = new List<InfoPart>();
    }

    /// <summary>
    /// The footer carries only the number of info records.
    /// </summary>
    public class FooterPart
    {
        /// <summary>
        /// The number of records in document.
        /// </summary>
        [XmlElement(ElementName = "reccount")]
        public int RecordsCount { get; set; }
    }

    /// <summary>
    /// The header holds the generation date, written as a fixed dd.MM.yyyy string.
    /// </summary>
    public class HeaderPart
    {
        /// <summary>
        /// The date string when report file was generated.
        /// </summary>
        /// <remarks>
        /// String representation of the <see cref="HeaderPart.Date"/> property bypassing the 
        /// locale settings.
        /// The setter is not implemented.
        /// </remarks>
        [XmlElement(ElementName = "date")]
        public string DateString
        {
            // Custom format specifiers give the pattern, for example 05.03.2024. The separator is
            // the literal '.' only when the current culture's date separator is a dot, because '.'
            // is not escaped in the format.
            get => Date.ToString("dd.MM.yyyy");
            set => throw new System.NotSupportedException();
        }

        /// <summary>
        /// The date when report was ganerated.
        /// </summary>
        [XmlIgnore]
        public DateTime Date { get; set; }
    }
    
    /// <summary>
    /// One credit history record. Any part left null is omitted from the XML because IsNullable is
    /// set to false.
    /// </summary>
    public class InfoPart
    {
        /// <summary>
        /// In case of a contract record, a unique number of the record is assigned.
        /// If the record is a new one, the system generates new records number to start with.
        /// </summary>
        /// <remarks>
        /// It is recommended to keep record ID that is issued by the system, but send
        /// unchanged records without an ID. In this case a full report will be browsed
        /// for an identical subscriber record. If the latter is inorrect for whatever reason,
        /// the report shall be sent with a correct record ID. In such cases the report with 
        /// the changed field "Number" shall be additionally watchthrough.
        /// </remarks>
        [XmlAttribute("recnumber")]
        public string RecordCode { get; set; }

        /// <summary>
        /// The client info part.
        /// </summary>
        [XmlElement(ElementName = "title_part")]
        public SimpleModel.Client.TitlePart TitlePart { get; set; }
        
        /// <summary>
        /// The credit obligation info part.
        /// </summary>
        [XmlElement(ElementName = "credit", IsNullable = false)]
        public SimpleModel.Contract.CreditPart CreditPart { get; set; }

        /// <summary>
        /// The guarantee obligation info part.
        /// </summary>
        [XmlElement(ElementName = "guarantee", IsNullable = false)]
        public SimpleModel.Contract.GuaranteePart GuaranteePart { get; set; }
    }
}
