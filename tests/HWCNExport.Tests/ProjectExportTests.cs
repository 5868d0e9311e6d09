/*
 * Runs S7Handler exports against the projects file and checks the XMLObject trees they give.
 * EngineeringSoftware is a collection fixture: it reads the Plant project once, and every test in
 * the EngineeringSoftware collection shares that tree and the COMAccessHandler singleton, which
 * Dispose releases after the last test. WithoutEngineeringSoftwareTests runs the example program
 * in a child process with ES_PROJECTS_FILE removed. It also releases and re-creates the singleton
 * with the variable cleared, then sets it again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Siemens.Simit.SimitESConvert;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    /// <summary>
    /// COMAccessHandler is a process-wide singleton whose worker creates the COM object once: the
    /// projects file is named before the first Instance, and the worker is ended at the end.
    /// </summary>
    public class EngineeringSoftware : IDisposable
    {
        public readonly XMLObject Plant;

        public EngineeringSoftware()
        {
            // Must come before the first S7Handler call, because the singleton's worker creates
            // the COM object only once.
            Ready();
            // DoHiddenAction ends in Console.ReadLine.
            Console.SetIn(new StringReader(""));
            // Read once and shared by the tests that only inspect the Plant tree, so they don't
            // repeat the export.
            Plant = S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Plant");
        }

        public void Dispose()
        {
            // Ends the singleton's worker after the last test of the collection.
            COMAccessHandler.Instance.Release();
        }
    }

    /// <summary>
    /// Putting these tests in one collection makes xUnit build a single fixture for them and run
    /// them one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("EngineeringSoftware")]
    public class EngineeringSoftwareCollection : ICollectionFixture<EngineeringSoftware> { }

    [Collection("EngineeringSoftware")]
    public class ProjectExportTests
    {
        readonly XMLObject plant;

        public ProjectExportTests(EngineeringSoftware software)
        {
            plant = software.Plant;
        }

        [Fact]
        public void ProjectListHoldsProjectsByNameAndFlaggedMultiprojects()
        {
            string file = NewFile("list.xml");
            S7Handler.DoHiddenAction(3, "", "", file);
            XMLObject list = new XMLHandler(file).HWConfiguration.Single();
            // The two S7 projects come first, Line2 before Plant, and the multiproject last. Each
            // object's type is its project type.
            Assert.Equal(new[] { "S7Project Line2 /Projects/Line2", "S7Project Plant /Projects/Plant", "S7MultiProject Multi /Projects/Multi" },
                list.Objects.Select(o => o.Type + " " + Attr(o, "Name") + " " + Attr(o, "Path")));
        }

        [Fact]
        public void ProjectExportWritesStationsRacksIOSystemsModulesAndSymbols()
        {
            string file = NewFile("plant.xml");
            S7Handler.DoHiddenAction(1, "Plant", "/Projects/Plant", file);
            XMLObject project = new XMLHandler(file).HWConfiguration.Single();
            Assert.Equal("Plant", Attr(project, "ProjectName"));
            // The PC station is left out by the station type filter.
            XMLObject station = project.Objects.Single();
            Assert.Equal("SIMATIC 400(1)", Attr(station, "Name"));
            // The station's children are the central rack, the three IO systems, another system
            // and the Ethernet(1) subnet, in that order.
            Assert.Equal(new[] { "CentralRack", "DP master system (1)", "PROFINET IO system (100)", "Other system", "Ethernet(1)" },
                station.Objects.Select(o => Attr(o, "Name")));
            XMLObject cpu = Find(station, "HWModule", "CPU 416-3 PN/DP");
            // The cycle time is stored as a number, not text, so it is compared with the int 100.
            Assert.Equal(100, cpu.Attribute["OB35_CycleTime"].value);
            Assert.Equal(4, Children(cpu, "HWConnection").Length);
            Assert.Equal("192.168.0.1", Attr(Find(cpu, "HWSubModule", "PN-IO").Objects.Single(), "IPAddress"));
            Assert.Equal(new[] { "Motor_On", "Setpoints" }, Children(cpu, "HWSymbolTable").Single().Objects.Select(o => Attr(o, "Symbol")));
        }

        [Fact]
        public void ConnectionsGetTypeAddressesAndTsapsByKind()
        {
            XMLObject cpu = Find(plant, "HWModule", "CPU 416-3 PN/DP");
            XMLObject s7 = Find(cpu, "HWConnection", "S7 connection_1");
            // ID and Active are asserted as int and bool. The S7 TSAPs take the form 10.02, while
            // the TCP ones below are written like 07D0, without a dot.
            Assert.Equal(new object[] { 1, "S7", "192.168.0.2", "10.02", "01.03", true, "192.168.0.1" },
                new[] { "ID", "Type", "RemoteAddress", "RemoteTSAP", "LocalTSAP", "Active", "LocalAddress" }.Select(n => s7.Attribute[n].value));
            XMLObject tcp = Find(cpu, "HWConnection", "TCP connection_1");
            Assert.Equal(new[] { "TCP", "192.168.0.20", "07D0", "07D1" }, new[] { "Type", "RemoteAddress", "RemoteTSAP", "LocalTSAP" }.Select(n => Attr(tcp, n)));
            // Both redundancy values are expanded; the 2-way addresses are written last.
            XMLObject s7h = Find(cpu, "HWConnection", "Redundant_1");
            Assert.Equal(new[] { "S7H", "192.168.0.4", "192.168.1.4", "192.168.2.3", "192.168.3.3", "192.168.0.1", "192.168.3.1" },
                new[] { "Type", "RemoteAddress", "RemoteAddress2", "RemoteAddress3", "RemoteAddress4", "LocalAddress", "LocalAddress4" }.Select(n => Attr(s7h, n)));
            // A connection of another type with a local TSAP length of 2 is TCP.
            XMLObject other = Find(cpu, "HWConnection", "Other_1");
            Assert.Equal(new[] { "TCP", "07D3", "07D2" }, new[] { "Type", "RemoteTSAP", "LocalTSAP" }.Select(n => Attr(other, n)));
        }

        [Fact]
        public void SubsystemsAreTypedByTheLowByteOfTheirIndex()
        {
            XMLObject station = plant.Objects.Single();
            // The Profinet number 356 has the low byte 100 (356 = 256 + 100), which matches
            // PROFINET IO system (100). The number 200 gets an empty IOSystemType with subnet
            // MPI(1), and the central system 0 has no SubNetName.
            Assert.Equal(new[] { "0 Central", "1 Profibus PROFIBUS(1)", "356 Profinet Ethernet(1)", "200  MPI(1)" },
                Children(station, "HWIOSystem").Select(s => s.Attribute["IOSystemNumber"].value + " " + Attr(s, "IOSystemType") + (s.Attribute.ContainsKey("SubNetName") ? " " + Attr(s, "SubNetName") : "")));
            // The PN-IO submodule carries the full number 356, not its low byte.
            Assert.Equal(356, Find(station, "HWSubModule", "PN-IO").Attribute["HWIOSubSystemNumber"].value);
        }

        [Fact]
        public void CentralCpuParametersMapToModelNamesAndStartupType()
        {
            XMLObject cpu = Find(plant, "HWModule", "CPU 416-3 PN/DP");
            // The first of a repeated parameter counts.
            Assert.Equal(new object[] { 100, 12, 256, 512, "Plant A", 101, 100 },
                new[] { "OB35_CycleTime", "OB35_Priority", "LocalData1", "SystemArea_PII_Quantity", "CPUPlantDesignation", "ManualStartupType", "ClockByte" }.Select(n => cpu.Attribute[n].value));
            // This module gets no parameter attributes; comparing Keys also fixes the order of its
            // four attributes.
            Assert.Equal(new[] { "Name", "SlotNumber", "MLFB", "LogPath" }, Find(plant, "HWModule", "PS 407 10A").Attribute.Keys);
        }

        [Fact]
        public void AddressesCarryDirectionAndBitLengths()
        {
            XMLObject slave = Find(plant, "HWDevice", "ET 200M");
            Assert.Equal("IN 16379", Attr(Children(slave, "HWAddress").Single(), "Direction") + " " + Attr(Children(slave, "HWAddress").Single(), "LogicalAddress"));
            XMLObject output = Children(Find(slave, "HWModule", "DO16xDC24V"), "HWAddress").Single();
            // The DO16 output gets Length 16 with LengthSize BIT, while the DI32 input below has
            // no LengthSize at all.
            Assert.Equal(new[] { "OUT", "4", "16", "BIT" }, new[] { "Direction", "LogicalAddress", "Length", "LengthSize" }.Select(n => Attr(output, n)));
            Assert.False(Children(Find(plant, "HWModule", "DI32xDC24V"), "HWAddress").Single().Attribute.ContainsKey("LengthSize"));
        }

        [Fact]
        public void GsdmlReferenceBecomesTheOrderNumberFromItsFile()
        {
            // The test expects the IO device's MLFB to be read from its GSDML file.
            Assert.Equal("6ES7 155-6AU00-0BN0", Attr(Find(plant, "HWDevice", "IO device"), "MLFB"));
            Assert.Equal("6ES7 153-1AA03-0XB0", Attr(Find(plant, "HWDevice", "ET 200M"), "MLFB"));
        }

        [Fact]
        public void MultiprojectExportHoldsEachReferencedS7Project()
        {
            string file = NewFile("multi.xml");
            // The path is a folder under Data, and the projects come out as Plant, then Line2.
            S7Handler.DoHiddenAction(2, "Multi", Path.Combine(Data, "Multi"), file);
            Assert.Equal(new[] { "Plant", "Line2" }, new XMLHandler(file).HWConfiguration.Select(p => Attr(p, "ProjectName")));
            // Without the reference file a multiproject has no projects.
            Assert.Empty(S7Handler.ReadS7MultiProjectFromES("Multi", NewFolder()));
        }

        [Fact]
        public void AbortDropsTheReadAndTheNextReadRuns()
        {
            // Any assignment aborts.
            S7Handler.AbortAction = false;
            // This read therefore gives null, and the abort is used up: the next read returns the
            // single station again.
            Assert.Null(S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Plant"));
            Assert.Single(S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Plant").Objects);
            // An aborted multiproject export writes no project, and the next read runs.
            string file = NewFile("aborted.xml");
            S7Handler.AbortAction = true;
            S7Handler.DoHiddenAction(2, "Multi", Path.Combine(Data, "Multi"), file);
            // The output file is still written, but it holds no project.
            Assert.Empty(new XMLHandler(file).HWConfiguration);
            Assert.Single(S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Plant").Objects);
            // So does it after an aborted read of a project that is not found.
            S7Handler.AbortAction = true;
            Assert.Null(S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Line2"));
            Assert.Single(S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Plant").Objects);
        }

        [Fact]
        public void ProjectNotFoundGivesOnlyItsNameAndPath()
        {
            // Name and path must both match.
            XMLObject project = S7Handler.ReadS7ProjectFromES("Plant", "/Projects/Line2");
            // A project that is not found still yields an object rather than null, holding only
            // its name and path.
            Assert.Equal(new[] { "ProjectName", "ProjectPath" }, project.Attribute.Keys);
            Assert.Empty(project.Objects);
        }
    }

    public class WithoutEngineeringSoftwareTests
    {
        [Fact]
        public void ProjectExportHoldsOnlyNameAndPath()
        {
            // The singleton of this process has the stand-in; the example runs without it.
            string file = NewFile("none.xml");
            // Runs the example program through mono from the test's output folder. The output path
            // is quoted so that it may contain spaces.
            ProcessStartInfo start = new ProcessStartInfo("mono", "HWCNExportExample.exe project Plant /Projects/Plant \"" + file + "\"");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // Without the variable, the child process cannot create the root object, so its export
            // holds only the name and path.
            start.EnvironmentVariables.Remove("ES_PROJECTS_FILE");
            using (Process process = Process.Start(start))
            {
                // Closing stdin lets DoHiddenAction's final Console.ReadLine return at once.
                // Reading stdout to the end before WaitForExit keeps a full pipe from blocking the
                // child.
                process.StandardInput.Close();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            XMLObject project = new XMLHandler(file).HWConfiguration.Single();
            // Values follows the attribute order: name, then path.
            Assert.Equal(new[] { "Plant", "/Projects/Plant" }, project.Attribute.Values.Select(a => a.value));
            Assert.Empty(project.Objects);
        }

        [Fact]
        public void ReleaseEndsTheWorkerAndInstanceStartsANewOne()
        {
            Ready();
            // With the variable cleared, the new instance cannot create the COM object, so
            // IsStep7Installed is false.
            Environment.SetEnvironmentVariable("ES_PROJECTS_FILE", null);
            try
            {
                COMAccessHandler handler = COMAccessHandler.Instance;
                Assert.False(handler.IsStep7Installed);
                // After Release, Instance builds a new handler instead of returning the old one.
                handler.Release();
                COMAccessHandler next = COMAccessHandler.Instance;
                next.Release();
                Assert.NotSame(handler, next);
            }
            finally
            {
                // Set again in finally so that the other tests' singleton still finds the projects
                // file.
                Environment.SetEnvironmentVariable("ES_PROJECTS_FILE", Path.Combine(Data, "projects.xml"));
            }
        }
    }
}
