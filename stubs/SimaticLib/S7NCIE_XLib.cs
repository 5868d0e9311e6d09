// Stand-in for the engineering software's COM type library S7NCIE_XLib: the structured 4-way and
// 2-way redundancy values of a connection attribute, served from an NHC4Way or NHC2Way element
// of the projects file (see SimaticLib.cs); each field is an attribute of that element.
using System.Xml.Linq;
using SimaticLib;

namespace S7NCIE_XLib
{
    public interface IS7NHC4Way
    {
        string NUMBER_OF_WAYS { get; }
        string REDUNDAND_REMOTE_RACK { get; }
        string REDUNDAND_REMOTE_SLOT { get; }
        string LOCAL_INTERFACE_ADDRESS1 { get; }
        string LOCAL_INTERFACE_ADDRESS2 { get; }
        string LOCAL_INTERFACE_ADDRESS3 { get; }
        string LOCAL_INTERFACE_ADDRESS4 { get; }
        string LOCAL_INTERFACE_MODULE_WAY1 { get; }
        string LOCAL_INTERFACE_MODULE_WAY2 { get; }
        string LOCAL_INTERFACE_MODULE_WAY3 { get; }
        string LOCAL_INTERFACE_MODULE_WAY4 { get; }
        string REMOTE_INTERFACE_ADDRESS1 { get; }
        string REMOTE_INTERFACE_ADDRESS2 { get; }
        string REMOTE_INTERFACE_ADDRESS3 { get; }
        string REMOTE_INTERFACE_ADDRESS4 { get; }
        string REMOTE_INTERFACE_MODULE_WAY1 { get; }
        string REMOTE_INTERFACE_MODULE_WAY2 { get; }
        string REMOTE_INTERFACE_MODULE_WAY3 { get; }
        string REMOTE_INTERFACE_MODULE_WAY4 { get; }
    }

    public interface IS7NHC2Way
    {
        string NUMBER_OF_WAYS { get; }
        string REDUNDAND_REMOTE_RACK { get; }
        string REDUNDAND_REMOTE_SLOT { get; }
        string LOCAL_INTERFACE_ADDRESS1 { get; }
        string LOCAL_INTERFACE_ADDRESS2 { get; }
        string LOCAL_INTERFACE_MODULE_WAY1 { get; }
        string LOCAL_INTERFACE_MODULE_WAY2 { get; }
        string REMOTE_INTERFACE_ADDRESS1 { get; }
        string REMOTE_INTERFACE_ADDRESS2 { get; }
        string REMOTE_INTERFACE_MODULE_WAY1 { get; }
        string REMOTE_INTERFACE_MODULE_WAY2 { get; }
    }

    /// <summary>
    /// The fields both kinds share; the two kinds stay separate types, as the caller expands each.
    /// </summary>
    public abstract class S7NHCWay : S7Node
    {
        internal S7NHCWay(XElement element) : base(element) { }

        public string NUMBER_OF_WAYS { get { return Text("NUMBER_OF_WAYS"); } }
        public string REDUNDAND_REMOTE_RACK { get { return Text("REDUNDAND_REMOTE_RACK"); } }
        public string REDUNDAND_REMOTE_SLOT { get { return Text("REDUNDAND_REMOTE_SLOT"); } }
        public string LOCAL_INTERFACE_ADDRESS1 { get { return Text("LOCAL_INTERFACE_ADDRESS1"); } }
        public string LOCAL_INTERFACE_ADDRESS2 { get { return Text("LOCAL_INTERFACE_ADDRESS2"); } }
        public string LOCAL_INTERFACE_MODULE_WAY1 { get { return Text("LOCAL_INTERFACE_MODULE_WAY1"); } }
        public string LOCAL_INTERFACE_MODULE_WAY2 { get { return Text("LOCAL_INTERFACE_MODULE_WAY2"); } }
        public string REMOTE_INTERFACE_ADDRESS1 { get { return Text("REMOTE_INTERFACE_ADDRESS1"); } }
        public string REMOTE_INTERFACE_ADDRESS2 { get { return Text("REMOTE_INTERFACE_ADDRESS2"); } }
        public string REMOTE_INTERFACE_MODULE_WAY1 { get { return Text("REMOTE_INTERFACE_MODULE_WAY1"); } }
        public string REMOTE_INTERFACE_MODULE_WAY2 { get { return Text("REMOTE_INTERFACE_MODULE_WAY2"); } }
    }

    public class S7NHC2Way : S7NHCWay, IS7NHC2Way
    {
        internal S7NHC2Way(XElement element) : base(element) { }
    }

    public class S7NHC4Way : S7NHCWay, IS7NHC4Way
    {
        internal S7NHC4Way(XElement element) : base(element) { }

        public string LOCAL_INTERFACE_ADDRESS3 { get { return Text("LOCAL_INTERFACE_ADDRESS3"); } }
        public string LOCAL_INTERFACE_ADDRESS4 { get { return Text("LOCAL_INTERFACE_ADDRESS4"); } }
        public string LOCAL_INTERFACE_MODULE_WAY3 { get { return Text("LOCAL_INTERFACE_MODULE_WAY3"); } }
        public string LOCAL_INTERFACE_MODULE_WAY4 { get { return Text("LOCAL_INTERFACE_MODULE_WAY4"); } }
        public string REMOTE_INTERFACE_ADDRESS3 { get { return Text("REMOTE_INTERFACE_ADDRESS3"); } }
        public string REMOTE_INTERFACE_ADDRESS4 { get { return Text("REMOTE_INTERFACE_ADDRESS4"); } }
        public string REMOTE_INTERFACE_MODULE_WAY3 { get { return Text("REMOTE_INTERFACE_MODULE_WAY3"); } }
        public string REMOTE_INTERFACE_MODULE_WAY4 { get { return Text("REMOTE_INTERFACE_MODULE_WAY4"); } }
    }
}
