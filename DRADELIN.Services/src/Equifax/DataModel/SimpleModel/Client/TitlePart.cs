using System;
using System.Xml.Serialization;

namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Client
{
    /// <summary>
    /// The client block. The type element is fixed at 0, and the person and organization blocks are
    /// written only when they are set.
    /// </summary>
    public class TitlePart
    {
        /// <summary>
        /// The client id.
        /// Номер идентификатора - от 5-ти до 50-ти цифр, и (или) от 15-ти до 64-х букв, 
        /// допускается отсутствие идентификатора.
        /// </summary>
        [XmlElement(ElementName = "number")]
        public string IdCode { get; set; }

        /// <summary>
        /// The client type flag.
        /// </summary>
        [XmlElement(ElementName = "type")]
        public int TypeCode
        {
            // Every client is written with type 0. Deserializing this property throws.
            get => 0;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The code according to the classification of enterprises and organizations.
        /// </summary>
        [XmlElement(ElementName = "code", IsNullable = false)]
        public string ChbCode { get; set; }

        /// <summary>
        /// The individual information part.
        /// </summary>
        /// <remarks>
        /// Single condition for the client inclusion in the report as an individual is
        /// a valid general document. May not be specified for a client with an "organization" type of id.
        /// </remarks>
        [XmlElement(ElementName = "private", IsNullable = false)]
        public Person.PersonPart PersonPart { get; set; }

        /// <summary>
        /// The organization information part.
        /// </summary>
        /// <remarks>
        /// Name and (or) INN should be specified for a client with an "organization" type of id.
        /// </remarks>
        [XmlElement(ElementName = "commercial", IsNullable = false)]
        public Company.CommercialPart CommercialPart { get; set; }

        /// <summary>
        /// The registration address info part.
        /// </summary>
        /// <remarks>
        /// Registry address may not be specified for a client with a "Person" type of id.
        /// </remarks>
        [XmlElement(ElementName = "address_reg")]
        public AddressPart RegistryAddressPart { get; set; }

        /// <summary>
        /// The residential (actual) address info.
        /// Аттрибут content.required = "no" 
        /// </summary>
        [XmlElement(ElementName = "address_fact")]
        public AddressPart ActualAddressPart { get; set; }
    }
}
