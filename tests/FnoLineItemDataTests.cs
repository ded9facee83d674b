/*
 * Checks the activation server value type and the line item class: their text form, equality and
 * emptiness rules, and round trips through XmlSerializer and BinaryFormatter.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using FnoLineItemData;
using FnoLineItemInfoService;
using Xunit;

namespace Tests
{
    public class FnoLineItemDataTests
    {
        [Fact]
        public void ActivationServerTextTrimsPartsAndKeepsEmptyOnes()
        {
            // ToString trims each part and joins the parts with commas, so a null part leaves an
            // empty slot: " A ", null, "B" gives "A,,B", and string interpolation produces the
            // same text.
            Assert.Equal("A,,B", new ActivationServer(" A ", null, "B").ToString());
            Assert.Equal("Server: A,,B", $"Server: {new ActivationServer(" A ", null, "B")}");
        }

        [Fact]
        public void ActivationServerEqualityNeedsEveryField()
        {
            var full = new ActivationServer("A", "http://a", "http://b");
            Assert.True(full.Equals(new ActivationServer("A", "http://a", "http://b")));
            Assert.False(full.Equals(new ActivationServer("A", "http://a", "http://c")));
            Assert.False(full.Equals(null));
            // Equality needs all three parts set: two servers with the same name and URL but a
            // null first URL compare unequal, even to each other.
            var partial = new ActivationServer("A", null, "http://b");
            Assert.False(partial.Equals(new ActivationServer("A", null, "http://b")));
        }

        [Fact]
        public void ActivationServerIsEmptyByNameOnly()
        {
            // IsEmpty looks only at the name, so URLs alone still count as empty and a name alone
            // does not.
            Assert.True(new ActivationServer(null, "http://a", "http://b").IsEmpty());
            Assert.False(new ActivationServer("A", null, null).IsEmpty());
        }

        [Fact]
        public void ActivationServerSerializesAsXmlAndObjectData()
        {
            var server = new ActivationServer("A", "http://a", "http://b");
            var serializer = new XmlSerializer(typeof(ActivationServer));
            var writer = new StringWriter();
            serializer.Serialize(writer, server);
            var back = (ActivationServer)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.True(server.Equals(back));

            // The same instance must also survive BinaryFormatter, which needs the type to be
            // marked serializable or to implement ISerializable.
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, server);
            stream.Position = 0;
            Assert.True(server.Equals((ActivationServer)new BinaryFormatter().Deserialize(stream)));
        }

        [Fact]
        public void LineItemRoundTripsAsXml()
        {
            var item = new FnoLineItem { LineItemExists = true, ActivationID = "ACT-1", ProductState = ProductState.DEPLOYED, NumberOfCopies = 3 };
            var serializer = new XmlSerializer(typeof(FnoLineItem));
            var writer = new StringWriter();
            serializer.Serialize(writer, item);
            // The ActivationID property is written as its own element with the value as text.
            Assert.Contains("<ActivationID>ACT-1</ActivationID>", writer.ToString());
            var back = (FnoLineItem)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(ProductState.DEPLOYED, back.ProductState);
            Assert.Equal(3, back.NumberOfCopies);
            Assert.True(back.LineItemExists);
        }
    }
}
