/*
 * Builds the network-port and connection picture of one virtual controller from a
 * hardware-configuration XML tree and turns it into INI-style key/value sections, alongside static
 * helpers that patch connection local addresses in the same XML. The constructor reads the
 * controller's active IPs, collects ports and connections for every station, fills each
 * connection's local side with its controller id and matching port, pairs connections across
 * stations whose IPs and TSAPs mirror each other, and then sorts the controller's own connections
 * into per-protocol lists. GetNetIniEntries relies on that finished state: it first copies logical
 * addresses from ports onto connections and then formats each list into numbered entries.
 * FillLocalAddresses, CreateOverrideFile and IncludeOverrideFile walk the same Central IO system,
 * device, module and submodule nesting to derive or apply a LocalAddress per connection ID, the
 * last two through a separate override XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using System.IO;

using System.Net;

using Siemens.Simit.Logging;

namespace Siemens.Simit.SimitESConvertXMLHandler
{
    public class ConnectionHandler
    {
        /// <summary>
        /// Matches any MLFB that contains the text 6GK7 anywhere. Modules that match take the
        /// LogicalAddress of their first HWAddress child, whatever its Length, instead of waiting
        /// for one with Length 0.
        /// </summary>
        private static Regex RxCP = new Regex("6GK7");


        /// <summary>
        /// IncludeOverrideFile reads this name from the controller folder, while CreateOverrideFile
        /// writes to overrideOutputFilename. The extra suffix means a generated file is not read
        /// back under its own name. Both fields are public, static and writable, so changing them
        /// affects every later call in the process.
        /// </summary>
        public static string overrideInputFilename = "HWConnection_Override.xml";

        public static string overrideOutputFilename = "HWConnection_Override.xml.default";

        public static string MulticastIP = "224.0.0.0";
        public static string FreeIP = "0.0.0.0";




        /// <summary>
        /// These accessors hand out the live lists that SortLocalConnections fills once in the
        /// constructor. Anything a caller adds or removes through them is therefore seen by
        /// GetNetIniEntries.
        /// </summary>
        internal List<Connection> ConnectionAGAG
        {
            get
            {
                return connectionAGAG;
            }
        }

        internal List<Connection> ConnectionUDP
        {
            get
            {
                return connectionUDP;
            }
        }


        internal List<Connection> ConnectionTCP
        {
            get
            {
                return connectionTCP;
            }
        }

        internal List<Connection> ConnectionISOonTCP
        {
            get
            {
                return connectionISOonTCP;
            }
        }


        internal List<Connection> ConnectionS7
        {
            get
            {
                return connectionS7;
            }
        }

        internal List<Connection> ConnectionNotSupported
        {
            get
            {
                return connectionNotSupported;
            }
        }



        /// <summary>
        /// These hold only the ports and connections of the station whose StationID matches the
        /// constructor's station argument. If that station has no ports, no connections or no VC
        /// mapping, they stay empty and GetNetIniEntries writes no Settings or port data.
        /// </summary>
        List<NetworkPort> networkPorts = new List<NetworkPort>();
        List<Connection> connections = new List<Connection>();
        /// <summary>
        /// Filled before ReadConnectionFromStations runs, because that method builds one set of
        /// default connections for every IP in this list.
        /// </summary>
        List<string> activeIPs = new List<string>();

        /// <summary>
        /// Each of the controller's own connections lands in exactly one of these lists or in
        /// connectionNotSupported. Paired connections always go to connectionAGAG, whatever their
        /// protocol; the other lists hold only unpaired connections.
        /// </summary>
        List<Connection> connectionAGAG = new List<Connection>();
        List<Connection> connectionUDP = new List<Connection>();
        List<Connection> connectionTCP = new List<Connection>();
        List<Connection> connectionISOonTCP = new List<Connection>();
        List<Connection> connectionS7 = new List<Connection>();



        /// <summary>
        /// Collects S7H connections, S7 connections whose RemoteIP fails IsIP, and any type not
        /// handled by the other branches of SortLocalConnections. GetNetIniEntries never writes
        /// these connections.
        /// </summary>
        List<Connection> connectionNotSupported = new List<Connection>();



        /// <summary>
        /// Constructor needs a CPU station and further neighbour stations
        /// and reads all network and connection settings
        /// </summary>
        /// <param name="vc">XML-Object with the CPU HW-configuration</param>
        /// <param name="station">XML-Object where station is inside the connections should be filtered, is also the HW-station xml where the VC is inside</param>
        /// <param name="stations">Dict with HW-stations with station-id from HW-config</param>
        /// <param name="stationToVc">maps HW-station-id to VC-id</param>
        public ConnectionHandler(XMLObject vc, XMLObject station, Dictionary<int, XMLObject> stations, Dictionary<int, int> stationToVc)
        {
            // find CPU station id
            int stationId = 0;
            // stationId selects which station's ports and connections become this instance's own
            // lists. vcId is read below but nothing in this constructor uses it afterwards.
            station.GetAttribute("StationID", out stationId);

            int vcId = 0;
            vc.GetAttribute("ID", out vcId);


            string ip = "";

            // read active IPs of the VC
            if (vc.GetAttribute("ActiveIP", out ip))
            {
                activeIPs.Add(ip);
            }

            // Numbered ActiveIP_1, ActiveIP_2, and so on are read until the first missing index.
            // With ActiveIP, ActiveIP_1 and ActiveIP_3 present, reading stops at _2 and ActiveIP_3
            // is ignored.
            for (int n = 1; vc.GetAttribute("ActiveIP_" + n, out ip); n++)
            {
                activeIPs.Add(ip);
            }

            // Ports and connections are read for every station, neighbours included, so
            // connections can be paired across stations. activeIPs must already be filled at this
            // point, because ReadConnectionFromStations uses it to build the default connections.
            Dictionary<int, List<NetworkPort>> allLocalPorts = ReadNetworkPorts(stations);

            Dictionary<int, List<Connection>> allConnections = ReadConnectionFromStations(stations);


            foreach (int id in allConnections.Keys)
            {
                // A station is processed only if it has network ports and a VC mapping. A station
                // without them gets no AG or port on its own connections, but those connections
                // still sit in allConnections and can be matched as partners when another station
                // is processed.
                if (allLocalPorts.ContainsKey(id) && allConnections.ContainsKey(id) && stationToVc.ContainsKey(id))
                {
                    if (id == stationId)
                    {
                        networkPorts = allLocalPorts[id];
                        connections = allConnections[id];
                    }
                    // Local endpoints are filled before pairing for each station. Pairing stores
                    // references to endpoint objects rather than copies of their values, so an AG
                    // value set on a partner station in a later iteration still reaches the
                    // connection it was paired with.
                    FillLocalEndpoints(allLocalPorts[id], allConnections[id], stationToVc[id]);
                    FillRemoteEndpoints(allConnections[id], allConnections);
                }
            }

            // Only the controller's own connections are sorted; neighbour connections served only
            // as pairing partners. This call has to follow the loop, because a connection's
            // category depends on whether it received a remoteEndPoint.
            SortLocalConnections();
        }


        internal static uint ConvertIPToUint(string ipAddress)
        {
            IPAddress ip;
            if (IPAddress.TryParse(ipAddress, out ip))
            {
                byte[] octets = ip.GetAddressBytes();
                return ((uint)octets[0] << 24) + ((uint)octets[1] << 16) + ((uint)octets[2] << 8) + octets[3];
            }
            else
            {
                return 0;
            }
        }

        internal static bool IsInSameSubnet(string localIP, string remoteIP, string subnetMask)
        {
            if (!IsIP(localIP)) { return false; }
            if (!IsIP(remoteIP)) { return false; }



            uint remote = ConvertIPToUint(remoteIP);
            uint local = ConvertIPToUint(localIP);
            uint sn = ConvertIPToUint(subnetMask);


            uint remoteNetAddr = remote & sn;
            uint localNetAddr = local & sn;



            return (remoteNetAddr == localNetAddr);
        }

      


        internal static bool IsIP(string strIP)
        {
            string[] nums = strIP.Split('.');

            if (nums.Length != 4) return false;

            foreach (string s in nums)
            {
                if (s.Length > 3)
                {
                    return false;
                }

                if (int.Parse(s) > byte.MaxValue)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// reads endpoint data
        /// returns a dict indexed by station id
        /// e.g. [station][stationID]: ip, subNet, lAddr, slot, subSlot
        /// 
        /// all stations e.g also neighbours for further resolving
        /// </summary>
        /// <param name="stations"></param>
        /// <returns></returns>
        public static Dictionary<int, List<NetworkPort>> ReadNetworkPorts(Dictionary<int, XMLObject> stations)
        {
            // Stations that yield no ports are left out of the result. The constructor's
            // ContainsKey test therefore skips them entirely.
            Dictionary<int, List<NetworkPort>> allLocalPorts = new Dictionary<int, List<NetworkPort>>();


            // ip - module
            // order is important
            foreach (int stationID in stations.Keys)
            {
                List<NetworkPort> localPorts = ReadNetworkPorts(stations[stationID], stationID,false);
                if (localPorts.Count > 0)
                {
                    allLocalPorts.Add(stationID, localPorts);
                }
            }
            return allLocalPorts;
        }


        /// <summary>
        /// Walks the nesting HWIOSystem (Central only), then HWDevice (StationNumber becomes the
        /// rack), then HWModule (SlotNumber, MLFB, ModuleType). From each module it produces one
        /// NetworkPort per HWNetworkParameter, whether that element sits directly under the module
        /// or under an HWSubModule. Every port of a module shares the module's single lAddr.
        /// </summary>
        public static List<NetworkPort> ReadNetworkPorts(XMLObject station, int stationID, bool cpuOnly)
        {
            List<NetworkPort> localPorts = new List<NetworkPort>();
            // iterate over station
            // first find central ioSystem
            foreach (XMLObject ios in station.Objects)
            {
                string ioSystemType = "";
                if (ios.Type.Equals("HWIOSystem"))
                {
                    if (ios.GetAttribute("IOSystemType", out ioSystemType))
                    {
                        if (ioSystemType.Equals("Central"))
                        {
                            // second find the device
                            foreach (XMLObject device in ios.Objects)
                            {
                                // rack and slot are re-read for each device and module. A missing
                                // attribute leaves whatever value GetAttribute writes to its out
                                // parameter.
                                int rack = 0;
                                if (device.Type.Equals("HWDevice"))
                                {
                                    device.GetAttribute("StationNumber", out rack);
                                    // third find the module
                                    foreach (XMLObject module in device.Objects)
                                    {
                                        int slot = 0;
                                        string MLFB = "";
                                        string moduleType = "";

                                        // -1 marks "no logical address found". GetNetIniEntries
                                        // later treats any lAddr of 0 or less as having no
                                        // address.
                                        int lAddr = -1;
                                        if (module.Type.Equals("HWModule"))
                                        {
                                            module.GetAttribute("SlotNumber", out slot);
                                            module.GetAttribute("MLFB", out MLFB);
                                            module.GetAttribute("ModuleType", out moduleType);

                                            // find lAddr
                                            foreach (XMLObject addr in module.Objects)
                                            {
                                                if (addr.Type.Equals("HWAddress"))
                                                {
                                                    int len = 0;
                                                    // The first HWAddress with Length 0 supplies lAddr,
                                                    // and the search stops there. Take a module whose
                                                    // children are an HWAddress of Length 4 at 0x100
                                                    // followed by one of Length 0 at 0x110: an ordinary
                                                    // module gets 0x110, while a 6GK7 module stops at
                                                    // the first entry and gets 0x100.
                                                    if (addr.GetAttribute("Length", out len) && len == 0)
                                                    {
                                                        addr.GetAttribute("LogicalAddress", out lAddr);
                                                        break;
                                                    }
                                                    if (RxCP.IsMatch(MLFB))
                                                    {
                                                        addr.GetAttribute("LogicalAddress", out lAddr);
                                                        break;
                                                    }
                                                }
                                            }




                                            // With cpuOnly set, only modules whose ModuleType is
                                            // CPU, in any letter case, contribute ports. Note that
                                            // ReadConnectionFromStations compares "CPU"
                                            // case-sensitively. Every caller in this class passes
                                            // false.
                                            if (cpuOnly && !moduleType.Equals("CPU",StringComparison.InvariantCultureIgnoreCase))
                                            {
                                              Log.Basic.Verb("Skip reading network ports for non CPU modules", true);
                                            }
                                            else
                                            {

                                                // Ports directly under the module get subslot 0.
                                                // Ports inside an HWSubModule take its
                                                // SubSlotNumber. Ports are added in document order,
                                                // and GetNetIniEntries numbers its LAddr keys in
                                                // that same order.
                                                foreach (XMLObject network in module.Objects)
                                                {
                                                    if (network.Type.Equals("HWNetworkParameter"))
                                                    {
                                                        NetworkPort np = new NetworkPort();
                                                        np.station = stationID;
                                                        np.rack = rack;
                                                        np.slot = slot;
                                                        np.subslot = 0;
                                                        np.lAddr = lAddr;
                                                        np.HWNetworkParameter = network;
                                                        localPorts.Add(np);
                                                    }
                                                    if (network.Type.Equals("HWSubModule"))
                                                    {
                                                        int subslot = 0;
                                                        network.GetAttribute("SubSlotNumber", out subslot);
                                                        foreach (XMLObject network2 in network.Objects)
                                                        {
                                                            if (network2.Type.Equals("HWNetworkParameter"))
                                                            {
                                                                NetworkPort np = new NetworkPort();
                                                                np.station = stationID;
                                                                np.rack = rack;
                                                                np.slot = slot;
                                                                np.subslot = subslot;
                                                                np.lAddr = lAddr;
                                                                np.HWNetworkParameter = network2;
                                                                localPorts.Add(np);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return localPorts;
        }


        /// <summary>
        /// This is an instance method because it reads activeIPs. For each station it lists, in
        /// this order, the generated default connections of each CPU module, then that module's own
        /// HWConnection elements, then those inside its HWSubModules. Each configured connection
        /// wraps only its XML element in a new local endpoint; remoteEndPoint stays empty until
        /// FillRemoteEndpoints runs.
        /// </summary>
        public Dictionary<int, List<Connection>> ReadConnectionFromStations(Dictionary<int, XMLObject> stations)
        {
            Dictionary<int, List<Connection>> allConnections = new Dictionary<int, List<Connection>>();

            // order is important
            foreach (int stationId in stations.Keys)
            {
                XMLObject station = stations[stationId];

                List<Connection> localConnections = new List<Connection>();
                foreach (XMLObject ios in station.Objects)
                {
                    if (ios.Type.Equals("HWIOSystem"))
                    {
                        string ioSystemType;

                        if (ios.GetAttribute("IOSystemType", out ioSystemType))
                        {
                            int rack = 0;
                            int slot = 0;
                            if (ioSystemType.Equals("Central"))
                            {
                                foreach (XMLObject device in ios.Objects)
                                {
                                    if (device.Type.Equals("HWDevice"))
                                    {
                                        device.GetAttribute("StationNumber", out rack);
                                        foreach (XMLObject module in device.Objects)
                                        {
                                            if (module.Type.Equals("HWModule"))
                                            {
                                                module.GetAttribute("SlotNumber", out slot);
                                                string moduleType;
                                                // Default connections are built for every CPU module
                                                // of every station in the dictionary, not only the
                                                // controller's own. All of them use this
                                                // controller's active IPs. They are passive, have ID
                                                // 0, and use type DEFAULT.
                                                if (module.GetAttribute("ModuleType", out moduleType) && moduleType.Equals("CPU") && activeIPs != null && activeIPs.Count>0)
                                                {
                                                    foreach (string ip in activeIPs)
                                                    {
                                                        foreach (string prefix in new string[] { "01", "02", "03" })
                                                        {
                                                            Connection c = new Connection();


                                                            ConnectionEndpoint localEndPoint = new ConnectionEndpoint();
                                                            localEndPoint.Type = ConnectionType.DEFAULT;
                                                            localEndPoint.ID = 0;
                                                            localEndPoint.LocalIP = ip;
                                                            localEndPoint.Active = false;

                                                            // For each IP and each of the prefixes 01, 02 and
                                                            // 03, two TSAPs are produced: prefix followed by 00,
                                                            // and prefix followed by the hex value of
                                                            // rack*32+slot. That gives six connections per
                                                            // active IP.
                                                            localEndPoint.LocalTSAP = prefix + "00";
                                                            c.localEndPoint = localEndPoint;

                                                            localConnections.Add(c);

                                                            c = new Connection();


                                                            localEndPoint = new ConnectionEndpoint();
                                                            localEndPoint.Type = ConnectionType.DEFAULT;
                                                            localEndPoint.ID = 0;
                                                            localEndPoint.LocalIP = ip;
                                                            localEndPoint.Active = false;

                                                            // For rack 0 and slot 2, the value is 2, giving
                                                            // 0102, 0202 and 0302. For rack 1 and slot 3, the
                                                            // value is 32+3 = 35, which is 23 in hex, giving
                                                            // 0123, 0223 and 0323.
                                                            localEndPoint.LocalTSAP = prefix + ((rack * 32) + slot).ToString("X2");
                                                            c.localEndPoint = localEndPoint;

                                                            localConnections.Add(c);
                                                        }
                                                    }
                                                }







                                                // Configured connections are collected from the
                                                // module level first and then from submodules in a
                                                // second pass. For one module, the list order is:
                                                // defaults, module-level connections, submodule
                                                // connections.
                                                foreach (XMLObject connection in module.Objects)
                                                {
                                                    if (connection.Type.Equals("HWConnection"))
                                                    {
                                                        Connection c = new Connection();

                                                        ConnectionEndpoint localEndPoint = new ConnectionEndpoint();
                                                        localEndPoint.HWConnection = connection;


                                                        c.localEndPoint = localEndPoint;

                                                        localConnections.Add(c);

                                                    }
                                                }
                                                foreach (XMLObject submodule in module.Objects)
                                                {
                                                    if (submodule.Type.Equals("HWSubModule"))
                                                    {
                                                        foreach (XMLObject connection in submodule.Objects)
                                                        {
                                                            if (connection.Type.Equals("HWConnection"))
                                                            {
                                                                Connection c = new Connection();

                                                                ConnectionEndpoint localEndPoint = new ConnectionEndpoint();
                                                                localEndPoint.HWConnection = connection;

                                                                c.localEndPoint = localEndPoint;

                                                                localConnections.Add(c);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Stations that produce no connections are not added as keys. The constructor
                // loops over these keys, so such stations are never processed even when they have
                // ports.
                if (localConnections.Count > 0)
                {
                    allConnections.Add(stationId, localConnections);
                }
            }
            return allConnections;
        }


        /// <summary>
        /// Stamps every local endpoint with the station's VC id as AG. For endpoints that have a
        /// RemoteIP, it also attaches the port whose IP equals LocalIP numerically. The loop does
        /// not stop at the first match, so with several ports on the same IP the last one wins. The
        /// method always returns true.
        /// </summary>
        public static bool FillLocalEndpoints(List<NetworkPort> localPorts, List<Connection> localConnections, int vcID)
        {
            foreach (Connection c in localConnections)
            {
                if (c.localEndPoint != null)
                {
                    c.localEndPoint.AG = vcID;
                    if (string.IsNullOrEmpty(c.localEndPoint.RemoteIP))
                    {
                        // Only configured connections warn about a missing RemoteIP; ID 0
                        // endpoints, such as the generated defaults, pass silently.
                        if (c.localEndPoint.ID != 0)
                        {
                            Log.Basic.Warn("FillLocalEndpoints: LocalEndPoint RemoteIP ist Empty! Connection:{0}", c.localEndPoint.ID.ToString(), false);
                        }
                    }
                    else
                    {
                        foreach(NetworkPort port in localPorts)
                        {
                            if(ConvertIPToUint(port.ip) == ConvertIPToUint(c.localEndPoint.LocalIP))
                            {
                                c.localEndPoint.Port = port;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Pairs every unpaired connection that has a RemoteIP with an unpaired connection of the
        /// same type anywhere in the dictionary, its own station included. On a match, both sides
        /// are linked to each other's local endpoint, which makes the link symmetric and removes
        /// the partner from later searches. The method always returns true.
        /// </summary>
        public static bool FillRemoteEndpoints(List<Connection> localConnections, Dictionary<int, List<Connection>> allOtherConnections)
        {
            foreach (Connection c in localConnections)
            {
                if (c.localEndPoint != null && c.remoteEndPoint == null)
                {
                    if (string.IsNullOrEmpty(c.localEndPoint.RemoteIP))
                    {
                        if (c.localEndPoint.ID != 0)
                        {
                            Log.Basic.Warn("FillRemoteEndpoints: LocalEndPoint RemoteIP ist Empty! Connection:{0}", c.localEndPoint.ID.ToString(), false);
                        }
                    }
                    else
                    {
                        foreach (int stationID in allOtherConnections.Keys)
                        {
                            foreach (Connection other in allOtherConnections[stationID])
                            {
                                if (other.localEndPoint != null && other.remoteEndPoint == null)
                                {
                                    bool ip = false;

                                    // Only connections of the same type are compared. When all
                                    // four IPs are present, the match must cross both ways; the
                                    // branch above handles endpoints that lack one of them.
                                    if (c.Type == other.Type)
                                    {
                                        if (string.IsNullOrEmpty(c.localEndPoint.RemoteIP) || string.IsNullOrEmpty(c.localEndPoint.LocalIP) || string.IsNullOrEmpty(other.localEndPoint.RemoteIP) || string.IsNullOrEmpty(other.localEndPoint.LocalIP))
                                        {
                                            if (c.localEndPoint.LocalIP.Equals(other.localEndPoint.RemoteIP) || c.localEndPoint.RemoteIP.Equals(other.localEndPoint.LocalIP))
                                            {
                                                ip = true;
                                            }
                                        }
                                        else
                                        {
                                            if (c.localEndPoint.LocalIP.Equals(other.localEndPoint.RemoteIP) && c.localEndPoint.RemoteIP.Equals(other.localEndPoint.LocalIP))
                                            {
                                                ip = true;
                                            }
                                        }
                                        
                                    }
                                    if (ip)
                                    {
                                        // After the IPs match, the TSAPs must also cross: c's
                                        // LocalTSAP must equal other's RemoteTSAP and the reverse.
                                        // Two links between the same IP pair are therefore kept
                                        // apart by their TSAPs.
                                        if (c.localEndPoint.LocalTSAP.Equals(other.localEndPoint.RemoteTSAP) && c.localEndPoint.RemoteTSAP.Equals(other.localEndPoint.LocalTSAP))
                                        {
                                            c.remoteEndPoint = other.localEndPoint;
                                            other.remoteEndPoint = c.localEndPoint;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Read NetIni-Entries from ConvertXML-file and HW-configuration
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetNetIniEntries(bool externalizeConnectionsS7)
        {
            // Result Table
            Dictionary<string, Dictionary<string, string>> NetIniData = new Dictionary<string, Dictionary<string, string>>();


            // Builds up to four sections: Settings (LAddr per port), SR-Connections (paired
            // links), VC-Connections (formatted connection lines plus MaxRecSize) and
            // TCommLocDevConfig (IP per port key). A section is added only when it has entries.
            // nConnId is the 1-based position of the port in networkPorts.
            int nConnId = 1;
            Dictionary<string, string> NetIniEntryOutputData = new Dictionary<string, string>();
            Dictionary<string, string> NetIniEntryLAddr = new Dictionary<string, string>();
            Dictionary<string, string> NetIniEntryOutputDataVC = new Dictionary<string, string>();
            Dictionary<string, string> NetIniEntryIPData = new Dictionary<string, string>();
            // These two maps translate between the port position written as LAddrN and that port's
            // logical address. SR-Connections uses the address-to-position direction to name the
            // local interface of each link.
            Dictionary<int, int> nIdSupplierInterfaceID = new Dictionary<int, int>();
            Dictionary<int, int> nSupplierInterfaceIDID = new Dictionary<int, int>();

            foreach (NetworkPort port in networkPorts)
            {

                // A port with no positive lAddr still gets its LAddrN key, with an empty value. A
                // repeated positive lAddr gets no key at all. For ports with lAddr 0x100, 0x100
                // and 0x200, the result is LAddr1=0100 and LAddr3=0200, and 0x200 maps to 3.
                if (port.lAddr <= 0)
                    NetIniEntryOutputData.Add("LAddr" + nConnId, (port.lAddr <= 0 ? "" : port.lAddr.ToString("X4")));

                else if (!nSupplierInterfaceIDID.ContainsKey(port.lAddr))
                {
                    NetIniEntryOutputData.Add("LAddr" + nConnId, (port.lAddr <= 0 ? "" : port.lAddr.ToString("X4")));
                    nIdSupplierInterfaceID.Add(nConnId, port.lAddr);
                    nSupplierInterfaceIDID.Add(port.lAddr, nConnId);
                }



                // The counter advances for every port, including skipped ones, so LAddr keys may
                // have gaps but always keep the port's position.
                nConnId++;

                // Copies the port's logical address onto every own connection whose LocalIP equals
                // the port IP as text. With several ports on one IP, the last port wins. This has
                // to run before the TCP, UDP and ISOonTCP filters below, which require LAddr >= 0.
                foreach (Connection c in connections)
                {
                    if (c.localEndPoint.LocalIP.Equals(port.ip))
                    {
                        c.localEndPoint.LAddr = port.lAddr;
                    }
                }
            }


            int Index = 1;
            // Paired links are written here only when S7 connections are not externalized;
            // otherwise they appear further down as VC-Connections lines.
            if (ConnectionAGAG.Count > 0 && !externalizeConnectionsS7)
            {
                string sAG = "({0};{1};AG{2};AG{3};{4};{5};{6};{7};{8})";
                foreach (Connection c in ConnectionAGAG)
                {
                    // The fields are: local iniID; remote iniID; AG plus local VC id; AG plus
                    // remote VC id; n; the local LAddr position; h for S7H; remote LAddr in hex; f
                    // for fast or s for slow. For example, iniIDs 3 and 7, AGs 1 and 2, position
                    // 1, remote LAddr 0x200 and fast give (3;7;AG1;AG2;n;1;;0200;f).
                    string sAddrAG = string.Format(sAG, c.localEndPoint.iniID, c.remoteEndPoint.iniID, c.localEndPoint.AG, c.remoteEndPoint.AG, "n", (nSupplierInterfaceIDID.ContainsKey(c.localEndPoint.LAddr) ? nSupplierInterfaceIDID[c.localEndPoint.LAddr].ToString() : ""), (c.Type == ConnectionType.S7H) ? "h" : "", (c.remoteEndPoint.LAddr >= 0 ? c.remoteEndPoint.LAddr.ToString("X4") : ""), c.FastConnection ? "f" : "s");
                    NetIniEntryLAddr.Add("conn_" + (Index++), sAddrAG);
                }
            }


            // VC-Connections keys run from conn_1 across all protocol groups in this fixed order:
            // S7, TCP, UDP, ISOonTCP, then paired links when externalized. A connection is listed
            // only if its LocalIP is one of the controller's active IPs.
            Index = 1;
            int maxLineLength = 0;
            if (ConnectionS7.Count > 0)
            {
                foreach (Connection c in ConnectionS7)
                    if (!String.IsNullOrEmpty(c.localEndPoint.LocalIP) && activeIPs.Contains(c.localEndPoint.LocalIP))
                    {
                        string conn = formatVCConnectionString(c);
                        //output
                        string key = "conn_" + (Index++);
                        NetIniEntryOutputDataVC.Add(key, conn);
                        if (maxLineLength < (key.Length + conn.Length + 1))
                            maxLineLength = key.Length + conn.Length + 1;
                    }
            }
            if (ConnectionTCP.Count > 0)
            {

                // TCP, UDP and ISOonTCP lines also need a non-negative LAddr, because their
                // strings begin with that address. S7 lines write 0000 in its place and have no
                // such requirement.
                foreach (Connection c in ConnectionTCP)
                    if (!String.IsNullOrEmpty(c.localEndPoint.LocalIP) && activeIPs.Contains(c.localEndPoint.LocalIP) && c.localEndPoint.LAddr >= 0)
                    {
                        string conn = formatVCConnectionString(c);
                        //output
                        string key = "conn_" + (Index++);
                        NetIniEntryOutputDataVC.Add(key, conn);
                        if (maxLineLength < (key.Length + conn.Length + 1))
                            maxLineLength = key.Length + conn.Length + 1;
                    }

            }
            if (ConnectionUDP.Count > 0)
            {
                foreach (Connection c in ConnectionUDP)

                    if (!String.IsNullOrEmpty(c.localEndPoint.LocalIP) && activeIPs.Contains(c.localEndPoint.LocalIP) && c.localEndPoint.LAddr >= 0)
                    {

                        string conn = formatVCConnectionString(c);
                        //output
                        string key = "conn_" + (Index++);
                        NetIniEntryOutputDataVC.Add(key, conn);
                        if (maxLineLength < (key.Length + conn.Length + 1))
                            maxLineLength = key.Length + conn.Length + 1;

                    }
            }

            if (ConnectionISOonTCP.Count > 0)
            {
                foreach (Connection c in ConnectionISOonTCP)
                    if (!String.IsNullOrEmpty(c.localEndPoint.LocalIP) && activeIPs.Contains(c.localEndPoint.LocalIP) && c.localEndPoint.LAddr >= 0)
                    {
                        string conn = formatVCConnectionString(c);
                        //output
                        string key = "conn_" + (Index++);
                        NetIniEntryOutputDataVC.Add(key, conn);
                        if (maxLineLength < (key.Length + conn.Length + 1))
                            maxLineLength = key.Length + conn.Length + 1;
                    }

            }
            // The single & evaluates both operands. The result is the same as with &&, because
            // both sides are plain bool reads.
            if (ConnectionAGAG.Count > 0 & externalizeConnectionsS7)
            {
                foreach (Connection c in ConnectionAGAG)
                    if (!String.IsNullOrEmpty(c.localEndPoint.LocalIP) && activeIPs.Contains(c.localEndPoint.LocalIP))
                    {
                        string conn = formatVCConnectionString(c);
                        //output
                        string key = "conn_" + (Index++);
                        NetIniEntryOutputDataVC.Add(key, conn);
                        if (maxLineLength < (key.Length + conn.Length + 1))
                            maxLineLength = key.Length + conn.Length + 1;
                    }
            }

            // MaxRecSize is the length of the longest line as key=value. For example, key conn_12
            // (7 characters) with a 40-character value gives 7+40+1 = 48.
            if (maxLineLength > 0)
                NetIniEntryOutputDataVC.Add("MaxRecSize", "" + maxLineLength);

            if (networkPorts.Count > 0)
            {
                // Several ports may share a TCommLocDevConfigKey. Only the first port's IP is kept
                // for each key.
                foreach (NetworkPort port in networkPorts)
                    if (!NetIniEntryIPData.ContainsKey(port.TCommLocDevConfigKey))
                        NetIniEntryIPData.Add(port.TCommLocDevConfigKey, port.ip);
            }

            // The section names are fixed strings. Empty sections are omitted rather than written
            // with no entries.
            if (NetIniEntryOutputData.Count > 0)
                NetIniData.Add("Settings", NetIniEntryOutputData);
            if (NetIniEntryLAddr.Count > 0)
                NetIniData.Add("SR-Connections", NetIniEntryLAddr);
            if (NetIniEntryOutputDataVC.Count > 0)
                NetIniData.Add("VC-Connections", NetIniEntryOutputDataVC);
            if (NetIniEntryIPData.Count > 0)
                NetIniData.Add("TCommLocDevConfig", NetIniEntryIPData);


            return NetIniData;
        }





        /// <summary>
        /// Every line begins with four hex digits of logical address followed by four hex digits of
        /// iniID, then the mode (A for active, P for passive), then one or two protocol address
        /// groups. TSAPs are hex strings: UDP and TCP turn them into decimal ports, while COTP and
        /// SPS7 only drop the dots.
        /// </summary>
        private string formatVCConnectionString(Connection c)
        {
            string sOutputData = "";


            if (c.Type == ConnectionType.UDP)
            {
                string sProtocol = "UDP";
                sOutputData += c.localEndPoint.LAddr.ToString("X4");
                sOutputData += c.localEndPoint.iniID.ToString("X4");
                sOutputData += ", P";
                sOutputData += ", " + sProtocol + "(" + c.localEndPoint.LocalIP + ":" + Convert.ToUInt32(c.localEndPoint.LocalTSAP, 16) + ")";
                if ((ConvertIPToUint(c.localEndPoint.RemoteIP) != ConvertIPToUint(FreeIP)) && !String.IsNullOrEmpty(c.localEndPoint.RemoteTSAP))
                    sOutputData += ", " + sProtocol + "(" + c.localEndPoint.RemoteIP + ":" + Convert.ToUInt32(c.localEndPoint.RemoteTSAP, 16) + ")";

            }
            else if (c.Type == ConnectionType.TCP)
            {
                string sProtocol = "TCP";
                // Same prefix as UDP, but here the mode follows the connection's Active flag.
                sOutputData += c.localEndPoint.LAddr.ToString("X4");
                sOutputData += c.localEndPoint.iniID.ToString("X4");
                sOutputData += ", " + (c.Active ? "A" : "P");
                sOutputData += ", " + sProtocol + "(" + c.localEndPoint.LocalIP + ":" + Convert.ToUInt32(c.localEndPoint.LocalTSAP, 16) + ")";
                // The TCP remote part is left out only for an active connection without a remote
                // IP; a passive connection always writes it, with port 0 for an unspecified
                // partner's empty RemoteTSAP.
                sOutputData += (string.IsNullOrEmpty(c.localEndPoint.RemoteIP) && c.Active ? "" : ", " + sProtocol + "(" + c.localEndPoint.RemoteIP + ":" + (string.IsNullOrEmpty(c.localEndPoint.RemoteTSAP) ? 0 : Convert.ToUInt32(c.localEndPoint.RemoteTSAP, 16)) + ")");

            }
            else if (c.Type == ConnectionType.ISOonTCP)
            {
                string sProtocol = "COTP";
                sOutputData += c.localEndPoint.LAddr.ToString("X4");
                sOutputData += c.localEndPoint.iniID.ToString("X4");
                sOutputData += ", " + (c.Active ? "A" : "P");
                sOutputData += ", " + sProtocol + "(" + c.localEndPoint.LocalTSAP.Replace(".", "") + ":0)TPKT(" + c.localEndPoint.LocalIP + ":" + (c.Active ? "0" : "102") + ")";
                sOutputData += string.IsNullOrEmpty(c.localEndPoint.RemoteTSAP) ? "" : ", " + sProtocol + "(" + c.localEndPoint.RemoteTSAP.Replace(".", "") + ":0)";
                sOutputData += string.IsNullOrEmpty(c.localEndPoint.RemoteIP) ? "" : (c.Active ? "TPKT(" + c.localEndPoint.RemoteIP + ":102)" : "");

            }
            else
            {
                // S7, DEFAULT and externalized paired links fall through to this branch. It has
                // the same layout as ISOonTCP, but with protocol SPS7 and a fixed 0000 in place of
                // the logical address.
                string sProtocol = "SPS7";
                sOutputData += "0000";
                sOutputData += c.localEndPoint.iniID.ToString("X4");
                sOutputData += ", " + (c.Active ? "A" : "P");
                sOutputData += ", " + sProtocol + "(" + c.localEndPoint.LocalTSAP.Replace(".", "") + ":0)TPKT(" + c.localEndPoint.LocalIP + ":" + (c.Active ? "0" : "102") + ")";
                sOutputData += string.IsNullOrEmpty(c.localEndPoint.RemoteTSAP) ? "" : ", " + sProtocol + "(" + c.localEndPoint.RemoteTSAP.Replace(".", "") + ":0)";
                sOutputData += string.IsNullOrEmpty(c.localEndPoint.RemoteIP) ? "" : (c.Active ? "TPKT(" + c.localEndPoint.RemoteIP + ":102)" : "");

            }
            return (sOutputData);
        }


        /// <summary>
        /// Assigns each own connection that has a local endpoint to one list, checking in order:
        /// paired, then UDP, TCP, ISOonTCP, S7 with a valid remote IP, DEFAULT, S7H, and everything
        /// else. Connections without a local endpoint are dropped. The method always returns true.
        /// </summary>
        private bool SortLocalConnections()
        {
            foreach (Connection c in connections)
            {
                // A partner link takes precedence over protocol, so a paired TCP connection goes
                // to connectionAGAG and never to connectionTCP.
                if (c.localEndPoint != null && c.remoteEndPoint != null)
                {
                    connectionAGAG.Add(c);
                }
                else if (c.localEndPoint != null)
                {
                    if (c.Type == ConnectionType.UDP)
                    {
                        connectionUDP.Add(c);
                    }
                    else if (c.Type == ConnectionType.TCP)
                    {
                        connectionTCP.Add(c);
                    }
                    else if (c.Type == ConnectionType.ISOonTCP)
                    {
                        connectionISOonTCP.Add(c);
                    }
                    else if (c.Type == ConnectionType.S7 && IsIP(c.localEndPoint.RemoteIP))
                    {
                        // An S7 connection needs a RemoteIP that IsIP accepts. Without one, it
                        // falls through to the final branch and is logged as not supported.
                        connectionS7.Add(c);
                    }
                    else if (c.Type == ConnectionType.DEFAULT)
                    {
                        // DEFAULT connections share the S7 list and are written with the S7 line
                        // format.
                        connectionS7.Add(c);
                    }
                    else if (c.Type == ConnectionType.S7H)
                    {

                        // S7H is treated as unsupported without logging. Only the final branch
                        // logs and dumps the connection.
                        connectionNotSupported.Add(c);
                    }
                    else
                    {
                        connectionNotSupported.Add(c);
                        Log.Basic.Warn("NotSupported Connection:", false);
                        c.Dump();
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Read IP-Adresses from ConvertXML-file
        /// </summary>
        public static List<String> ReadLocalIPAddresses(XMLObject station)
        {
            // Collects the IPAddress of HWNetworkParameter elements found directly under each
            // module and one level deeper. Unlike ReadNetworkPorts, it does not check the element
            // types of the IO system, device or module. Results follow document order and keep
            // duplicates.
            List<String> result = new List<String>();

            foreach (XMLObject ios in station.Objects)
            {
                string ioSystemType = "";
                if (ios.GetAttribute("IOSystemType", out ioSystemType))
                {
                    if (ioSystemType.Equals("Central"))
                    {
                        foreach (XMLObject device in ios.Objects)
                        {
                            foreach (XMLObject module in device.Objects)
                            {
                                foreach (XMLObject network in module.Objects)
                                {
                                    if (network.Type.Equals("HWNetworkParameter"))
                                    {
                                        string address = "";
                                        if (network.GetAttribute("IPAddress", out address))
                                        {
                                            result.Add(address);
                                        }
                                    }
                                    foreach (XMLObject network2 in network.Objects)
                                    {
                                        if (network2.Type.Equals("HWNetworkParameter"))
                                        {
                                            string address = "";
                                            if (network2.GetAttribute("IPAddress", out address))
                                            {
                                                result.Add(address);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public static bool FillLocalAddresses(XMLObject station)
        {
            // The ports come from the station itself; station number 1 only tags the ports. For
            // each HWConnection that is not S7H and has a RemoteAddress, LocalAddress is set to
            // the numerically lowest port IP in the remote's subnet. Connections with no port in
            // that subnet are left unchanged. The method always returns true.
            List<NetworkPort> localPorts = ReadNetworkPorts(station, 1, false);

            foreach (XMLObject ios in station.Objects)
            {
                string ioSystemType;
                if (ios.Type.Equals("HWIOSystem"))
                    if (ios.GetAttribute("IOSystemType", out ioSystemType))
                        if (ioSystemType.Equals("Central"))
                        {
                            foreach (XMLObject device in ios.Objects)
                            {
                                if (device.Type.Equals("HWDevice"))
                                {
                                    foreach (XMLObject module in device.Objects)
                                    {
                                        if (module.Type.Equals("HWModule"))
                                        {
                                            foreach (XMLObject connection in module.Objects)
                                            {
                                                if (connection.Type.Equals("HWConnection"))
                                                {
                                                    string localAddress = "";
                                                    string remoteAddress = "";
                                                    string type = "";
                                                    // A connection without a Type attribute is processed
                                                    // as well; only an explicit S7H is skipped.
                                                    if (!connection.GetAttribute("Type", out type) || !type.Equals("S7H"))
                                                    {
                                                        if (connection.GetAttribute("RemoteAddress", out remoteAddress))
                                                        {
                                                            foreach (NetworkPort port in localPorts)
                                                            {
                                                                if (IsInSameSubnet(port.ip, remoteAddress, port.subnetMask))
                                                                {
                                                                    if (localAddress.Equals(""))
                                                                    {
                                                                        localAddress = port.ip;
                                                                    }
                                                                    if (ConvertIPToUint(localAddress) > ConvertIPToUint(port.ip))
                                                                    {
                                                                        localAddress = port.ip;
                                                                    }
                                                                }
                                                            }
                                                            if (!localAddress.Equals(""))
                                                            {
                                                                connection.AddAttribute("LocalAddress", localAddress);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // This is the same selection as above, applied to
                                            // connections nested in HWSubModules. Unlike the
                                            // module-level pass, it does not reset localAddress
                                            // between ports.
                                            foreach (XMLObject submodule in module.Objects)
                                            {
                                                if (submodule.Type.Equals("HWSubModule"))
                                                {
                                                    foreach (XMLObject connection in submodule.Objects)
                                                    {
                                                        if (connection.Type.Equals("HWConnection"))
                                                        {
                                                            string localAddress = "";
                                                            string remoteAddress = "";
                                                            string type = "";
                                                            if (!connection.GetAttribute("Type", out type) || !type.Equals("S7H"))
                                                            {
                                                                if (connection.GetAttribute("RemoteAddress", out remoteAddress))
                                                                {
                                                                    foreach (NetworkPort port in localPorts)
                                                                    {
                                                                        if (IsInSameSubnet(port.ip, remoteAddress, port.subnetMask))
                                                                        {
                                                                            if (localAddress.Equals(""))
                                                                            {
                                                                                localAddress = port.ip;
                                                                            }
                                                                            if (ConvertIPToUint(localAddress) > ConvertIPToUint(port.ip))
                                                                            {
                                                                                localAddress = port.ip;
                                                                            }
                                                                        }
                                                                    }
                                                                    if (!localAddress.Equals(""))
                                                                        connection.AddAttribute("LocalAddress", localAddress);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
            }
            return true;
        }




        public static bool CreateOverrideFile(XMLObject station, string vcpath)
        {
            // Gathers, per connection ID, all local port IPs in the remote address's subnet, plus
            // IDs whose remote address is multicast or broadcast, or free. It writes an override
            // file listing those IDs, each marked slow: IDs with two or more candidate IPs get the
            // lowest IP, and multicast or free IDs get an empty LocalAddress. If nothing
            // qualifies, no file is written.
            List<NetworkPort> localPorts = ReadNetworkPorts(station, 1, false);


            Dictionary<int, List<string>> ipList = new Dictionary<int, List<string>>();
            Dictionary<int, string> multiIPList = new Dictionary<int, string>();
            Dictionary<int, string> broadCastIPList = new Dictionary<int, string>();
            Dictionary<int, string> freeIPList = new Dictionary<int, string>();
            foreach (XMLObject ios in station.Objects)
            {
                string ioSystemType;
                if (ios.Type.Equals("HWIOSystem"))
                    if (ios.GetAttribute("IOSystemType", out ioSystemType))
                        if (ioSystemType.Equals("Central"))
                        {
                            foreach (XMLObject device in ios.Objects)
                            {
                                if (device.Type.Equals("HWDevice"))
                                {
                                    foreach (XMLObject module in device.Objects)
                                    {
                                        if (module.Type.Equals("HWModule"))
                                        {
                                            foreach (XMLObject connection in module.Objects)
                                            {
                                                if (connection.Type.Equals("HWConnection"))
                                                {
                                                    string remoteAddress = "";
                                                    int id = 0;

                                                    // The ID is the key for all three lists. Connections
                                                    // that share an ID merge their candidate IPs, and
                                                    // only the first remote address is stored as
                                                    // multicast or free.
                                                    connection.GetAttribute("ID", out id);
                                                    if (connection.GetAttribute("RemoteAddress", out remoteAddress))
                                                    {
                                                        foreach (NetworkPort port in localPorts)
                                                        {
                                                            // A candidate IP is recorded once per ID, so two
                                                            // ports with the same IP count as one candidate and
                                                            // do not by themselves produce a multi-IP entry.
                                                            if (IsInSameSubnet(port.ip, remoteAddress, port.subnetMask))
                                                            {
                                                                List<string> localIPs;
                                                                if (ipList.ContainsKey(id))
                                                                {
                                                                    localIPs = ipList[id];
                                                                }
                                                                else
                                                                {
                                                                    localIPs = new List<string>();
                                                                    ipList.Add(id, localIPs);
                                                                }
                                                                if (!localIPs.Contains(port.ip))
                                                                {
                                                                    localIPs.Add(port.ip);
                                                                }
                                                            }
                                                        }
                                                        if (ConvertIPToUint(remoteAddress) >= ConvertIPToUint(MulticastIP))
                                                            if (!broadCastIPList.ContainsKey(id))
                                                                broadCastIPList.Add(id, remoteAddress);

                                                        if (ConvertIPToUint(remoteAddress) == ConvertIPToUint(FreeIP))
                                                            if (!freeIPList.ContainsKey(id))
                                                                freeIPList.Add(id, remoteAddress);

                                                    }
                                                }
                                            }
                                            // Connections inside HWSubModules are gathered by the
                                            // same rules as module-level ones.
                                            foreach (XMLObject submodule in module.Objects)
                                            {
                                                if (submodule.Type.Equals("HWSubModule"))
                                                {
                                                    foreach (XMLObject connection in submodule.Objects)
                                                    {
                                                        if (connection.Type.Equals("HWConnection"))
                                                        {
                                                            string remoteAddress = "";
                                                            int id = 0;
                                                            connection.GetAttribute("ID", out id);
                                                            if (connection.GetAttribute("RemoteAddress", out remoteAddress))
                                                            {
                                                                foreach (NetworkPort port in localPorts)
                                                                {
                                                                    if (IsInSameSubnet(port.ip, remoteAddress, port.subnetMask))
                                                                    {
                                                                        List<string> localIPs;
                                                                        if (ipList.ContainsKey(id))
                                                                        {
                                                                            localIPs = ipList[id];
                                                                        }
                                                                        else
                                                                        {
                                                                            localIPs = new List<string>();
                                                                            ipList.Add(id, localIPs);
                                                                        }

                                                                        if (!localIPs.Contains(port.ip))
                                                                        {
                                                                            localIPs.Add(port.ip);
                                                                        }
                                                                    }
                                                                }
                                                                if (ConvertIPToUint(remoteAddress) >= ConvertIPToUint(MulticastIP))
                                                                    if (!broadCastIPList.ContainsKey(id))
                                                                        broadCastIPList.Add(id, remoteAddress);
                                                                if (ConvertIPToUint(remoteAddress) == ConvertIPToUint(FreeIP))
                                                                    if (!freeIPList.ContainsKey(id))
                                                                        freeIPList.Add(id, remoteAddress);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

            }

            foreach (int id in ipList.Keys)
            {
                if (ipList[id].Count >= 2)
                {
                    string localAddress = "255.255.255.255";

                    foreach (string ip in ipList[id])
                    {
                        if (ConvertIPToUint(localAddress) > ConvertIPToUint(ip))
                        {
                            localAddress = ip;
                        }
                    }
                    if (!multiIPList.ContainsKey(id))
                        multiIPList.Add(id, localAddress);
                }
            }
            // Returning early here means an existing override output file from an earlier run is
            // neither overwritten nor removed.
            if ((multiIPList.Count == 0) && (freeIPList.Count == 0) && (broadCastIPList.Count == 0))
            {
                return true;
            }
            // The file goes into vcpath under overrideOutputFilename, joined with a backslash.
            XMLHandler xmlHandler = new XMLHandler(vcpath + "\\" + overrideOutputFilename, false);
            XMLObject hwconfigurationObject = new XMLObject("HWCONFIGURATION");
            xmlHandler.VCConfiguration = hwconfigurationObject;

            // Entries are written per list. An ID that appears in more than one list therefore
            // gets one HWConnection element per list.
            if (multiIPList.Count > 0)
            {
                foreach (int id in multiIPList.Keys)
                {
                    XMLObject connection = new XMLObject("HWConnection");
                    hwconfigurationObject.AddObject(connection);
                    connection.AddAttribute("ID", id);
                    connection.AddAttribute("LocalAddress", multiIPList[id]);
                    connection.AddAttribute("Fast Connection", "slow");
                }
            }

            if (broadCastIPList.Count > 0)
            {
                foreach (int id in broadCastIPList.Keys)
                {
                    XMLObject connection = new XMLObject("HWConnection");
                    hwconfigurationObject.AddObject(connection);
                    connection.AddAttribute("ID", id);
                    connection.AddAttribute("LocalAddress", "");
                    connection.AddAttribute("Fast Connection", "slow");
                }
            }

            if (freeIPList.Count > 0)
            {
                foreach (int id in freeIPList.Keys)
                {
                    XMLObject connection = new XMLObject("HWConnection");
                    hwconfigurationObject.AddObject(connection);
                    connection.AddAttribute("ID", id);
                    connection.AddAttribute("LocalAddress", "");
                    connection.AddAttribute("Fast Connection", "slow");
                }
            }




            // The tree is serialized only now, after all HWConnection elements have been added to
            // the root object.
            xmlHandler.WriteTo("SIMIT");
            return true;
        }





        public static bool IncludeOverrideFile(XMLObject station, string vcpath)
        {
            // Reads the override file from the controller folder, if present, and copies its
            // LocalAddress, and any "fast" flag, onto the station's HWConnection elements by ID.
            // If the file is missing, the station is left untouched and true is returned.
            Dictionary<int, string> connectionLocalAddress = new Dictionary<int, string>();
            Dictionary<int, bool> fastConnection = new Dictionary<int, bool>();

            string path = vcpath + "\\" + overrideInputFilename;

            if (!File.Exists(path))
            {
                return true;
            }
            XMLHandler xmloverrideHandler = new XMLHandler(path, true);
            foreach (XMLObject hwconfig in xmloverrideHandler.HWConfiguration)
            {
                foreach (XMLObject config in hwconfig.Objects)
                {
                    if (config.Type.Equals("HWConnection"))
                    {
                        int id = 0;
                        string localAddress = "";
                        // An entry is used only if it has both an ID and a LocalAddress. An entry
                        // without a LocalAddress therefore cannot set the fast flag either.
                        if (config.GetAttribute("ID", out id) && config.GetAttribute("LocalAddress", out localAddress))
                        {
                            // The first LocalAddress seen for an ID wins, and later entries with
                            // the same ID do not replace it.
                            if (!connectionLocalAddress.ContainsKey(id))
                            {
                                connectionLocalAddress.Add(id, localAddress);
                            }
                            string fastconnection;
                            if (config.GetAttribute("Fast Connection", out fastconnection))
                            {
                                // Only "fast" is recorded, so "slow" in the file never overrides a
                                // setting already in the station. A repeated ID is recorded once.
                                if (fastconnection.Equals("fast"))
                                {
                                    fastConnection[id] = fastconnection.Equals("fast");
                                }
                            }
                        }
                    }
                }
            }

            // The override is applied to module-level connections first and then to connections
            // inside submodules. Both passes match by the connection's ID attribute, and
            // connections without an ID are skipped.
            foreach (XMLObject ios in station.Objects)
            {
                string ioSystemType;
                if (ios.Type.Equals("HWIOSystem"))
                    if (ios.GetAttribute("IOSystemType", out ioSystemType))
                        if (ioSystemType.Equals("Central"))
                        {
                            foreach (XMLObject device in ios.Objects)
                            {
                                if (device.Type.Equals("HWDevice"))
                                {
                                    foreach (XMLObject module in device.Objects)
                                    {
                                        if (module.Type.Equals("HWModule"))
                                        {
                                            foreach (XMLObject connection in module.Objects)
                                            {
                                                if (connection.Type.Equals("HWConnection"))
                                                {
                                                    int id = 0;
                                                    if (connection.GetAttribute("ID", out id))
                                                    {
                                                        if (connectionLocalAddress.ContainsKey(id))
                                                        {
                                                            // An empty LocalAddress from the file is written as
                                                            // an empty attribute, the same way
                                                            // CreateOverrideFile writes it for multicast and
                                                            // free connections.
                                                            connection.AddAttribute("LocalAddress", connectionLocalAddress[id]);
                                                        }
                                                        if (fastConnection.ContainsKey(id))
                                                        {
                                                            connection.AddAttribute("Fast Connection", "fast");
                                                        }
                                                    }
                                                }
                                            }


                                            foreach (XMLObject submodule in module.Objects)
                                            {
                                                if (submodule.Type.Equals("HWSubModule"))
                                                {
                                                    foreach (XMLObject connection in submodule.Objects)
                                                    {
                                                        if (connection.Type.Equals("HWConnection"))
                                                        {
                                                            int id = 0;
                                                            if (connection.GetAttribute("ID", out id))
                                                            {
                                                                if (connectionLocalAddress.ContainsKey(id))
                                                                {
                                                                    connection.AddAttribute("LocalAddress", connectionLocalAddress[id]);
                                                                }
                                                                if (fastConnection.ContainsKey(id))
                                                                {
                                                                    connection.AddAttribute("Fast Connection", "fast");
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
            }

            return true;
        }

    }
}
