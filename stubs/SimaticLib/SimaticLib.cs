// Stand-in for the engineering software's COM type library SimaticLib. It is not the real API:
// it serves the projects held in the XML file named by the environment variable
// ES_PROJECTS_FILE, with only the members that COMAccessHandler uses. Each element and attribute
// of that file is named after the member it serves (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using S7HCOM_XLib;
using S7NCIE_XLib;

namespace SimaticLib
{
    public interface ISimatic4
    {
        S7Collection Projects { get; }
        int AutomaticSave { get; set; }
        bool UnattendedServerMode { get; set; }
    }

    /// <summary>
    /// The root object. Without a projects file it throws, as creating the COM object does where
    /// the engineering software is not installed.
    /// </summary>
    public class SimaticClass : ISimatic4
    {
        private readonly XElement root;

        public SimaticClass()
        {
            string file = Environment.GetEnvironmentVariable("ES_PROJECTS_FILE");
            if (String.IsNullOrEmpty(file) || !File.Exists(file))
                throw new COMException("Class not registered (ES_PROJECTS_FILE names no projects file)");
            root = XDocument.Load(file).Root;
        }

        public S7Collection Projects
        {
            get { return new S7Collection(root.Elements("Project").Select(e => new S7Project(e))); }
        }

        public int AutomaticSave { get; set; }
        public bool UnattendedServerMode { get; set; }
    }

    /// <summary>
    /// Base of every object served from the projects file: one XML element.
    /// </summary>
    public abstract class S7Node
    {
        internal readonly XElement Element;
        private readonly Dictionary<string, int> cursors = new Dictionary<string, int>();

        internal S7Node(XElement element)
        {
            Element = element;
        }

        public string Name
        {
            get { return Text("Name"); }
        }

        internal string Text(string name)
        {
            XAttribute attribute = Element.Attribute(name);
            return attribute == null ? "" : attribute.Value;
        }

        internal int Number(string name)
        {
            int number;
            Int32.TryParse(Text(name), out number);
            return number;
        }

