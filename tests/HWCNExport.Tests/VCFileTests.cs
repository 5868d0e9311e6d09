/*
 * Runs VCFileGenerator on the shipped raw configuration, where THIS_HOST becomes this machine's
 * name, and inspects the files it writes or the deployment data it returns. A test switches one
 * feature by passing a single text replacement to Raw. Generate writes into a new folder, so no
 * test sees another's output, and returns the VC1 folder under the Plant namespace. Ini parses one
 * written file into section and key dictionaries for the assertions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    public class VCFileTests
    {
        public VCFileTests()
        {
            // Calling the empty Ready runs TestEnvironment's static constructor, which sets the
            // registry folder, the projects file and the registry keys before the generator reads
            // them.
            Ready();
        }

        static string Generate(string raw)
        {
            string basePath = NewFolder();
            // A false result fails the test here, so later assertions always look at a completed
            // generation.
            Assert.True(VCFileGenerator.GenerateVCFiles(raw, basePath));
            return Path.Combine(basePath, "Plant", "VC1");
        }

        static Dictionary<string, Dictionary<string, string>> Ini(string folder, string name)
        {
            IniHandler ini = new IniHandler(Path.Combine(folder, name));
            // A file that cannot be parsed fails the test instead of yielding empty sections.
            Assert.True(ini.ReadINI());
            return ini.sections;
        }

        [Fact]
        public void GenerateVCFilesWritesTheFilesOfThisHostsVCOnly()
        {
            string vc1 = Generate(Raw());
            // VC2 runs on localhost, not on this host, so its files are not written and its folder
            // is never created.
            Assert.Equal(new[] { "SoftPLC7.csv", "SoftPLC7.ini", "SoftPLCNet.ini" }, Directory.GetFiles(vc1).Select(Path.GetFileName).OrderBy(n => n));
            Assert.False(Directory.Exists(Path.Combine(vc1, "..", "VC2")));
            Assert.Equal("1", Ini(vc1, "SoftPLC7.ini")["StartUp"]["Instance"]);
            // The net ini lists the host IP of every VC, including VC2's, even though only VC1's
            // files are written.
            Assert.Equal("127.0.0.2", Ini(vc1, "SoftPLCNet.ini")["HostIPForVCID"]["2"]);
        }

        [Fact]
        public void SoftPlcIniLayersDefaultsCpuAttributesCpuInisVcAttributesAndOverrides()
        {
            var ini = Ini(Generate(Raw()), "SoftPLC7.ini");
            var startUp = ini["StartUp"];
            // Default ini, then the 400 default and the MLFB's CPU ini, then the VC's attributes.
            Assert.Equal(new[] { "1", "CPU 416-3 PN/DP-VC", "4", "CPU 416-3 PN/DP", "SIMATIC 400(1)", "2", "100", "0", "3" },
                new[] { "Window", "CPUTypeName", "Akkus", "CPUName", "StationName", "ManualStartupType", "ClockByte", "MasterCpuRack", "MasterCpuSlot" }.Select(k => startUp[k]));
            // AG-Typ belongs to the Settings section of SoftPLCNet.ini, not to StartUp here.
            Assert.False(startUp.ContainsKey("AG-Typ"));
            Assert.Equal("100", ini["OB35"]["CycleTime"]);
            // The override beats the VC's OB1_CycleTime (150), which beats the default ini (50).
            Assert.Equal("200", ini["OB1"]["CycleTime"]);
            // Every IPC name is derived from the namespace and VC name, joined as "Plant_VC1".
            Assert.Equal(new[] { "Plant_VC1_SYNCEVENT", "SOFTPLC_SHM_Plant_VC1", "2751e0752cf12f17b5efd065c06daae5", "Plant_VC1" },
                new[] { "OWNSEM", "SHMNAME", "NAMESPACE_HASH", "NAMESPACEANDID_STRING" }.Select(k => ini["IPC-SYNC"][k]));
        }

        [Fact]
        public void NetIniPairsS7ConnectionsAcrossVCsAndListsOpenConnections()
        {
            var ini = Ini(Generate(Raw()), "SoftPLCNet.ini");
            Assert.Equal("400", ini["Settings"]["AG-Typ"]);
            // Connection IDs in VC-Connections, such as 3FFE0002, begin with this LAddr1 value.
            Assert.Equal("3FFE", ini["Settings"]["LAddr1"]);
            Assert.Equal("(1;1;AG1;AG2;n;1;;07FE;s)", ini["SR-Connections"]["conn_1"]);
            var vc = ini["VC-Connections"];
            // Six passive default endpoints for the active IP, then the TCP connection.
            Assert.Equal("00000000, P, SPS7(0103:0)TPKT(192.168.0.1:102)", vc["conn_2"]);
            Assert.Equal("3FFE0002, A, TCP(192.168.0.1:2001), TCP(192.168.0.20:2000)", vc["conn_7"]);
            Assert.Equal("65", vc["MaxRecSize"]);
            Assert.Equal("192.168.0.1", ini["TCommLocDevConfig"]["0503"]);
            // Only the TCP connection appears under OpenComm.
            Assert.Equal(new[] { "TCP" }, ini["OpenComm"].Keys);
            Assert.Equal("127.0.0.1", ini["HostIPForVCID"]["1"]);

            // A passive TCP connection with an unspecified partner has no remote TSAP.
            string passive = Raw(">07D0<", "><");
            // Setting Active to false turns the connection's A flag into P.
            File.WriteAllText(passive, File.ReadAllText(passive).Replace("\"Active\" Type=\"bool\">true", "\"Active\" Type=\"bool\">false"));
            Assert.Equal("3FFE0002, P, TCP(192.168.0.1:2001), TCP(192.168.0.20:0)", Ini(Generate(passive), "SoftPLCNet.ini")["VC-Connections"]["conn_7"]);
        }

        [Fact]
        public void ExternalizedS7ConnectionsAreWrittenAsVCConnections()
        {
            // With ExternalizeConnectionsS7 set to 1, SR-Connections keeps only that flag. The S7
            // connection moves to VC-Connections as conn_8, with the partner VC's address and port
            // 102.
            var ini = Ini(Generate(Raw("\"ExternalizeConnectionsS7\" Type=\"string\">0", "\"ExternalizeConnectionsS7\" Type=\"string\">1")), "SoftPLCNet.ini");
            Assert.Equal(new[] { "ExternalizeConnectionsS7" }, ini["SR-Connections"].Keys);
            Assert.Equal("00000001, A, SPS7(0103:0)TPKT(192.168.0.1:0), SPS7(1002:0)TPKT(192.168.0.2:102)", ini["VC-Connections"]["conn_8"]);
        }

        [Fact]
        public void CsvMergesInputAndOutputOfOneLocationAndWalksSubsystemsOnce()
        {
            // The three rows are in the generator's output order, and the test compares the whole
            // file.
            string[] rows = { "0;0;0;0;3;0;16382;0;0;0", "2;1;0;3;4;0;0;0;4;2", "0;0;0;0;4;0;0;4;8;2" };
            Assert.Equal(rows, File.ReadAllLines(Path.Combine(Generate(Raw()), "SoftPLC7.csv")));
            // An S7-300 station's central rack is area 1.
            string[] rows300 = File.ReadAllLines(Path.Combine(Generate(Raw(">S7400<", ">S7300<")), "SoftPLC7.csv"));
            // Only the first and last rows belong to the central rack, so the middle row keeps
            // area 2.
            Assert.Equal(new[] { "1", "2", "1" }, rows300.Select(r => r.Split(';')[0]));
        }

        [Fact]
        public void WithoutNamespaceOrAVCOfThisHostNothingIsGenerated()
        {
            string basePath = NewFolder();
            // With THIS_HOST renamed to localhost, no VC runs on this machine. Renaming the
            // Namespace attribute leaves no namespace. Both cases return false.
            Assert.False(VCFileGenerator.GenerateVCFiles(Raw("THIS_HOST", "localhost"), basePath));
            Assert.False(VCFileGenerator.GenerateVCFiles(Raw("\"Namespace\"", "\"Name\""), basePath));
            // Neither failed call leaves a file or folder behind.
            Assert.Empty(Directory.GetFileSystemEntries(basePath));
        }

        [Fact]
        public void DeploymentFactsComeFromTheVCConfiguration()
        {
            string raw = Raw();
            string host = Dns.GetHostName();
            string ns;
            // The result maps every host name to its IP, and the namespace is returned through the
            // out parameter.
            Assert.Equal(new Dictionary<string, string> { { host, "127.0.0.1" }, { "localhost", "127.0.0.2" } }, VCFileGenerator.GetUsedHosts(raw, out ns));
            Assert.Equal("Plant", ns);
            var files = VCFileGenerator.GetFileTransferInfos(raw);
            // Local paths sit next to the raw file, one folder per VC. Remote paths start from the
            // namespace.
            Assert.Equal(Path.GetDirectoryName(raw) + @"\VC1\LoadMemory.zip", files[host].Single().LocalPath);
            Assert.Equal(@"Plant\VC2\LoadMemory.zip", files["localhost"].Single().RemotePath);
            Assert.Equal("127.0.0.2", VCFileGenerator.GetHostIPForVCID(raw, 2));
            // An unknown VC id yields an empty string, not null.
            Assert.Equal("", VCFileGenerator.GetHostIPForVCID(raw, 9));
        }
    }
}
