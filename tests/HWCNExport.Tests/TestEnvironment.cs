using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Siemens.Simit.SimitESConvertXMLHandler;
using Xunit;

// Log.Basic and the registry are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HWCNExport.Tests
{
    /// <summary>
    /// Set up once, before the library reads any of it: Mono's registry in a folder of its own
    /// (the engineering software's GSD folder, the virtual controllers' data folder) and the
    /// stand-in's project file.
    /// </summary>
    static class TestEnvironment
    {
        public static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        static readonly string temp = Path.Combine(Path.GetTempPath(), "HWCNExport.Tests." + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(temp, "registry"));
            Environment.SetEnvironmentVariable("ES_PROJECTS_FILE", Path.Combine(Data, "projects.xml"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Siemens\AUTSW\STEP7"))
                key.SetValue("Path", Path.Combine(Data, "gsd"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Siemens\SIMIT VC\9.0"))
                key.SetValue("Data", Path.Combine(Data, "vcdata"));
        }

        public static void Ready() { }

        public static string NewFolder()
        {
            string folder = Path.Combine(temp, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string NewFile(string name)
        {
            return Path.Combine(NewFolder(), name);
        }

        /// <summary>
        /// The shipped raw XML, after one replacement, with THIS_HOST set to this machine's name.
        /// </summary>
        public static string Raw(string from = "THIS_HOST", string to = "THIS_HOST")
        {
            string file = NewFile("raw.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Data, "raw.xml")).Replace(from, to).Replace("THIS_HOST", System.Net.Dns.GetHostName()));
            return file;
        }

        public static string Attr(XMLObject o, string name)
        {
            string value;
            o.GetAttribute(name, out value);
            return value;
        }

        /// <summary>
        /// The first object of that type and Name anywhere below root.
        /// </summary>
        public static XMLObject Find(XMLObject root, string type, string name)
        {
            return Find(root, o => o.Type == type && Attr(o, "Name") == name);
        }

        public static XMLObject Find(XMLObject root, Func<XMLObject, bool> match)
        {
            foreach (XMLObject child in root.Objects)
            {
                XMLObject found = match(child) ? child : Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static XMLObject[] Children(XMLObject parent, string type)
        {
            return parent.Objects.Where(o => o.Type == type).ToArray();
        }
    }
}
