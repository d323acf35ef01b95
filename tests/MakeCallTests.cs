/*
 * Serializes a MakeCall with every property set and parses the result as XML: the root must be
 * named MakeCall and each property must appear as an attribute named with an "s" prefix, so
 * Extension becomes sExtension and To becomes sTo.
 */
using System.Xml.Linq;
using DrariVik.EldaVel;
using Xunit;

namespace Tests
{
    public class MakeCallTests
    {
        [Fact]
        public void SerializeWritesEachValueAsItsPrefixedAttribute()
        {
            MakeCall call = new MakeCall();
            call.Version = "1.0";
            call.ID = "agent";
            call.Password = "pw";
            call.Domain = "example.local";
            call.Extension = "2001";
            call.CallerId = "0212345678";
            call.To = "0101234567";

            // XDocument.Parse throws, failing the test, if Serialize does not return well-formed
            // XML.
            XElement element = XDocument.Parse(call.Serialize()).Root;

            Assert.Equal("MakeCall", element.Name.LocalName);
            Assert.Equal("1.0", (string)element.Attribute("sVersion"));
            Assert.Equal("agent", (string)element.Attribute("sId"));
            Assert.Equal("pw", (string)element.Attribute("sPassword"));
            Assert.Equal("example.local", (string)element.Attribute("sDomain"));
            Assert.Equal("2001", (string)element.Attribute("sExtension"));
            Assert.Equal("0212345678", (string)element.Attribute("sCallerId"));
            Assert.Equal("0101234567", (string)element.Attribute("sTo"));
        }
    }
}
