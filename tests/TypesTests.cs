/*
 * Checks SaveableDictionary's indexer, ContainsKey, Remove and Keys, and that it survives a round
 * trip through XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace Ixledor.Library.Tests
{
    public class TypesTests
    {
        [Fact]
        public void DictionarySetsGetsAndRemoves()
        {
            var dict = new Types.SaveableDictionary<string, int>();
            dict["a"] = 1;
            dict["b"] = 2;
            // Assigning to an existing key overwrites it, so Keys still holds only a and b.
            dict["a"] = 3;

            Assert.Equal(3, dict["a"]);
            // Reading a missing key returns the default value 0 instead of throwing.
            Assert.Equal(0, dict["missing"]);
            Assert.True(dict.ContainsKey("b"));
            Assert.Equal(new[] { "a", "b" }, dict.Keys);

            dict.Remove("a");
            Assert.False(dict.ContainsKey("a"));
            // Removing a drops it from both ContainsKey and Keys.
            Assert.Equal(new[] { "b" }, dict.Keys);
        }

        [Fact]
        public void DictionaryRoundTripsThroughXmlSerializer()
        {
            var dict = new Types.SaveableDictionary<string, int>();
            dict["a"] = 1;
            dict["b"] = 2;

            var serializer = new XmlSerializer(typeof(Types.SaveableDictionary<string, int>));
            var writer = new StringWriter();
            serializer.Serialize(writer, dict);
            // Deserializes from the exact text that was written, so keys and values must come back
            // unchanged.
            var loaded = (Types.SaveableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new[] { "a", "b" }, loaded.Keys);
            Assert.Equal(2, loaded["b"]);
        }
    }
}
