/*
 * Checks the static Validation class against a small schema with a namespaced order element
 * holding one integer qty. Validate reports through the static SchemaException and
 * ValidationException properties instead of throwing, so every call is followed by asserts on
 * them. A document that breaks the schema sets ValidationException; unreadable XML, a missing file
 * and a broken or missing schema set SchemaException. The stream test shows that a later call
 * clears the ValidationException left by an earlier one.
 */
using System.IO;
using System.Text;
using EVVINOR.Framework.Xml;
using Xunit;

namespace Backend.Tests
{
    /// <summary>003's Xml validation, file and stream overloads.</summary>
    public class XmlValidationTests
    {
        const string Ns = "urn:order";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("xml").FullName;

        string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        string Schema()
        {
            // With elementFormDefault set to qualified, qty must also be in urn:order, which Order
            // provides through its default namespace.
            return Write("order.xsd", "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:order' elementFormDefault='qualified'>"
                + "<xs:element name='order'><xs:complexType><xs:sequence><xs:element name='qty' type='xs:int'/></xs:sequence></xs:complexType></xs:element></xs:schema>");
        }

        /// <summary>
        /// qty is inserted as given, so "three" makes a document that is well-formed but breaks the
        /// int type.
        /// </summary>
        static string Order(string qty) { return "<order xmlns='urn:order'><qty>" + qty + "</qty></order>"; }

        [Fact]
        public void File_ValidBreakingAndUnreadable()
        {
            string xsd = Schema();
            Validation.Validate(Write("good.xml", Order("3")), xsd, Ns);
            Assert.Null(Validation.SchemaException);
            Assert.Null(Validation.ValidationException);

            Validation.Validate(Write("bad.xml", Order("three")), xsd, Ns);
            Assert.Null(Validation.SchemaException);
            Assert.NotNull(Validation.ValidationException);

            // The qty end tag is missing, so parsing fails, and that is reported as
            // SchemaException rather than ValidationException.
            Validation.Validate(Write("broken.xml", "<order xmlns='urn:order'><qty>3</order>"), xsd, Ns);
            Assert.IsType<System.Xml.XmlException>(Validation.SchemaException);

            // A document path that does not exist surfaces as the FileNotFoundException itself.
            Validation.Validate(Path.Combine(folder, "missing.xml"), xsd, Ns);
            Assert.IsType<FileNotFoundException>(Validation.SchemaException);

            // A truncated schema sets SchemaException even though the document is valid.
            Validation.Validate(Write("good2.xml", Order("3")), Write("broken.xsd", "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element"), Ns);
            Assert.NotNull(Validation.SchemaException);
        }

        [Fact]
        public void Stream_ValidBreakingAndMissingSchema()
        {
            string xsd = Schema();
            Validation.Validate(new MemoryStream(Encoding.UTF8.GetBytes(Order("3"))), xsd, Ns);
            Assert.Null(Validation.SchemaException);
            Assert.Null(Validation.ValidationException);

            Validation.Validate(new MemoryStream(Encoding.UTF8.GetBytes(Order("three"))), xsd, Ns);
            Assert.NotNull(Validation.ValidationException);

            // A missing schema path sets SchemaException and leaves ValidationException null,
            // clearing the value from the previous call.
            Validation.Validate(new MemoryStream(Encoding.UTF8.GetBytes(Order("3"))), Path.Combine(folder, "missing.xsd"), Ns);
            Assert.NotNull(Validation.SchemaException);
            Assert.Null(Validation.ValidationException);
        }
    }
}