        internal T Kind<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), Text(name));
        }

        internal S7Collection Children(string name, Func<XElement, object> create)
        {
            return new S7Collection(Element.Elements(name).Select(create));
        }

        internal S7Addresses Addresses(string kind)
        {
            return new S7Addresses(Element.Elements(kind).Select(e => new S7Address(e)));
        }

        /// <summary>
        /// Walks the children of one kind in order; first starts again at the first child. Gives
        /// null at the end.
        /// </summary>
        internal XElement Step(string kind, bool first)
        {
            int next = 0;
            if (!first)
                cursors.TryGetValue(kind, out next);
            cursors[kind] = next + 1;
            return Element.Elements(kind).ElementAtOrDefault(next);
        }

        /// <summary>
        /// Delivers the next Attribute child: 1 while there is one, 0 at the end. A child holding
        /// an NHC4Way or NHC2Way element delivers that structured value.
        /// </summary>
        internal int NextAttribute(bool first, out string name, out object value)
        {
            XElement attribute = Step("Attribute", first);
            name = "";
            value = null;
            if (attribute == null)
                return 0;
            name = (string)attribute.Attribute("Name");
            if (attribute.Element("NHC4Way") != null)
                value = new S7NHC4Way(attribute.Element("NHC4Way"));
            else if (attribute.Element("NHC2Way") != null)
                value = new S7NHC2Way(attribute.Element("NHC2Way"));
            else
                value = (string)attribute.Attribute("Value");
            return 1;
        }
    }

    public class S7Collection : IEnumerable
    {
        private readonly List<object> items;

        internal S7Collection(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public enum S7ProjectType
    {
        S7Project,
        S7MultiProject
    }

    public interface IS7Project
    {
        string Name { get; }
        string LogPath { get; }
        S7ProjectType Type { get; }
        int CategoryFlag { get; }
        S7Collection Stations { get; }
        S7Collection Programs { get; }
    }

    public class S7Project : S7Node, IS7Project
    {
        internal S7Project(XElement element) : base(element) { }

        public string LogPath { get { return Text("LogPath"); } }
        public S7ProjectType Type { get { return Kind<S7ProjectType>("Type"); } }
        public int CategoryFlag { get { return Number("CategoryFlag"); } }
        public S7Collection Stations { get { return Children("Station", e => new S7Station(e)); } }
        public S7Collection Programs { get { return Children("Program", e => new S7Program(e)); } }
    }

    public enum S7StationType
    {
        S7300,
        S7400,
        S7400H,
        S7PC
    }

    public interface IS7Station5
    {
        string Name { get; }
        S7StationType Type { get; }
        IS7Racks Racks { get; }
        S7Collection SubSystems { get; }
        S7Collection Subnets { get; }
    }

    public class S7Station : S7Node, IS7Station5
    {
        internal S7Station(XElement element) : base(element) { }

        public S7StationType Type { get { return Kind<S7StationType>("Type"); } }
        public IS7Racks Racks { get { return new S7Racks(Element.Elements("Rack").Select(e => new S7Rack(e))); } }
        public S7Collection SubSystems { get { return Children("SubSystem", e => new S7SubSystem(e)); } }
        public S7Collection Subnets { get { return Children("Subnet", e => new S7Subnet(e)); } }
    }

    public interface IS7Racks : IEnumerable
    {
        int Count { get; }
    }

    public class S7Racks : S7Collection, IS7Racks
    {
        internal S7Racks(IEnumerable<object> racks) : base(racks) { }
    }

    public interface IS7Rack
    {
        string Name { get; }
        int Index { get; }
        S7Collection Modules { get; }
    }

    public class S7Rack : S7Node, IS7Rack
    {
        internal S7Rack(XElement element) : base(element) { }

        public int Index { get { return Number("Index"); } }
        public S7Collection Modules { get { return Children("Module", e => new S7Module(e)); } }
    }

    public interface IS7SubSystem
    {
        string Name { get; }
        int Index { get; }
        object get_Attribute(string name);
        S7Collection Slaves { get; }
    }

    public class S7SubSystem : S7Node, IS7SubSystem
    {
        internal S7SubSystem(XElement element) : base(element) { }

        public int Index { get { return Number("Index"); } }
        public S7Collection Slaves { get { return Children("Slave", e => new S7Slave(e)); } }

        /// <summary>
        /// The Value of the Attribute child with that name; an unknown name is a COM error.
        /// </summary>
        public object get_Attribute(string name)
        {
            XElement attribute = Element.Elements("Attribute").FirstOrDefault(a => (string)a.Attribute("Name") == name);
            if (attribute == null)
                throw new COMException("Unknown attribute " + name);
            return (string)attribute.Attribute("Value");
        }
    }

    public interface IS7Slave
    {
        string Name { get; }
        int Index { get; }
        string MLFB { get; }
        S7Addresses LocalInAddresses { get; }
        S7Collection Modules { get; }
    }

    public class S7Slave : S7Node, IS7Slave
    {
        internal S7Slave(XElement element) : base(element) { }

        public int Index { get { return Number("Index"); } }
        public string MLFB { get { return Text("MLFB"); } }
        public S7Addresses LocalInAddresses { get { return Addresses("LocalInAddress"); } }
        public S7Collection Modules { get { return Children("Module", e => new S7Module(e)); } }
    }

    public interface IS7Module
    {
        string Name { get; }
        int Index { get; }
        string MLFB { get; }
        string LogPath { get; }
        S7Addresses CpuInAddresses { get; }
        S7Addresses CpuOutAddresses { get; }
        S7Addresses LocalInAddresses { get; }
        S7Addresses LocalOutAddresses { get; }
        IS7SubSystem SubSystem { get; }
        S7Collection Modules { get; }
    }

    public class S7Addresses : S7Collection
    {
        internal S7Addresses(IEnumerable<object> addresses) : base(addresses) { }
    }

    public interface IS7Address
    {
        int LogicalAddress { get; }
        int SubAddress { get; }
        int Length { get; }
        int PartProcessImage { get; }
        int SMType { get; }
    }

    public class S7Address : S7Node, IS7Address
    {
        internal S7Address(XElement element) : base(element) { }

        public int LogicalAddress { get { return Number("LogicalAddress"); } }
        public int SubAddress { get { return Number("SubAddress"); } }
        public int Length { get { return Number("Length"); } }
        public int PartProcessImage { get { return Number("PartProcessImage"); } }
        public int SMType { get { return Number("SMType"); } }
    }

    public interface IS7Subnet
    {
        string Name { get; }
        int Index { get; }
        S7SubnetType Type { get; }
    }

    public class S7Subnet : S7Node, IS7Subnet
    {
        internal S7Subnet(XElement element) : base(element) { }

        public int Index { get { return Number("Index"); } }
        public S7SubnetType Type { get { return Kind<S7SubnetType>("Type"); } }
    }

    public interface IS7Program
    {
        string Name { get; }
        IS7SymbolTable SymbolTable { get; }
        object Module { get; }
    }

    public class S7Program : S7Node, IS7Program
    {
        internal S7Program(XElement element) : base(element) { }

        public IS7SymbolTable SymbolTable { get { return new S7SymbolTable(Element); } }

        /// <summary>
        /// The project's module whose LogPath the program's Module attribute names, or null.
        /// </summary>
        public object Module
        {
            get
            {
                XElement module = Element.Parent.Descendants("Module").FirstOrDefault(m => (string)m.Attribute("LogPath") == Text("Module"));
                return module == null ? null : new S7Module(module);
            }
        }
    }

    public interface IS7SymbolTable
    {
        void Export(string file);
    }

    public class S7SymbolTable : S7Node, IS7SymbolTable
    {
        internal S7SymbolTable(XElement program) : base(program) { }

        /// <summary>
        /// Writes the program's Symbol children as a symbol table export: one line per symbol of
        /// head (4), symbol (24), address (12), data type (10) and comment (80), space-padded, in
        /// code page 1252.
        /// </summary>
        public void Export(string file)
        {
            using (StreamWriter w = new StreamWriter(file, false, Encoding.GetEncoding(1252)))
            {
                foreach (XElement symbol in Element.Elements("Symbol"))
                {
                    w.WriteLine(Field("", 4) + Field((string)symbol.Attribute("Name"), 24) + Field((string)symbol.Attribute("Address"), 12)
                        + Field((string)symbol.Attribute("DataType"), 10) + Field((string)symbol.Attribute("Comment"), 80));
                }
            }
        }

        private static string Field(string value, int width)
        {
            return (value ?? "").PadRight(width).Substring(0, width);
        }
    }
}
