using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Информация о субъекте-юрлице
    /// </summary>
    public class Subject_UL : SubjectBase
    {
        /// <summary>
        /// Информация о субъекте-юрлице
        /// </summary>
        [XmlElement(ElementName = "UldtlBlock")]
        public string UldtlBlock { get; set; }
        
        /// <summary>
        /// Информация о кредите юрлица
        /// </summary>
        [XmlElement(ElementName = "UlcrdBlock")]
        public string UlcrdBlock { get; set; }
    }
}
