/*
 * Checks how ConnectionHandler reads a station's local IP addresses, fills in each connection's
 * local address, and writes and reads the connection override file, all against data/station.xml.
 * Station loads a fresh copy on each call, so a test that changes connections does not affect the
 * others.
 */
using System.IO;
using System.Linq;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;
using static HWCNExport.Tests.TestEnvironment;

namespace HWCNExport.Tests
{
    /// <summary>
    /// data/station.xml: ports 192.168.0.5/24 (module) and 192.168.0.1/25 (submodule); connections
    /// 7 (S7, to .9), 8 (to a multicast address), 9 (to 0.0.0.0), 10 (S7H, to .9), 11 (to .200, in
    /// the first port's subnet only) on the module and 12 (to .7) on the submodule.
    /// </summary>
    public class ConnectionOverrideTests
    {
        static XMLObject Station()
        {
            return new XMLHandler(Path.Combine(Data, "station.xml")).HWConfiguration.Single().Objects.Single();
        }

        static string[] LocalAddresses(XMLObject station)
        {
            // Range(7, 6) gives the IDs 7 to 12, so index 0 is connection 7 and index 5 is
            // connection 12.
            return Enumerable.Range(7, 6).Select(id => Attr(Find(station, id), "LocalAddress")).ToArray();
        }

        static XMLObject Find(XMLObject station, int id)
        {
            return TestEnvironment.Find(station, o => o.Type == "HWConnection" && Attr(o, "ID") == id.ToString());
        }

        [Fact]
        public void LocalIPAddressesAreThoseOfTheCentralModulesAndSubmodules()
        {
            Assert.Equal(new[] { "192.168.0.5", "192.168.0.1" }, ConnectionHandler.ReadLocalIPAddresses(Station()));
        }

        [Fact]
        public void FillLocalAddressesTakesTheLowestPortOfTheRemoteSubnet()
        {
            XMLObject station = Station();
            ConnectionHandler.FillLocalAddresses(station);
            // Connections 7 and 12 reach .9 and .7, which lie in both subnets (the /25 spans .0 to
            // .127), so they get the lower port .1. Connection 11 reaches .200, which lies only in
            // the /24, so it gets .5. Connections 8, 9 and the S7H connection 10 stay empty.
            Assert.Equal(new[] { "192.168.0.1", "", "", "", "192.168.0.5", "192.168.0.1" }, LocalAddresses(station));
        }

        [Fact]
        public void OverrideFileIsWrittenAsDefaultAndIncludedOnceRenamed()
        {
            string folder = NewFolder();
            Assert.True(ConnectionHandler.CreateOverrideFile(Station(), folder));
            string written = Path.Combine(folder, ConnectionHandler.overrideOutputFilename);
            // Multi-homed connections get the lowest port, multicast and free ones an empty address.
            Assert.Equal(new[] { "7 192.168.0.1 slow", "10 192.168.0.1 slow", "12 192.168.0.1 slow", "8  slow", "9  slow" },
                new XMLHandler(written).HWConfiguration.Single().Objects.Select(c => Attr(c, "ID") + " " + Attr(c, "LocalAddress") + " " + Attr(c, "Fast Connection")));

            XMLObject station = Station();
            // No file exists under the input name yet, so the fresh station keeps every local
            // address empty.
            ConnectionHandler.IncludeOverrideFile(station, folder);
            Assert.Equal(new[] { "", "", "", "", "", "" }, LocalAddresses(station));

            // Copying the written file to the input name, with slow changed to fast, makes the
            // override apply: 7, 10 and 12 get .1, while 8, 9 and 11 stay empty.
            File.WriteAllText(Path.Combine(folder, ConnectionHandler.overrideInputFilename), File.ReadAllText(written).Replace("slow", "fast"));
            ConnectionHandler.IncludeOverrideFile(station, folder);
            Assert.Equal(new[] { "192.168.0.1", "", "", "192.168.0.1", "", "192.168.0.1" }, LocalAddresses(station));
            Assert.Equal("fast", Attr(Find(station, 12), "Fast Connection"));
        }
    }
}
