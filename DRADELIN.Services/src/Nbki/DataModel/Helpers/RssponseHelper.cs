/*
 * Reads one ProductType from XML text in which it sits inside a single wrapper element: the
 * wrapper's start tag is stepped over, XmlSerializer reads the inner element, then the wrapper's
 * end tag is consumed before the cast.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DRADELIN.Services.Nbki.DataModel.Helpers {
    
    public static class RssponseHelper {
        public static ProductType ReadProductTypeFromXml(TextReader tr) {
            ProductType productType;
            using (XmlReader xmlReader = XmlReader.Create(tr)) {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProductType));
                // Without this step the serializer would meet the wrapper instead of a
                // ProductType; ReadEndElement below throws if anything but the wrapper's end tag
                // follows.
                xmlReader.ReadStartElement();
                object oprt = xmlSerializer.Deserialize(xmlReader);
                xmlReader.ReadEndElement();
                productType = (ProductType)oprt;
            }
            return productType;
        }
    }
}
