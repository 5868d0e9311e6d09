/*
 * Writes a configuration with XMLHandler and reads it back, then reads altered or hand-made files.
 * The tests check typed attribute values, what is dropped on writing, the VC-only read mode, and
 * the handling of a missing VC configuration or Type.
 */
using System;
using System.IO;
using System.Linq;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    public class XmlTests
    {
        [Fact]
        public void WrittenAttributesReadBackWithTheirTypes()
        {
            string file = NewFile("types.xml");
            XMLHandler writer = new XMLHandler(file, false);
            XMLObject hw = new XMLObject("HWCONFIGURATION");
            hw.AddAttribute("Number", 7);
            // The duplicate name returns false, yet the read-back value below is 8, so the second
            // value replaces the first.
            Assert.False(hw.AddAttribute("Number", 8));
            hw.AddAttribute("Flag", true);
            // The control character is dropped on writing and reads back as "ab".
            hw.AddAttribute("Text", "a\u0001b");
            hw.AddObject(new XMLObject("Empty"));
            writer.Configuration.AddObject(hw);
            // The name given to WriteTo is stored as the configuration's Tool attribute.
            writer.WriteTo("Test");

            XMLHandler reader = new XMLHandler(file);
            Assert.Equal("Test", Attr(reader.Configuration, "Tool"));
            XMLObject read = reader.HWConfiguration.Single();
            Assert.Equal(new object[] { 8, true, "ab" }, read.Attribute.Values.Select(a => a.value));
            // Objects without attributes or children are not written.
            Assert.Empty(read.Objects);
            // An int is asked for by a name that holds a string: found, value 0.
            int number;
            Assert.True(read.GetAttribute("Text", out number));
            Assert.Equal(0, number);
            bool flag;
            // The same string attribute asked for as a bool is reported as not found.
            Assert.False(read.GetAttribute("Text", out flag));
        }

        [Fact]
        public void VCOnlyReadStopsAfterTheVCConfiguration()
        {
            // Declaring ProjectName as int makes its text unparsable, so a full read throws
            // FormatException.
            string file = Raw("<ATTRIBUTE Name=\"ProjectName\" Type=\"string\">", "<ATTRIBUTE Name=\"ProjectName\" Type=\"int\">");
            Assert.Throws<FormatException>(() => new XMLHandler(file));
            // The third argument makes the handler read the VC configuration and stop before the
            // hardware part, so no exception occurs and HWConfiguration stays empty.
            XMLHandler vcOnly = new XMLHandler(file, true, true);
            Assert.Equal("Plant", Attr(vcOnly.VCConfiguration, "Namespace"));
            Assert.Empty(vcOnly.HWConfiguration);

            string withoutVC = NewFile("hw.xml");
            File.WriteAllText(withoutVC, "<CONFIGURATION><OBJECT Type=\"HWCONFIGURATION\"><ATTRIBUTE Name=\"ProjectName\" Type=\"string\">P</ATTRIBUTE></OBJECT></CONFIGURATION>");
            string ns;
            // A file without a VC configuration gives no hosts and a null namespace rather than an
            // error.
            Assert.Empty(VCFileGenerator.GetUsedHosts(withoutVC, out ns));
            Assert.Null(ns);

            // An OBJECT without a Type is read with an empty one.
            string untyped = NewFile("untyped.xml");
            File.WriteAllText(untyped, "<CONFIGURATION><OBJECT><ATTRIBUTE Name=\"A\" Type=\"string\">a</ATTRIBUTE></OBJECT><OBJECT Type=\"HWCONFIGURATION\"><OBJECT><ATTRIBUTE Name=\"B\" Type=\"string\">b</ATTRIBUTE></OBJECT></OBJECT></CONFIGURATION>");
            XMLHandler read = new XMLHandler(untyped);
            Assert.Equal("", read.HWConfiguration.Single().Objects.Single().Type);
            // The untyped top-level object is not taken as the VC configuration, so it stays null.
            Assert.Null(read.VCConfiguration);
        }
    }
}
