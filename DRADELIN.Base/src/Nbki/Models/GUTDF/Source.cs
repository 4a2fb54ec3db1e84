using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Сведения о кредиторе
    /// </summary>
    [XmlType("Source")]
    public class Source
    {
        /// <summary>
        /// Контейнер данных
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public Source_Data Data { get; set; }
    }
}
