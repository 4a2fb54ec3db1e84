using System;
using System.Xml.Serialization;

namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Person
{
    /// <summary>
    /// One identity document. The document type is fixed, and dates are written as dd.MM.yyyy
    /// strings.
    /// </summary>
    public class DocumentPart
    {
        /// <summary>
        /// The document type with hardcoded value 
        /// те "Общегражданский паспорт Российской Федерации”
        /// </summary>
        [XmlElement(ElementName = "doctype")]
        public string DocumentType
        {
            // The doctype element is always written as "1", whatever document is stored here.
            get => "1";
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The document number.
        /// </summary>
        [XmlElement(ElementName = "docno")]
        public string Number { get; set; }

        /// <summary>
        /// The direct string representation of the document registration date
        /// with hardcoded "dd.MM.yyyy" format.
        /// </summary>
        [XmlElement(ElementName = "docdate")]
        public string DocumentRegistrationDateString
        {
            // An unset registration date is still written, as 01.01.0001, because DateTime is not
            // nullable.
            get => DocumentRegistrationDate.ToString("dd.MM.yyyy");
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The direct string representation of the document expiration date.
        /// </summary>
        [XmlElement(ElementName = "docenddate", IsNullable = false)]
        public string DocumentExpirationDateString
        {
            // A null expiration date yields null, so with IsNullable set to false the docenddate
            // element is omitted.
            get => DocumentExpirationDate?.ToString("dd.MM.yyyy");
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The country code which has issued the document.                
        /// </summary>
        [XmlElement(ElementName = "doccountry", IsNullable = false)]
        public string Country { get; set; }

        /// <summary>
        /// The place name which has issued the document.
        /// </summary>
        [XmlElement(ElementName = "docplace")]
        public string IssuedPlace { get; set; }

        /// <summary>
        /// The Mvd number which has issued the document.                
        /// </summary>
        [XmlElement(ElementName = "docwho")]
        public string IssuedNumber { get; set; }

        /// <summary>
        /// The document registration date.
        /// </summary>
        [XmlIgnore]
        public DateTime DocumentRegistrationDate { get; set; }

        /// <summary>
        /// The document expiration date.
        /// </summary>
        [XmlIgnore]
        public DateTime? DocumentExpirationDate { get; set; }
    }

    /// <summary>
    /// This class has no members. Both incapacity and pboul in PersonPart use this type.
    /// </summary>
    public class IpPart
    {
    }
}
