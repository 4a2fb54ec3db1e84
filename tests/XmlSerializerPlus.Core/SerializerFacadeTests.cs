/*
 * Round-trips an Order through SerializerFacade with an XmlWriter and an XmlReader. A global
 * CollectionTransformer is registered for the list field before the facade is built.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;
using Xunit;

namespace Back.Tests.XmlSerializerPlus
{
    public class SerializerFacadeTests
    {
        // The default selection takes private fields only.
        public class Order
        {
            private string number;
            private List<string> lines = new List<string>();
            public string Marker;

            public Order() { }
            public Order(string number, params string[] lines) { this.number = number; this.lines.AddRange(lines); Marker = "set"; }
            public string Number { get { return number; } }
            public List<string> Lines { get { return lines; } }
        }

        [Fact]
        public void ObjectSurvivesTheXmlRoundTrip()
        {
            var settings = new SerializerSettings();
            settings.AddGlobalTypeTransformer(new CollectionTransformer(settings));
            var facade = new SerializerFacade<Order>(settings);
            var sw = new StringWriter();
            using (var writer = XmlWriter.Create(sw))
                facade.Serialize(writer, new Order("A-17", "tyres", "oil"));

            Order back;
            using (var reader = XmlReader.Create(new StringReader(sw.ToString())))
                back = facade.Deserialize(reader);

            Assert.Equal("A-17", back.Number);
            // The list comes back with its items in the order they were written.
            Assert.Equal(new[] { "tyres", "oil" }, back.Lines);
            // Marker is public, so it is not serialized and comes back null, even though the
            // constructor set it.
            Assert.Null(back.Marker);
        }
    }
}
