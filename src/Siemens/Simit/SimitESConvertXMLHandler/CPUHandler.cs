/*
 * Builds two INI data sets for a CPU from files found under the data folder named in the registry.
 * The MLFB setter records whether the order number contains "6ES7 4", which picks Default_400.ini
 * or Default_300.ini as the default file. A file named after the MLFB is read after that default
 * file. Values from both files are split: Settings/AG-Typ goes to SoftNetIni and everything else
 * to SoftIni. The constructor sets MLFB before calling ReadInis, because the file names depend on
 * it.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Text.RegularExpressions;
using Siemens.Simit.Logging;
using Microsoft.Win32;
using System.Reflection.Emit;
using System.Security;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace Siemens.Simit.SimitESConvertXMLHandler
{
    internal class CPUHandler
    {
        /// <summary>
        /// Unanchored, so the text matches anywhere in the order number, not only at its start.
        /// </summary>
        private static Regex Rx400 = new Regex("6ES7 4");

        private string mlfb = "";
        private bool is400 = false;

        private IniHandler softini;
        private IniHandler softnetini;

        private string MLFB
        {
            set { mlfb = value; is400 = Rx400.IsMatch(mlfb); }
        }

        public IniHandler SoftIni
        {
            get { return softini; }
        }

        public IniHandler SoftNetIni
        {
            get { return softnetini; }
        }

        public CPUHandler(string mlfb)
        {
            this.MLFB = mlfb;
            ReadInis();
        }

        private void ReadInis()
        {
            String iniPath = null;
            String defPath = null;
            try {
                String keyPath = @"SOFTWARE\Siemens\SIMIT VC\9.0";
                // OpenSubKey returns null when the key is missing; the resulting exception is
                // caught below and both paths become null.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                object regval = key.GetValue("Data");
                key.Close();
                // Without a Data value both paths stay null, and File.Exists(null) returns false,
                // so no file is read and both warnings are logged.
                if (regval != null)
                {
                    iniPath = regval.ToString() + @"\CPU\" + mlfb + ".ini";
                    // For example, with a Data folder D and an MLFB not containing the 400
                    // pattern, the files are D\CPU\<MLFB>.ini and D\CPU\Default_300.ini.
                    defPath = regval.ToString() + @"\CPU\Default_" + (is400 ? "400" : "300") + ".ini";
                }
                if (!File.Exists(iniPath))
                    iniPath = null;
                if (!File.Exists(defPath))
                    defPath = null;
            }
            catch
            {
                iniPath = null;
                defPath = null;
            }
            // ReadINI is never called on these two handlers; they are filled only through
            // AddValue.
            softnetini = new IniHandler("dummy1");
            softini = new IniHandler("dummy1");
            if (defPath != null)
            {
                IniHandler defaultIni = new IniHandler(defPath);
                defaultIni.ReadINI();
                
                // If ReadINI leaves sections null, an empty dictionary lets the loop below run
                // zero times.
                if (defaultIni.sections == null)
                    defaultIni.sections = new Dictionary<string, Dictionary<string, string>>();
                
                foreach (string section in defaultIni.sections.Keys) {
                    foreach (string key in defaultIni.sections[section].Keys)
                    {
                        if (section.Equals("Settings") && key.Equals("AG-Typ"))
                            softnetini.AddValue(section, key, defaultIni.sections[section][key]);
                        else
                            softini.AddValue(section, key, defaultIni.sections[section][key]);
                    }
                }
            }
            else
                Log.Basic.Warn("CpuTypeFilename is null for MLFB: {0}", mlfb, false);

            // The MLFB-specific file is added after the defaults, so for a key present in both
            // files its AddValue call comes second.
            if (iniPath != null)
            {
                IniHandler cpuIni = new IniHandler(iniPath);
                cpuIni.ReadINI();
                if (cpuIni.sections == null)
                    cpuIni.sections = new Dictionary<string, Dictionary<string, string>>();

                foreach (string section in cpuIni.sections.Keys)
                {
                    foreach (string key in cpuIni.sections[section].Keys)
                    {
                        if (section.Equals("Settings") && key.Equals("AG-Typ"))
                            softnetini.AddValue(section, key, cpuIni.sections[section][key]);
                        else
                            softini.AddValue(section, key, cpuIni.sections[section][key]);
                    }
                }
            }
            else
                Log.Basic.Warn("CpuTypeFilename is null for MLFB: {0}", mlfb, false);

            // Makes sure callers never see null sections, even when neither file was read.
            if (softnetini.sections == null)
                softnetini.sections = new Dictionary<string, Dictionary<string, string>>();
            if (softini.sections == null)
                softini.sections = new Dictionary<string, Dictionary<string, string>>();

            // Append VC to CPU module type name
            string section1 = "StartUp";
            string key1 = "CPUTypeName";
            // Runs once per ReadInis, after both files are merged, so the suffix is added a single
            // time: a CPUTypeName of ABC becomes ABC-VC.
            if (softini.sections.ContainsKey(section1) && softini.sections[section1].ContainsKey(key1))
                softini.AddValue(section1, key1, softini.sections[section1][key1] + "-VC");
        }
    }
}
