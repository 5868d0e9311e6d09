/*
 * Exports engineering-project data to an XML file through the shared COMAccessHandler instance.
 * DoHiddenAction picks by command number whether one project, one multi-project or the list of all
 * known projects is read. It adds the result under the XMLHandler's CONFIGURATION root and writes
 * the file. When COMAccessHandler.Instance is null or reports IsStep7Installed as false, the
 * readers return empty lists or placeholder HWCONFIGURATION objects holding just the requested
 * name and path. The static abort flag, raised through AbortAction, is checked once a read
 * finishes, and the reader that sees it clears it and returns null.
 */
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
    [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
    public class S7Handler
    {
        /// <summary>
        /// Shared by all callers; set only by AbortAction and cleared again by the reader that
        /// returns null because of it.
        /// </summary>
        private static bool abort = false;
        public static bool IsStep7Installed
        {
            get
            {
                // A null COMAccessHandler instance counts as not installed.
                return COMAccessHandler.Instance == null ? false : COMAccessHandler.Instance.IsStep7Installed;
            }
        }
        public static bool AbortAction
        {
            set
            {
                // Both flags are raised; within this class only ReadS7MultiProjectFromES clears
                // COMAccessHandler's flag again.
                abort = true;
                COMAccessHandler.AbortAction = true;
            }
        }

        public static bool DoHiddenAction(int command, string project, string path, string targetfile)
        {
            // read is false, so an existing target file is not loaded and WriteTo replaces it with
            // only what is added here.
            XMLHandler xmlh = new XMLHandler(targetfile, false);
            switch (command)
            {
                // Command 1 reads one project. If the read was aborted, AddObject ignores the
                // null, and the file is still written with only its header attributes.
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
                // Any command other than 1 and 2, for example 0, lists all projects and
                // multi-projects as children of one HWCONFIGURATION object; the file is written
                // only if that list is not empty.
                default:
                    XMLObject projectList = new XMLObject("HWCONFIGURATION");
                    foreach (XMLObject xo in ReadS7ProjectList())
                        projectList.AddObject(xo);
                    foreach (XMLObject xo in ReadS7MultiProjectList())
                        projectList.AddObject(xo);
                    xmlh.Configuration.AddObject(projectList);
                    if (projectList.Objects.Count > 0)
                        xmlh.WriteTo("ProjectListTransfer");
                    break;
            }
            // Blocks until a line is read from standard input before returning; the return value
            // is true on every path.
            Console.ReadLine();
            return true;

        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static List<XMLObject> ReadS7ProjectList()
        {
            // Without an installation an empty list is returned, so callers can enumerate the
            // result without a null check.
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
            XMLObject result = null;
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
            {
                // The name and path stay set on the shared COMAccessHandler instance after this
                // call returns.
                COMAccessHandler.Instance.S7ProjectName = name;
                COMAccessHandler.Instance.S7ProjectPath = path;

                result = COMAccessHandler.Instance.S7Project;
            }
            else
            {
                // Placeholder with just the project name and path, the two attributes
                // XMLHandler.findHWConfiguration matches on.
                result = new XMLObject("HWCONFIGURATION");
                result.AddAttribute("ProjectName", name);
                result.AddAttribute("ProjectPath", path);
            }
            // The abort is checked only after the read has finished. The result is dropped and the
            // flag reset, so the next call runs normally.
            if (abort)
            {
                abort = false;
                return null;
            }
            return result;
        }

        [Obfuscation(Feature = "renaming", Exclude = true, StripAfterObfuscation = false)]
        public static List<XMLObject> ReadS7MultiProjectFromES(string name, string path)
        {
            List<XMLObject> result = new List<XMLObject>();
            if (COMAccessHandler.Instance != null && COMAccessHandler.Instance.IsStep7Installed)
            {
                // Each entry must carry both Name and Path attributes. Entries missing either, and
                // projects read as null, are left out of the result.
                foreach (XMLObject xo in MultiProjectFileHandler.GetProjectsForMultiProject(name, path))
                {
                    // After an abort the remaining projects are skipped, and the method returns
                    // null below. The COM handler's flag, which no skipped read clears, is cleared
                    // there too.
                    if (abort)
                        continue;
                    String projectPath = "";
                    String projectName = "";
                    if (xo.GetAttribute("Name", out projectName) && xo.GetAttribute("Path", out projectPath))
                    {
                        COMAccessHandler.Instance.S7ProjectName = projectName;
                        COMAccessHandler.Instance.S7ProjectPath = projectPath;

                        XMLObject project = COMAccessHandler.Instance.S7Project;
                        if (project != null)
                            result.Add(project);
                    }
                }
            }
            else
            {
                // A single placeholder, built as in ReadS7ProjectFromES.
                XMLObject project = new XMLObject("HWCONFIGURATION");
                project.AddAttribute("ProjectName", name);
                project.AddAttribute("ProjectPath", path);
                result.Add(project);
            }
            if (abort)
            {
                abort = false;
                COMAccessHandler.AbortAction = false;
                return null;
            }
            return result;
        }

    }
}
