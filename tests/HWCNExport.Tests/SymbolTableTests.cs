/*
 * Checks how ASCHandler reads a fixed-width symbol export. Line builds each row and Export writes
 * the rows to a fresh file, which is then read back either as signal objects or as a dictionary
 * from symbol to data block number. A missing file must throw in both readers.
 */
using System.IO;
using System.Linq;
using System.Text;
using Siemens.Simit.SimitESConvert;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    public class SymbolTableTests
    {
        static string Line(string symbol, string address, string type, string comment)
        {
            // The widths add up to 4 + 24 + 12 + 10 + 80 = 130 characters, the only row length the
            // reader accepts. Each field must fit its width, because PadRight never truncates.
            return "126," + symbol.PadRight(24) + address.PadRight(12) + type.PadRight(10) + comment.PadRight(80);
        }

        static string Export(params string[] lines)
        {
            string file = NewFile("symbols.asc");
            // Code page 1252 writes the comment's umlaut so that it reads back unchanged, as the
            // first test asserts.
            File.WriteAllLines(file, lines, Encoding.GetEncoding(1252));
            return file;
        }

        [Fact]
        public void SymbolTableReadsOnlyLinesOf130Characters()
        {
            // The empty row and the 129-character row (first character cut off) are both skipped,
            // so Single finds one object. The spaces inside "I   0.0" are gone on reading.
            string file = Export(Line("Motor_On", "I   0.0", "BOOL", "Motor läuft"), "", Line("Short", "I 0.1", "BOOL", "").Substring(1));
            XMLObject signal = ASCHandler.ReadHWSymbolTable(file).Objects.Single();
            Assert.Equal(new[] { "Motor_On", "I0.0", "BOOL", "Motor läuft" }, new[] { "Symbol", "Address", "Datatype", "Comment" }.Select(n => Attr(signal, n)));
            // A file that cannot be read is an error, not an empty table.
            Assert.Throws<FileNotFoundException>(() => ASCHandler.ReadHWSymbolTable(NewFile("missing.asc")));
        }

        [Fact]
        public void DbDictionaryMapsSymbolsOfPositiveDataBlocksAndTheFirstWins()
        {
            // "DB  12" yields 12. "DB 0" is not positive, and the DBX and MW rows are not data
            // blocks. The second Setpoints (13) loses to the first, and lowercase "db 5" still
            // counts.
            string file = Export(Line("Setpoints", "DB  12", "DB  12", ""), Line("Zero", "DB 0", "DB 0", ""), Line("Bit", "DBX 1.0", "BOOL", ""),
                Line("Setpoints", "DB 13", "DB 13", ""), Line("Word", "MW 10", "WORD", ""), Line("Lower", "db 5", "DB 5", ""));
            Assert.Equal(new[] { "Setpoints=12", "Lower=5" }, ASCHandler.ReadDBDictionary(file).Select(e => e.Key + "=" + e.Value));
            Assert.Throws<FileNotFoundException>(() => ASCHandler.ReadDBDictionary(NewFile("missing.asc")));
        }
    }
}
