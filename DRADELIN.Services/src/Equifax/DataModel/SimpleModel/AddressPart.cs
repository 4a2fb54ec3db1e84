using System.Xml.Serialization;

namespace DRADELIN.Services.Equifax.DataModel.SimpleModel
{
    /// <summary>
    /// The address info part element.
    /// </summary>
    public class AddressPart
    {
        /// <summary>
        /// The sign "ours" entity or "someone's".
        /// </summary>
        [XmlElement(ElementName = "owner")]
        public int StateState
        {
            // The owner element is always written as 9. The setter throws on deserialization.
            get => 9;
            set => throw new System.NotSupportedException();
        }

        /// <summary>
        /// The country code.
        /// </summary>
        [XmlElement(ElementName = "country")]
        public string CountryCode
        {
            // The country element is always written as RU, whatever the address holds.
            get => "RU";
            set => throw new System.NotSupportedException();
        }
        
        /// <summary>
        /// The region code.
        /// </summary>
        [XmlElement(ElementName = "region")]
        public string RegionCode { get; set; }

        /// <summary>
        /// The postal code.
        /// </summary>
        [XmlElement(ElementName = "index")]
        public string PostalCode { get; set; }

        /// <summary>
        /// The city name.
        /// </summary>
        [XmlElement(ElementName = "city")]
        public string CityName { get; set; }

        /// <summary>
        /// The district name.
        /// </summary>
        [XmlElement(ElementName = "district", IsNullable = false)]
        public string DistrictName { get; set; }

        /// <summary>
        /// The street name.
        /// </summary>
        [XmlElement(ElementName = "street", IsNullable = false)]
        public string StreetName { get; set; }

        /// <summary>
        /// The house name.
        /// </summary>        
        [XmlElement(ElementName = "house_no", IsNullable = false)]
        public string HouseName { get; set; }

        /// <summary>
        /// The building name.
        /// </summary>
        [XmlElement(ElementName = "build_no", IsNullable = false)]
        public string BuildingName { get; set; }

        /// <summary>
        /// The block name.
        /// </summary>
        [XmlElement(ElementName = "block_no", IsNullable = false)]
        public string BlockName { get; set; }

        /// <summary>
        /// The apartment name.
        /// </summary>
        [XmlElement(ElementName = "apartment_no", IsNullable = false)]
        public string ApartmentName { get; set; }
    }
}
