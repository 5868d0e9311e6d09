/*
 * Checks IniHandler as a whole: reading and writing a file into its sections dictionary, merging
 * another handler's values, building an override object, and mapping a CPU module's attributes
 * into sections. Each test works on its own file or on handlers filled only in memory, so no test
 * depends on another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    public class IniTests
    {
        [Fact]
        public void ReadIniSplitsRootSectionsKeysAndValues()
        {
            string file = NewFile("test.ini");
            // The lines are a key before any section, a comment, a blank line, a section name with
            // spaces, a value that holds an equals sign, a key without one, and a repeated key.
            File.WriteAllLines(file, new[] { "orphan=1", "  ; comment", "", "[ Spaced ]", "a=b=c", "bare", "twice=x", "twice=y" });
            IniHandler ini = new IniHandler(file);
            Assert.True(ini.ReadINI());
            // A key that comes before any section lands in the section named ROOT.
            Assert.Equal("1", ini.sections["ROOT"]["orphan"]);
            // The section name is the text between the brackets, spaces included. A value splits
            // at the first equals sign only, a bare key holds null, and a repeated key keeps its
            // last value.
            Assert.Equal(new[] { "b=c", null, "y" }, ini.sections[" Spaced "].Values);

            // Written back, a bare key gets an empty value.
            ini.WriteINI();
            Assert.True(ini.ReadINI());
            Assert.Equal("", ini.sections[" Spaced "]["bare"]);

            // A file that does not exist makes ReadINI return false and leaves sections empty.
            IniHandler missing = new IniHandler(NewFile("missing.ini"));
            Assert.False(missing.ReadINI());
            Assert.Empty(missing.sections);
        }

        [Fact]
        public void OtherIniWinsAndTheOverrideObjectMirrorsTheSections()
        {
            IniHandler ini = new IniHandler("folder/First.ini");
            ini.AddValue("S", "k", "1");
            ini.AddValue("S", "j", "1");
            IniHandler other = new IniHandler("Other.ini");
            other.AddValue("S", "k", "2");
            other.AddValue("T", "m", "3");
            ini.AddValuesFromOtherIni(other);
            // The other handler wins on a shared key, so k becomes 2. Its other sections are
            // added, and j, which only the first handler has, stays.
            Assert.Equal(new[] { "S j=1", "S k=2", "T m=3" },
                ini.sections.SelectMany(s => s.Value.Select(k => s.Key + " " + k.Key + "=" + k.Value)).OrderBy(l => l));

            XMLObject over = ini.GetOverrideObject();
            // The override object's type is the file name without its folder, and each section
            // becomes a child object whose attributes are its keys.
            Assert.Equal("First.ini", over.Type);
            Assert.Equal(new[] { "S", "T" }, over.Objects.Select(o => o.Type));
            Assert.Equal("2", Attr(over.Objects[0], "k"));
        }

        [Fact]
        public void AttributesMapOnlyIntoTheSoftPlcIniAndOverridesIntoTheNamedIni()
        {
            XMLObject cpu = new XMLObject("HWModule");
            cpu.AddAttribute("ExcludedBlocks", "FB1,,FC2,");
            cpu.AddAttribute("ManualStartupType", 105);
            cpu.AddAttribute("HSystem", true);
            cpu.AddAttribute("S7Clock", "UT");
            cpu.AddAttribute("OB30_CycleTime", 100);
            XMLObject other = new XMLObject("OTHER.INI");
            XMLObject section = new XMLObject("Section");
            section.AddAttribute("key", "value");
            other.AddObject(section);
            XMLObject overrides = new XMLObject("Override");
            overrides.AddObject(other);
            cpu.AddObject(overrides);

            // For softplc7.INI, ExcludedBlocks splits on commas and drops the empty entries, and
            // FC2 maps to SoftPlc7_SYF,NOP. ManualStartupType 105 becomes 0, HSystem true becomes
            // 1 and adds MainRack and MasterCPU, and OB30_CycleTime becomes CycleTime in section
            // OB30. The Override child's sections are not copied.
            IniHandler softPlc = new IniHandler("folder/softplc7.INI");
            softPlc.AddValuesFromAttributes(cpu);
            Assert.Equal(new[] { "FB1", "FC2" }, softPlc.sections["HLL-Functions"].Keys);
            Assert.Equal("SoftPlc7_SYF,NOP", softPlc.sections["HLL-Functions"]["FC2"]);
            Assert.Equal(new Dictionary<string, string> { { "ManualStartupType", "0" }, { "HSystem", "1" }, { "MainRack", "1" }, { "MasterCPU", "1" }, { "S7Clock", "UT" } },
                softPlc.sections["StartUp"]);
            Assert.Equal("100", softPlc.sections["OB30"]["CycleTime"]);
            Assert.False(softPlc.sections.ContainsKey("Section"));

            // Other.ini takes only the section of the override child typed OTHER.INI, so the names
            // match whatever their case, and it gets none of the attribute sections.
            IniHandler otherIni = new IniHandler("folder/Other.ini");
            otherIni.AddValuesFromAttributes(cpu);
            Assert.Equal(new[] { "Section" }, otherIni.sections.Keys);
            Assert.Equal("value", otherIni.sections["Section"]["key"]);
        }
    }
}
