/*
 * Reads the s7extref\s7envref.xml file under the given path and returns one S7Project object,
 * holding Name and Path attributes, for each env entry whose obj_type matches the S7 project code.
 * A missing file gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Siemens.Simit.SimitESConvertXMLHandler;
using System.IO;

namespace Siemens.Simit.SimitESConvert
{
    class MultiProjectFileHandler
    {

        public static List<XMLObject> GetProjectsForMultiProject(string name, string path)
        {
            List<XMLObject> projList = new List<XMLObject>();
            string ExternRefPath = path+ "\\s7extref\\s7envref.xml";
            if (!File.Exists(ExternRefPath))
                return projList;

            XDocument doc = XDocument.Load(ExternRefPath);

            foreach (XElement node in doc.Root.Elements("env"))
            {
                // Path keeps only the folder part of local_path, not the file name; an env entry
                // lacking local_path, obj_type or env_name throws here.
                string projpath = Path.GetDirectoryName(node.Attribute("local_path").Value);
                string projtype = node.Attribute("obj_type").Value;
                string projname = node.Attribute("env_name").Value;
                // 1122305 is the obj_type for S7-Projects
                if (projtype.Equals("1122305"))
                {
                     XMLObject proj = new XMLObject("S7Project");
                     proj.AddAttribute("Name", projname);
                     proj.AddAttribute("Path", projpath);
                     projList.Add(proj);
                }
            }
            return projList;
        }


    }
}
