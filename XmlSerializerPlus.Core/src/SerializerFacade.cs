/*
 * Wraps XmlSerializer with a transformer chain. Writing converts the object forward through the
 * chain and serializes the result as the chain's final type. Reading deserializes that type and
 * converts the value back.
 */
using System.Xml.Serialization;
using System.Xml;

namespace XmlSerializerPlus.Core
{
    public class SerializerFacade<TargetType>
    {
        private SerializerSettings settings;

        public SerializerFacade(SerializerSettings settings)
        {
            this.settings = settings;
        }

        public void Serialize(XmlWriter writer, TargetType obj)
        {
            // A chain is built on every call from the current settings, so changes to the settings
            // between calls take effect.
            TransformerChain chain = new TransformerChain(new TypeContext(typeof(TargetType)), settings);
            var ser = new XmlSerializer(chain.GetFinalType());
            ser.Serialize(writer, chain.GetFinalValue(obj));
        }

        public TargetType Deserialize(XmlReader reader)
        {
            TransformerChain chain = new TransformerChain(new TypeContext(typeof(TargetType)), settings);
            var ser = new XmlSerializer(chain.GetFinalType());
            // The cast throws if the reversed chain does not yield a TargetType.
            return (TargetType) chain.GetInitialValue(ser.Deserialize(reader));
        }
    }
}
