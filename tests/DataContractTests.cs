/*
 * Round-trip tests for the data contract types. Each test deserializes a short XML string with
 * DataContractSerializer, checks the mapped properties, and often writes the object back to check
 * the element names it produces. Together they pin down the wire format: element names differ from
 * property names, required members make an incomplete document fail, and obj and lib keep elements
 * they do not declare.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using Microsoft.MSEC.DataContract;
using Xunit;

namespace Tests
{
    public class DataContractTests
    {
        /// <summary>
        /// Namespace of the contract types; both the root and the member elements of the test XML
        /// must be in it to be matched.
        /// </summary>
        private const string Ns = "http://schemas.datacontract.org/2004/07/Microsoft.MSEC.DataContract";

        private static T Read<T>(string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private static XElement Write<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
                // The serializer writes UTF-8 to a stream by default, so the bytes are decoded the
                // same way before parsing.
                return XElement.Parse(Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        [Fact]
        public void SettingsRoundTripWithChecksExecutedAndRefuseADocumentWithoutIt()
        {
            // Items of a string list serialize as string elements in the serialization arrays
            // namespace, hence the second prefix.
            var settings = Read<BinScopeRunSettings>(
                "<settings xmlns='" + Ns + "' xmlns:a='http://schemas.microsoft.com/2003/10/Serialization/Arrays'>" +
                "<checksExecuted><a:string>ATLVersionCheck</a:string></checksExecuted></settings>");
            Assert.Equal(new[] { "ATLVersionCheck" }, settings.ChecksRun);

            XElement written = Write(settings);
            Assert.Equal("settings", written.Name.LocalName);
            Assert.Equal("ATLVersionCheck", written.Element(XName.Get("checksExecuted", Ns)).Value);

            // A settings element without checksExecuted must fail, so that member is required.
            Assert.Throws<SerializationException>(() => Read<BinScopeRunSettings>("<settings xmlns='" + Ns + "'/>"));
        }

        [Fact]
        public void AttackSurfaceItemReadsPathVersionsLengthAndObjects()
        {
            // The members appear in alphabetical order of their element names, which is the order
            // DataContractSerializer expects when no explicit Order is set.
            var item = Read<BinScopeAttackSurface>(
                "<item xmlns='" + Ns + "'><length>42</length><objects><obj><name>a.obj</name></obj></objects>" +
                "<path>c:\\bin\\a.dll</path><version>1.0</version><versionString>1.0 (retail)</versionString></item>");

            Assert.Equal("c:\\bin\\a.dll", item.Path);
            Assert.Equal("1.0", item.Version);
            Assert.Equal("1.0 (retail)", item.VersionString);
            Assert.Equal(42, item.Length);
            Assert.Equal("a.obj", Assert.Single(item.Objects).Name);
            Assert.Equal("item", Write(item).Name.LocalName);
            // A document with only a version fails, so some other member must be required.
            Assert.Throws<SerializationException>(() => Read<BinScopeAttackSurface>("<item xmlns='" + Ns + "'><version>1.0</version></item>"));
        }

        [Fact]
        public void ObjAndLibKeepUndeclaredMembersAcrossAReadAndAWrite()
        {
            // zzLinker is not a declared member; the test asserts that it still comes back out on
            // write.
            var obj = Read<BinScopeObj>("<obj xmlns='" + Ns + "'><name>a.obj</name><zzLinker>14.0</zzLinker></obj>");
            Assert.Equal("14.0", Write(obj).Element(XName.Get("zzLinker", Ns)).Value);

            var lib = Read<BinScopeLib>("<lib xmlns='" + Ns + "'><hash>ab</hash><name>a.lib</name><zzSize>7</zzSize></lib>");
            XElement written = Write(lib);
            Assert.Equal("ab", written.Element(XName.Get("hash", Ns)).Value);
            Assert.Equal("7", written.Element(XName.Get("zzSize", Ns)).Value);
        }

        [Fact]
        public void CheckUsesTargetVersionAndTargetPath()
        {
            // The XML names targetPath and targetVersion map to the Path and Version properties.
            var check = Read<BinScopeCheck>("<item xmlns='" + Ns + "'><targetPath>a.dll</targetPath><targetVersion>2.0</targetVersion></item>");
            Assert.Equal("a.dll", check.Path);
            Assert.Equal("2.0", check.Version);

            XElement written = Write(check);
            Assert.Equal("a.dll", written.Element(XName.Get("targetPath", Ns)).Value);
            Assert.Equal("2.0", written.Element(XName.Get("targetVersion", Ns)).Value);
        }
    }
}
