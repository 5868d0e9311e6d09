/*
 * Reads and writes configuration files as nested OBJECT and ATTRIBUTE elements under a
 * CONFIGURATION root, with an inline DTD. XMLHandler owns the in-memory root, an XMLObject of type
 * CONFIGURATION whose children are VCCONFIGURATION, SUCONFIGURATION and HWCONFIGURATION objects.
 * ReadFrom fills that root from the file and WriteTo writes it back. Each XMLObject holds
 * attributes keyed by name and an ordered list of child objects, and it reads its own subtree from
 * the shared XmlTextReader. XMLAttribute stores an int, bool or string value and writes the
 * matching Type attribute, so these three types round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using Siemens.Simit.Logging;
using Siemens.Simit.SimitESConvert;

namespace Siemens.Simit.SimitESConvertXMLHandler
{
    public class XMLHandler
    {
        /// <summary>
        /// Written as the FormatVersion attribute of every file and returned by GetVersion.
        /// </summary>
        private const string XMLVersion = "V0.94";
        private const int XMLMajorVersion = 0;
        private const int XMLMinorVersion = 94;
        /// <summary>
        /// Static and shared by all instances; it holds the DTD text only while WriteTo runs.
        /// </summary>
        public static string dtd = "\n";
        /// <summary>
        /// Used by CleanInvalidXmlChars to strip characters that are not allowed in XML before
        /// string values are written. Characters above U+FFFF are kept as surrogate pairs; a lone
        /// surrogate is stripped.
        /// </summary>
        private static string invalidXmlCharsPattern = "[^\\x09\\x0A\\x0D\\x20-\\uD7FF\\uE000-\\uFFFD\\uD800-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]";
        private string filename;
        /// <summary>
        /// Root of everything read or to be written. Its attributes hold the root-level ATTRIBUTE
        /// elements read by ReadFrom.
        /// </summary>
        private XMLObject configuration = new XMLObject("CONFIGURATION");

        /// <summary>
        /// Rebuilds the DTD in the static field. WriteTo calls it before each write because it
        /// resets the field afterwards.
        /// </summary>
        private static void CreateDTD()
        {
            dtd = "\n";
            dtd += "<!ELEMENT CONFIGURATION (ATTRIBUTE*,OBJECT*)>\n";
            dtd += "<!ELEMENT OBJECT (ATTRIBUTE*,OBJECT*)>\n";
            dtd += "<!ATTLIST OBJECT\n";
            dtd += "        Type CDATA #REQUIRED>\n";
            dtd += "<!ELEMENT ATTRIBUTE (#PCDATA)>\n";
            dtd += "<!ATTLIST ATTRIBUTE\n";
            dtd += "        Name CDATA #REQUIRED\n";
            dtd += "        Type CDATA #REQUIRED>\n";
            // Every line break becomes CRLF, whatever line endings the text above had.
            dtd = dtd.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        }

        public string FileName
        {
            get
            {
                return filename;
            }

            set
            {
                this.filename = value;
            }
        }

        public XMLObject Configuration
        {
            get { return configuration; }
        }

        /// <summary>
        /// Returns a new list on each call, with all matching children in order; adding to it does
        /// not change the configuration.
        /// </summary>
        public List<XMLObject> HWConfiguration
        {
            get
            {
                List<XMLObject> r = new List<XMLObject>();
                foreach (XMLObject xobi in this.configuration.Objects)
                {
                    if (xobi.Type.Equals("HWCONFIGURATION"))
                        r.Add(xobi);
                }
                return r;
            }
        }
        public XMLObject VCConfiguration
        {
            get
            {
                foreach (XMLObject xobi in this.configuration.Objects)
                {
                    if (xobi.Type.Equals("VCCONFIGURATION"))
                        return xobi;
                }
                return null;
            }
            set
            {
                // Null is ignored. Otherwise every existing VCCONFIGURATION child is removed and
                // the new one is appended at the end.
                if (value != null)
                {
                    // Replace
                    List<XMLObject> rm = new List<XMLObject>();
                    foreach (XMLObject xobi in this.configuration.Objects)
                    {
                        if (xobi.Type.Equals("VCCONFIGURATION"))
                            rm.Add(xobi);
                    }
                    foreach (XMLObject xobi in rm)
                        this.configuration.Objects.Remove(xobi);
                    this.configuration.Objects.Add(value);
                }
            }
        }
        public XMLObject SUConfiguration
        {
            get
            {
                foreach (XMLObject xobi in this.configuration.Objects)
                {
                    if (xobi.Type.Equals("SUCONFIGURATION"))
                        return xobi;
                }
                return null;
            }
        }

        public XMLHandler(String filename, bool read, bool readVCConfigurationOnly)
        {
            this.filename = filename;
            // The file is read only if it exists and read is true. A missing file is logged only
            // when reading was asked for, and the handler then starts empty.
            if (File.Exists(filename))
            {
                if (read)
                    ReadFrom(readVCConfigurationOnly);
            }
            else
            {
                if (read)
                    Log.Basic.Verb("XMLFile does not exist: {0}", filename, false);
            }
        }
        public XMLHandler(String filename) : this(filename, true, false) { }
        public XMLHandler(String filename, bool read) : this(filename, read, false) { }

        private bool ReadFrom(bool readVCConfigurationOnly)
        {
            XmlTextReader r = new XmlTextReader(this.FileName);
            try
            {
                // Keeps the reader from fetching external resources the file refers to.
                r.XmlResolver = null;
                // Moves to the root element, so the loop below walks the root's children and their
                // content.
                r.MoveToContent();
                while (r.Read())
                {
                    // Self-closing elements are skipped entirely, so an OBJECT or ATTRIBUTE with
                    // no content is not read.
                    if (!r.IsEmptyElement)
                    {
                        switch (r.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (r.Name.ToUpper().Equals("OBJECT"))
                                {
                                    String type = r.GetAttribute("Type");
                                    if (readVCConfigurationOnly)
                                    {
                                        // When only the VC configuration is wanted, sibling OBJECTs
                                        // are skipped until the VCCONFIGURATION is found. If it is not
                                        // found, GetAttribute returns null and no object is read.
                                        while (type != null && !type.ToUpper().Equals("VCCONFIGURATION"))
                                        {
                                            r.ReadToNextSibling("OBJECT");
                                            type = r.GetAttribute("Type");
                                        }
                                        if (type == null)
                                            break;
                                    }
                                    // The XMLObject constructor reads on to this OBJECT's own end
                                    // tag, so this loop continues after it.
                                    XMLObject xobi = new XMLObject(r, type);
                                    this.configuration.AddObject(xobi);
                                    // Once the VC configuration is read, the rest of the file is
                                    // left unread.
                                    if (readVCConfigurationOnly && type != null && type.ToUpper().Equals("VCCONFIGURATION"))
                                    {
                                        // Found and finished
                                        r.Close();
                                        r = null;
                                        return true;
                                    }
                                }
                                else if (r.Name.ToUpper().Equals("ATTRIBUTE"))
                                {
                                    String type = "";
                                    String name = "";
                                    if (r.MoveToAttribute("Name"))
                                        name = r.GetAttribute("Name");
                                    if (r.MoveToAttribute("Type"))
                                        type = r.GetAttribute("Type");
                                    XMLAttribute x = new XMLAttribute(r, type, name);
                                    // Root-level attributes such as FormatVersion, Tool and
                                    // Created land on the configuration; AddAttribute replaces an
                                    // earlier one of the same name.
                                    this.configuration.AddAttribute(x.name, x.value);
                                }
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
                r.Close();
                r = null;
                return true;
            }
            finally
            {
                // The file is closed also when reading throws.
                if (r != null)
                    r.Close();
            }
        }

        public bool WriteTo(String ToolName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.NewLineHandling = System.Xml.NewLineHandling.None;
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            // Creates the file at FileName, or overwrites it if it exists.
            XmlWriter w = XmlWriter.Create(this.filename, settings);
            try
            {
                CreateDTD();
                // The DTD goes inline as the internal subset of the document type declaration.
                w.WriteDocType("CONFIGURATION", null, null, dtd);
                // Remove dtd for next output
                dtd = "\n";
                w.WriteStartElement("CONFIGURATION");
                // Add Obligatory Attributes
                w.WriteStartElement("ATTRIBUTE");
                w.WriteAttributeString("Name", "FormatVersion");
                w.WriteAttributeString("Type", "string");
                w.WriteValue(XMLHandler.XMLVersion);
                w.WriteEndElement();
                w.WriteStartElement("ATTRIBUTE");
                w.WriteAttributeString("Name", "Tool");
                w.WriteAttributeString("Type", "string");
                w.WriteValue(ToolName);
                w.WriteEndElement();
                w.WriteStartElement("ATTRIBUTE");
                w.WriteAttributeString("Name", "Created");
                w.WriteAttributeString("Type", "string");
                // Uses the current culture's date and time format.
                w.WriteValue(DateTime.Now.ToString());
                w.WriteEndElement();
                // Only the first VCCONFIGURATION and SUCONFIGURATION are written, followed by
                // every HWCONFIGURATION. Other child types and the root's own attributes are not
                // written.
                if (this.VCConfiguration != null) // VC Configuration
                    this.VCConfiguration.WriteXMLObject(w);
                if (this.SUConfiguration != null) // SU Configuration
                    this.SUConfiguration.WriteXMLObject(w);
                foreach (XMLObject x in this.HWConfiguration) // HW Configuration
                    x.WriteXMLObject(w);

                w.WriteEndElement();
                w.Flush();
                w.Close();
                w = null;
                return true;
            }
            finally
            {
                // The file is closed also when writing throws.
                if (w != null)
                    w.Close();
            }
        }

        public static string GetVersion()
        {
            return XMLVersion;
        }

        public static bool findStation(String station, String project, String projectpath, XMLObject xobi, out XMLObject stat, out XMLObject proj)
        {
            proj = null;
            stat = null;

            // If the project is found but no station matches, false is returned with proj still
            // set to that configuration.
            if (findHWConfiguration(project, projectpath, xobi, out proj))
                foreach (XMLObject s in proj.Objects)
                    if (s.Type.Equals("HWStation"))
                    {
                        String tmp = "";
                        s.GetAttribute("Name", out tmp);
                        // Compares the Name attribute exactly and case-sensitively; a station
                        // without Name compares as an empty string.
                        if (station.Equals(tmp))
                        {
                            stat = s;
                            return true;
                        }
                    }
            return false;
        }

        public static bool findHWConfiguration(String project, String projectpath, XMLObject xobi, out XMLObject proj)
        {
            proj = null;
            // Recursion descends only through CONFIGURATION objects, so an HWCONFIGURATION nested
            // in any other type is not found. The first match in document order wins.
            if (xobi.Type.Equals("CONFIGURATION"))
            {
                foreach (XMLObject o in xobi.Objects)
                    if (findHWConfiguration(project, projectpath, o, out proj))
                        return true;
            }
            if (xobi.Type.Equals("HWCONFIGURATION"))
            {
                String tmpProject = "";
                String tmpPath = "";
                xobi.GetAttribute("ProjectName", out tmpProject);
                xobi.GetAttribute("ProjectPath", out tmpPath);
                // Both name and path must match exactly; a missing attribute compares as an empty
                // string.
                if (project.Equals(tmpProject) && projectpath.Equals(tmpPath))
                {
                    proj = xobi;
                    return true;
                }
            }
            return false;
        }

        public static String CleanInvalidXmlChars(String text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            return System.Text.RegularExpressions.Regex.Replace(text, XMLHandler.invalidXmlCharsPattern, "");
        }
    }

    public class XMLObject
    {
        private string type = "";
        /// <summary>
        /// Keyed by attribute name, so one object holds at most one attribute per name.
        /// </summary>
        private Dictionary<string, XMLAttribute> attribute = new Dictionary<string, XMLAttribute>();
        private List<XMLObject> objects = new List<XMLObject>();

        public XMLObject(XmlTextReader reader, String type)
        {
            // An OBJECT without a Type attribute gets an empty type, as a new object has.
            this.type = type ?? "";

            // Reading stops at the first end tag met at this level, which is this OBJECT's own,
            // because nested objects and attributes consume their end tags themselves.
            while (reader.Read())
            {
                if (!reader.IsEmptyElement)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.ToUpper().Equals("OBJECT"))
                            {
                                String t = reader.GetAttribute("Type");
                                XMLObject xobi = new XMLObject(reader, t);
                                this.objects.Add(xobi);
                            }
                            else if (reader.Name.ToUpper().Equals("ATTRIBUTE"))
                            {
                                // Read the attribute/value pair and add it to the Attributes collection
                                // The key for the Attributes collection is the Name
                                String attrType = "";
                                String name = "";
                                if (reader.MoveToAttribute("Name"))
                                    name = reader.GetAttribute("Name");
                                if (reader.MoveToAttribute("Type"))
                                    attrType = reader.GetAttribute("Type");
                                XMLAttribute xa = new XMLAttribute(reader, attrType, name);
                                // Dictionary.Add throws ArgumentException when an OBJECT repeats
                                // an attribute name, unlike AddAttribute, which replaces the
                                // earlier attribute.
                                this.attribute.Add(xa.name, xa);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }

        public XMLObject(String type)
        {
            this.type = type;
        }

        /// <summary>
        /// Deep copy of the tree: new objects and attributes are created, and each attribute value
        /// is reused as it is.
        /// </summary>
        public XMLObject(XMLObject xobi)
        {
            this.Type = xobi.Type;

            foreach (XMLAttribute xa in xobi.Attribute.Values)
                this.AddAttribute(xa.name, xa.value);

            foreach (XMLObject xo in xobi.Objects)
                this.AddObject(new XMLObject(xo));
        }

        public bool GetAttribute(String name, out String value)
        {
            value = "";
            if (attribute.Keys.Contains(name))
            {
                // Any stored type is turned into text: an int 5 gives "5" and a bool true gives
                // "True".
                value = attribute[name].value.ToString();
                return true;
            }
            return false;
        }

        public bool GetAttribute(String name, out bool value)
        {
            value = false;
            // Succeeds only when the stored value is a bool; a string "true" from a string-typed
            // attribute fails.
            if (attribute.Keys.Contains(name) && attribute[name].value is bool)
            {
                value = (bool)attribute[name].value;
                return true;
            }
            return false;
        }

        public bool GetAttribute(String name, out int value)
        {
            value = 0;
            if (attribute.Keys.Contains(name))
            {
                if (attribute[name].value is int)
                {
                    value = (int)attribute[name].value;
                    return true;
                }
                else
                    return true;
            }
            return false;
        }

        public bool AddAttribute(String name, Object value)
        {
            bool isNew = true;
            // Returns true for a new name and false when an existing attribute was replaced.
            if (attribute.Keys.Contains(name))
            {
                attribute.Remove(name);
                isNew = false;
            }
            attribute.Add(name, new XMLAttribute(name, value));
            return isNew;
        }

        public bool AddObject(XMLObject xobi)
        {
            // A null object is ignored and still reported as success.
            if (xobi == null)
                return true;
            this.objects.Add(xobi);
            return true;
        }

        public bool WriteXMLObject(XmlWriter w)
        {
            // An object with no attributes and no children is not written at all, so it does not
            // survive a write and read.
            if ((this.attribute.Count > 0) || (this.objects.Count > 0))
            {

                w.WriteStartElement("OBJECT");
                w.WriteAttributeString("Type", this.type);
                foreach (XMLAttribute a in this.attribute.Values)
                    a.WriteXMLAttribute(w);
                foreach (XMLObject o in this.objects)
                    o.WriteXMLObject(w);
                w.WriteEndElement();
            }
            return true;
        }
                
        public String Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public Dictionary<string, XMLAttribute> Attribute
        {
            get { return this.attribute; }
        }

        public List<XMLObject> Objects
        {
            get { return this.objects; }
        }
    }

    public class XMLAttribute
    {
        public string name = "";
        public object value = "";

        public XMLAttribute(String name, Object value)
        {
            this.name = name;
            this.value = value;
        }

        public XMLAttribute(XmlTextReader reader, String type, String name)
        {
            this.name = name;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                        // Type names are case-insensitive. For bool, only the text "true" in any
                        // letter case gives true and anything else gives false. For int,
                        // Int32.Parse throws FormatException on non-numeric text. An ATTRIBUTE
                        // with no text keeps the empty-string default.
                        if (type.ToLower().Equals("bool"))
                            value = reader.Value.ToLower().Equals("true");
                        else if (type.ToLower().Equals("int"))
                            value = Int32.Parse(reader.Value);
                        else
                            value = reader.Value;
                        break;
                    // Returns after the ATTRIBUTE's end tag, leaving the reader there for the
                    // caller's loop.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public bool WriteXMLAttribute(XmlWriter w)
        {
            w.WriteStartElement("ATTRIBUTE");
            w.WriteAttributeString("Name", name);
            // The Type written matches how the reader parses the value back. Any other value type,
            // such as double, is labelled string and reads back as a string.
            if (value is Int32)
                w.WriteAttributeString("Type", "int");
            else if (value is bool)
                w.WriteAttributeString("Type", "bool");
            else
                w.WriteAttributeString("Type", "string");

            // Only string values are cleaned of characters not allowed in XML; int and bool values
            // are written as they are.
            if (value is string)
                w.WriteValue(XMLHandler.CleanInvalidXmlChars(value.ToString()));
            else
                w.WriteValue(value);

            w.WriteEndElement();
            return true;
        }
    }

    class XMLValidator
    {
        public static void Read(string file)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.DTD;
            settings.ConformanceLevel = ConformanceLevel.Auto;
            settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
        }

        // Display any warnings or errors.
        private static void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            Console.WriteLine("***************************************************************************************************");
            Console.WriteLine("Validation Error: {0}", args.Message);
        }
    }
}
