using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics.Contracts;
using Microsoft.Win32;
using System.Windows;
using System.Security;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace Siemens.Simit.SimitESConvert
{
    /// <summary>
    /// Kept out of renaming so that its public members stay reachable by name.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
    public class S7Handler
    {
        private static bool abort = false;
        public static bool IsStep7Installed
        {
            get
            {
                return COMAccessHandler.Instance == null ? false : COMAccessHandler.Instance.IsStep7Installed;
            }
        }
        /// <summary>
        /// Any assignment, even false, sets the abort flag here and on the COM handler; reading a
        /// project resets it.
        /// </summary>
        public static bool AbortAction
        {
            set
            {
                abort = true;
                COMAccessHandler.AbortAction = true;
            }
        }

        /// <summary>
        /// Command 1 exports one project, command 2 exports a multiproject, and any other value
        /// exports the project list. The list file is written only when it has entries. The method
        /// then waits for console input before returning.
        /// </summary>
        public static bool DoHiddenAction(int command, string project, string path, string targetfile)
        {
            XMLHandler xmlh = new XMLHandler(targetfile, false);
            switch (command)
            {
                case 1:
                    xmlh.Configuration.AddObject(
                        ReadS7ProjectFromES(project, path));
                    xmlh.WriteTo("ProjectTransfer");
                    break;
                case 2:
                    // An aborted read gives null, and no project is written.
                    foreach (XMLObject xo in ReadS7MultiProjectFromES(project, path) ?? new List<XMLObject>())
                        xmlh.Configuration.AddObject(xo);
                    xmlh.WriteTo("MultiProjectTransfer");
                    break;
                default:
                    XMLObject xobi = new XMLObject("HWCONFIGURATION");
                    foreach (XMLObject xo in ReadS7ProjectList())
                        xobi.AddObject(xo);
                    foreach (XMLObject xo in ReadS7MultiProjectList())
                        xobi.AddObject(xo);
                    xmlh.Configuration.AddObject(xobi);
                    if (xobi.Objects.Count > 0)
                        xmlh.WriteTo("ProjectListTransfer");
                    break;
            }
            Console.ReadLine();
            return true;

        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static List<XMLObject> ReadS7ProjectList()
        {
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
                return COMAccessHandler.Instance.S7ProjectList;
            return new List<XMLObject>();
        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static List<XMLObject> ReadS7MultiProjectList()
        {
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
                return COMAccessHandler.Instance.S7MultiProjectList;
            return new List<XMLObject>();
        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static XMLObject ReadS7ProjectFromES(string name, string path)
        {
            // Without the engineering software, returns an HWCONFIGURATION holding only the
            // project name and path.
            XMLObject re = null;
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
            {
                COMAccessHandler.Instance.S7ProjectName = name;
                COMAccessHandler.Instance.S7ProjectPath = path;

                re = COMAccessHandler.Instance.S7Project;
            }
            else
            {
                re = new XMLObject("HWCONFIGURATION");
                re.AddAttribute("ProjectName", name);
                re.AddAttribute("ProjectPath", path);
            }
            // After an abort the flag is reset and null is returned, which AddObject ignores.
            if (abort)
            {
                abort = false;
                return null;
            }
            return re;
        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static List<XMLObject> ReadS7MultiProjectFromES(string name, string path)
        {
            List<XMLObject> re = new List<XMLObject>();
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
            {
                foreach (XMLObject xo in MultiProjectFileHandler.GetProjectsForMultiProject(name, path))
                {
                    // After an abort the remaining projects are skipped, and the method returns
                    // null below. The COM handler's flag, which no skipped read clears, is cleared
                    // there too.
                    if (abort)
                        continue;
                    String p = "";
                    String pp = "";
                    // Entries need both a Name and a Path to be read; any others are skipped
                    // silently.
                    if (xo.GetAttribute("Name", out pp) && xo.GetAttribute("Path", out p))
                    {
                        COMAccessHandler.Instance.S7ProjectName = pp;
                        COMAccessHandler.Instance.S7ProjectPath = p;

                        XMLObject tmp = COMAccessHandler.Instance.S7Project;
                        if (tmp != null)
                            re.Add(tmp);
                    }
                }
            }
            else
            {
                XMLObject tmp = new XMLObject("HWCONFIGURATION");
                tmp.AddAttribute("ProjectName", name);
                tmp.AddAttribute("ProjectPath", path);
                re.Add(tmp);
            }
            if (abort)
            {
                abort = false;
                COMAccessHandler.AbortAction = false;
                return null;
            }
            return re;
        }

    }
}
