/*
 * Runs one export chosen by the command-line arguments. The commands list, project and
 * multiproject pass action number 3, 1 or 2 to S7Handler.DoHiddenAction, together with a name, a
 * path and an output file. The command vcfiles prints what VCFileGenerator and XMLHandler read
 * from a raw export file. Any other command, or a wrong argument count, prints the usage and exits
 * with code 1, and each valid command ends with Environment.Exit(0).
 */
using System;
using System.Collections.Generic;
using Siemens.Simit.SimitESConvert;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace HWCNExportExample
{
    /// <summary>
    /// Calls the library as the program's command line and its callers do:
    ///   list OUT.xml | project NAME PATH OUT.xml | multiproject NAME PATH OUT.xml | vcfiles RAW.xml BASEDIR
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the command is empty, so it matches no branch and falls through to
            // the usage text.
            string command = args.Length > 0 ? args[0] : "";
            // Each command also needs its exact argument count, so list followed by an extra
            // argument prints the usage too.
            if (command == "list" && args.Length == 2)
                S7Handler.DoHiddenAction(3, "", "", args[1]);
            else if (command == "project" && args.Length == 4)
                S7Handler.DoHiddenAction(1, args[1], args[2], args[3]);
            else if (command == "multiproject" && args.Length == 4)
                S7Handler.DoHiddenAction(2, args[1], args[2], args[3]);
            else if (command == "vcfiles" && args.Length == 3)
                VCFiles(args[1], args[2]);
            else
            {
                Console.WriteLine("Usage: list OUT.xml | project NAME PATH OUT.xml | multiproject NAME PATH OUT.xml | vcfiles RAW.xml BASEDIR");
                // Exit code 1 marks a bad call, and the Exit(0) below is not reached for it.
                Environment.Exit(1);
            }
            // COMAccessHandler's worker thread would keep the process alive, as in MainWindow.
            Environment.Exit(0);
        }

        /// <summary>
        /// For the raw export file, prints the result of generating the VC files under basePath,
        /// then the used hosts and the namespace, then the files to transfer for each host, and
        /// finally the host IP of each VC element.
        /// </summary>
        static void VCFiles(string raw, string basePath)
        {
            Console.WriteLine("GenerateVCFiles: " + VCFileGenerator.GenerateVCFiles(raw, basePath));
            string ns;
            Dictionary<string, string> hosts = VCFileGenerator.GetUsedHosts(raw, out ns);
            Console.WriteLine("Namespace: " + ns);
            foreach (KeyValuePair<string, string> host in hosts)
                Console.WriteLine("Host: " + host.Key + " " + host.Value);
            foreach (KeyValuePair<string, List<FileTransferInfo>> host in VCFileGenerator.GetFileTransferInfos(raw))
                foreach (FileTransferInfo file in host.Value)
                    Console.WriteLine("File for " + host.Key + ": " + file.LocalPath + " -> " + file.RemotePath);
            // VCConfiguration can be null; the empty list then skips the loop instead of throwing.
            XMLObject vcConfiguration = new XMLHandler(raw, true, true).VCConfiguration;
            foreach (XMLObject host in vcConfiguration == null ? new List<XMLObject>() : vcConfiguration.Objects)
                foreach (XMLObject vc in host.Objects)
                {
                    int id;
                    // Only children of type VC whose ID attribute GetAttribute reads as an int are
                    // looked up; the rest are skipped.
                    if (vc.Type.Equals("VC") && vc.GetAttribute("ID", out id))
                        Console.WriteLine("Host IP of VC" + id + ": " + VCFileGenerator.GetHostIPForVCID(raw, id));
                }
        }
    }
}
