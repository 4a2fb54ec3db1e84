using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Person
{
    /// <summary>
    /// The information part about a physical person which is the report client.
    /// </summary>
    public class PersonPart
    {        
        /// <summary>
        /// The person's last name.
        /// </summary>
        [XmlElement(ElementName = "lastname")]
        public string LastName { get; set; }

        /// <summary>
        /// The perseon's first name.
        /// </summary>
        [XmlElement(ElementName = "firstname")]
        public string FirstName { get; set; }

        /// <summary>
        /// The person's second name.
        /// </summary>
        [XmlElement(ElementName = "middlename", IsNullable = false)]
        public string MiddleName { get; set; }
        
        /// <summary>
        /// The direct string representation of the person birthdat.
        /// </summary>
        [XmlElement(ElementName = "birthday")]
        public string BirthdayString
        {
            // An unset birthday is still written, as 01.01.0001, because Birthday is a
            // non-nullable DateTime.
            get => Birthday.ToString("dd.MM.yyyy");
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The person birthplace (as String).
        /// </summary>
        [XmlElement(ElementName = "birthplace")]
        public string Birthplace { get; set; }
        
        /// <summary>
        /// The valid general documents part.
        /// </summary>
        [XmlElement(ElementName = "doc")]
        public List<DocumentPart> DocumentParts
        {
            // The getter returns the internal list, so callers can change the documents in place.
            get => _documentParts;
            set
            {
                // The list is cleared and refilled so that the readonly backing list is kept.
                // Assigning null leaves it with no documents.
                _documentParts.Clear();

                if (value != null)
                {
                    _documentParts.AddRange(value);
                }
            }
        }
        
        /// <summary>
        /// This is a write-only shortcut that replaces all documents with one. Assigning null
        /// removes them all.
        /// </summary>
        [XmlIgnore]
        public DocumentPart DocumentPart
        {
            set => DocumentParts = value == null ? null : new List<DocumentPart> { value };
        }

        /// <summary>
        /// The taxpayer id.
        /// </summary>
        [XmlElement(ElementName = "inn", IsNullable = false)]
        public string TaxId { get; set; }

        /// <summary>
        /// The Personal Funds Number.
        /// </summary>
        [XmlElement(ElementName = "pfno", IsNullable = false)]
        public string Pfno { get; set; }

        /// <summary>
        /// The incapacity to work part.
        /// </summary>
        [XmlElement(ElementName = "incapacity", IsNullable = false)]
        public IpPart IncapacityPart { get; set; }

        /// <summary>
        /// The previous surname part.
        /// </summary>
        [XmlElement(ElementName = "history_title", IsNullable = false)]
        public PersonPart HistoryPart { get; set; }

        /// <summary>
        /// The sole traider in information part.
        /// </summary>
        [XmlElement(ElementName = "pboul", IsNullable = false)]
        public IpPart IpPart { get; set; }

        /// <summary>
        /// The person birthday.
        /// </summary>
        [XmlIgnore]
        public DateTime Birthday { get; set; }

        /// <summary>
        /// The internal storage for the general document parts.
        /// </summary>
        [XmlIgnore]
        private readonly List<DocumentPart> _documentParts = new List<DocumentPart>();
    }
}
