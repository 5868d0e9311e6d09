// Stand-in for the engineering software's COM type library S7HCOM_XLib (modules with network
// settings, parameters and connections), served from the projects file like SimaticLib.cs.
using System;
using System.Linq;
using System.Xml.Linq;
using SimaticLib;

namespace S7HCOM_XLib
{
    public enum S7SubnetType
    {
        NONE,
        MPI,
        PROFIBUS,
        INDUSTRIAL_ETHERNET
    }

    public enum S7ConnType
    {
        S7_CONNECTION,
        S7_CONNECTION_REDUNDANT,
        ISO_ON_TCP,
        SOCKET_TCP,
        UDP,
        FDL
    }

    public enum ModuleIoFlags_t
    {
    }

    public interface IS7Module5 : IS7Module
    {
        S7Collection Conns { get; }
        S7SubnetType SubnetTypeForModul { get; }
        string IPAddress { get; }
        string MACAddress { get; }
        string RouterAddress { get; }
        string SubnetMask { get; }
        int GetFirstAttribute(out string name, out object value);
        int GetNextAttribute(out string name, out object value);
        int GetFirstParameter(out string name, out string value, out ModuleIoFlags_t flags, out int index);
        int GetNextParameter(out string name, out string value, out ModuleIoFlags_t flags, out int index);
    }

    /// <summary>
    /// A Module element: submodules are nested Module elements, addresses one element per kind,
    /// network addresses hex text as the real API gives them (C0A80001).
    /// </summary>
    public class S7Module : S7Node, IS7Module5
    {
        internal S7Module(XElement element) : base(element) { }

        public int Index { get { return Number("Index"); } }
        public string MLFB { get { return Text("MLFB"); } }
        public string LogPath { get { return Text("LogPath"); } }
        public S7Addresses CpuInAddresses { get { return Addresses("CpuInAddress"); } }
        public S7Addresses CpuOutAddresses { get { return Addresses("CpuOutAddress"); } }
        public S7Addresses LocalInAddresses { get { return Addresses("LocalInAddress"); } }
        public S7Addresses LocalOutAddresses { get { return Addresses("LocalOutAddress"); } }
        public S7Collection Modules { get { return Children("Module", e => new S7Module(e)); } }
        public S7Collection Conns { get { return Children("Conn", e => new S7Conn(e)); } }
        public string IPAddress { get { return Text("IPAddress"); } }
        public string MACAddress { get { return Text("MACAddress"); } }
        public string RouterAddress { get { return Text("RouterAddress"); } }
        public string SubnetMask { get { return Text("SubnetMask"); } }

        public S7SubnetType SubnetTypeForModul
        {
            get { return Element.Attribute("SubnetTypeForModul") == null ? S7SubnetType.NONE : Kind<S7SubnetType>("SubnetTypeForModul"); }
        }

        /// <summary>
        /// The subsystem of the station whose Index the module's SubSystem attribute names, or null.
        /// </summary>
        public IS7SubSystem SubSystem
        {
            get
            {
                XElement subsystem = Element.Ancestors("Station").Elements("SubSystem").FirstOrDefault(s => (string)s.Attribute("Index") == Text("SubSystem"));
                return subsystem == null ? null : new S7SubSystem(subsystem);
            }
        }

        public int GetFirstAttribute(out string name, out object value)
        {
            return NextAttribute(true, out name, out value);
        }

        public int GetNextAttribute(out string name, out object value)
        {
            return NextAttribute(false, out name, out value);
        }

        public int GetFirstParameter(out string name, out string value, out ModuleIoFlags_t flags, out int index)
        {
            return NextParameter(true, out name, out value, out flags, out index);
        }

        public int GetNextParameter(out string name, out string value, out ModuleIoFlags_t flags, out int index)
        {
            return NextParameter(false, out name, out value, out flags, out index);
        }

        private int NextParameter(bool first, out string name, out string value, out ModuleIoFlags_t flags, out int index)
        {
            XElement parameter = Step("Parameter", first);
            flags = default(ModuleIoFlags_t);
            index = parameter == null ? -1 : parameter.ElementsBeforeSelf("Parameter").Count();
            name = parameter == null ? "" : (string)parameter.Attribute("Name");
            value = parameter == null ? "" : (string)parameter.Attribute("Value");
            return parameter == null ? 0 : 1;
        }
    }

    public interface IS7Conn
    {
        string Name { get; }
        string ID { get; }
        S7ConnType Type { get; }
        int GetFirstAttribute(out string name, out object value);
        int GetNextAttribute(out string name, out object value);
    }

    public class S7Conn : S7Node, IS7Conn
    {
        internal S7Conn(XElement element) : base(element) { }

        public string ID { get { return Text("ID"); } }
        public S7ConnType Type { get { return Kind<S7ConnType>("Type"); } }

        public int GetFirstAttribute(out string name, out object value)
        {
            return NextAttribute(true, out name, out value);
        }

        public int GetNextAttribute(out string name, out object value)
        {
            return NextAttribute(false, out name, out value);
        }
    }
}
