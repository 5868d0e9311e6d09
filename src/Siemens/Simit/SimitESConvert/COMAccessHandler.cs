/*
 * Reads hardware configuration from the Step7 engineering system through its COM API and turns it
 * into XMLObject trees. A private worker thread in a single-threaded apartment owns the Simatic
 * COM object. Public properties post a request by setting one of three trigger events, then block
 * on the notify event until the worker has filled the shared fields. Callers set S7ProjectName and
 * S7ProjectPath, then read S7Project; the static readers below walk stations, racks, I/O systems,
 * devices, modules, submodules, addresses, connections and subnets. A static abort flag, set
 * through AbortAction, lets each walk stop early and is cleared when a project read ends.
 */
using Microsoft.Win32;
using S7NCIE_XLib;
using SimaticLib;
using S7HCOM_XLib;

using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Siemens.Simit.SimitESConvertXMLHandler;
using System.Diagnostics;
using System.Xml;

using Siemens.Simit.Logging;


namespace Siemens.Simit.SimitESConvert
{
    /// <summary>
    /// Class for handling com object access to Step7 API
    /// </summary>
    public class COMAccessHandler
    {
        /// <summary>
        /// Guards creation of the singleton and serializes requests to the worker. Each request
        /// accessor holds it for the whole trigger-and-wait round trip, so only one request is
        /// pending at a time and the notify event belongs to that one caller.
        /// </summary>
        private static Object LOCK = new Object();
        /// <summary>
        /// Static so the static readers can check it; each read loop skips its remaining items once
        /// it is true. ReadS7ProjectFromIndex clears it again, both when the project is not found
        /// and after an aborted read, so a leftover true does not cancel the next project read.
        /// </summary>
        private static bool abort = false;
        /// <summary>
        /// Created in Loop on the worker thread and used only by the methods Loop calls. It stays
        /// null when creation throws, which is also the case where isStep7Installed is false.
        /// </summary>
        private static ISimatic4 simatic = null;

        /// <summary>
        /// Set by the Instance getter and cleared by the worker while it handles the stop request,
        /// so the next Instance access builds a fresh handler with a fresh thread.
        /// </summary>
        private static COMAccessHandler instance;

        /// <summary>
        /// Request events watched by the worker: index 0 reads the project lists, 1 reads the
        /// project named by s7ProjectName and s7ProjectPath, 2 stops the worker. If several are set
        /// at once, WaitAny reports the lowest index first.
        /// </summary>
        private ManualResetEvent[] trigger;
        /// <summary>
        /// Completion event: set by the worker once after start-up and once after each request.
        /// Callers reset it before posting a request and wait on it afterwards.
        /// </summary>
        private ManualResetEvent notify;
        /// <summary>
        /// Written only by Loop, before its first notify.Set, so it is settled once the constructor
        /// returns.
        /// </summary>
        private bool isStep7Installed;
        /// <summary>
        /// Result of the last project read: an HWCONFIGURATION node, or null after an aborted read
        /// or before any read.
        /// </summary>
        XMLObject s7Project;

        /// <summary>
        /// Holds one S7Project node per plain project, sorted by Name, as built by the last
        /// ReadS7ProjectList call.
        /// </summary>
        private List<XMLObject> s7ProjectList = new List<XMLObject>();
        /// <summary>
        /// Holds one S7MultiProject node per multi-project entry, sorted by Name; filled in the
        /// same pass as s7ProjectList.
        /// </summary>
        private List<XMLObject> s7MultiProjectList = new List<XMLObject>();

        /// <summary>
        /// Key of the project that ReadS7ProjectFromIndex looks up. Both parts must equal a
        /// project's Name and LogPath exactly; a pair that matches nothing yields a configuration
        /// node with no stations.
        /// </summary>
        private String s7ProjectName = "", s7ProjectPath = "";

        /// <summary>
        /// Public Singleton "declaration"
        /// </summary>
        public static COMAccessHandler Instance
        {
            // The first call runs the constructor inside the lock, and the constructor blocks
            // until the worker has tried to create the COM object, so IsStep7Installed is already
            // settled when any caller gets the instance.
            get
            {
                lock (LOCK)
                {
                    if (instance == null)
                    {
                        instance = new COMAccessHandler();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Private Constructor
        /// </summary>
        private COMAccessHandler()
        {
            // All events start unsignalled: the worker will block on the triggers and the
            // constructor blocks on notify until Loop has finished its COM set-up.
            trigger = new ManualResetEvent[3];
            trigger[0] = new ManualResetEvent(false);
            trigger[1] = new ManualResetEvent(false);
            trigger[2] = new ManualResetEvent(false);
            notify = new ManualResetEvent(false);
            Thread thread = new Thread(Loop);
            // The apartment state has to be set before Start. The COM object created in Loop then
            // lives in this thread's single-threaded apartment, and all COM calls go through this
            // thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Released by the first notify.Set in Loop, which happens whether or not the COM
            // object could be created.
            notify.WaitOne();
        }


        /// <summary>
        /// AbortAction member
        /// </summary>
        public static bool AbortAction
        {
            // Static and write-only. The setter takes no lock, so it can be set while another
            // thread holds LOCK and waits for a running read; the readers then skip their
            // remaining stations, modules, connections and addresses.
            set { abort = value; }
        }
        /// <summary>
        /// IsStepInstalled member
        /// </summary>
        public bool IsStep7Installed
        {
            get
            {
                // No request is posted; the value was fixed by the worker before the constructor
                // returned.
                lock (LOCK)
                {
                    return isStep7Installed;
                }
            }
        }
        /// <summary>
        /// S7ProjectList member
        /// </summary>
        public List<XMLObject> S7ProjectList
        {
            get
            {
                lock (LOCK)
                {
                    // Reset before the trigger so that only the notify the worker sets after this
                    // request ends the wait. The worker rebuilds both project lists on each
                    // access, so this getter also refreshes S7MultiProjectList.
                    notify.Reset();
                    trigger[0].Set();
                    notify.WaitOne();
                    return s7ProjectList;
                }
            }
        }
        /// <summary>
        /// S7MultiProjectList member
        /// </summary>
        public List<XMLObject> S7MultiProjectList
        {
            get
            {
                lock (LOCK)
                {
                    // Posts no request: returns the list built by the most recent S7ProjectList
                    // access, or the empty list from the field initializer if there has been none.
                    return s7MultiProjectList;
                }
            }
        }
        /// <summary>
        /// S7ProjectName member
        /// </summary>
        public string S7ProjectName
        {
            set
            {
                lock (LOCK)
                {
                    // Only stored here; it is read on the worker thread at the next S7Project
                    // access.
                    s7ProjectName = value;
                }
            }
        }
        /// <summary>
        /// S7ProjectPath member
        /// </summary>
        public string S7ProjectPath
        {
            set
            {
                lock (LOCK)
                {
                    // Only stored here; together with the name it selects the project at the next
                    // S7Project access.
                    s7ProjectPath = value;
                }
            }
        }
        /// <summary>
        /// S7Project member
        /// </summary>
        public XMLObject S7Project
        {
            get
            {
                lock (LOCK)
                {
                    // Posts request 1 and blocks until the whole project walk is finished; setting
                    // AbortAction from another thread shortens it. If the COM object could not be
                    // created, the worker skips the read and the previous s7Project value,
                    // initially null, is returned.
                    notify.Reset();
                    trigger[1].Set();
                    notify.WaitOne();
                    return s7Project;
                }
            }
        }
        /// <summary>
        /// Stops the worker thread
        /// </summary>
        public void Release()
        {
            // Posts the stop request and waits until the worker has cleared instance and is
            // leaving its loop; after this, Instance creates a new handler.
            lock (LOCK)
            {
                notify.Reset();
                trigger[2].Set();
                notify.WaitOne();
            }
        }

        /// <summary>
        /// Worker loop running on the STA thread
        /// </summary>
        private void Loop()
        {
            Log.Basic.Verb("LoopStarted!", false);
            try
            {
                // Created here, on the STA worker thread. Any exception leaves simatic null and
                // isStep7Installed false, and the handler then answers read requests without
                // touching COM.
                simatic = new SimaticClass();
                simatic.AutomaticSave = 0;
                simatic.UnattendedServerMode = true;
                isStep7Installed = true;
            }
            catch (Exception Ex)
            {
                isStep7Installed = false;
                Log.Basic.Verb("Error initializing Simatic-COM-Object!", false);
                Log.Basic.Verb(Ex.ToString(), false);
            }
            // Releases the constructor's wait; from here on, notify marks the end of each request.
            notify.Set();
            while (true)
            {
                // Blocks until a caller sets a trigger. That trigger is reset at once so the same
                // request is not handled twice.
                int signal = WaitHandle.WaitAny(trigger);
                trigger[signal].Reset();
                notify.Reset();
                // When the COM object could not be created, only the end request is served.
                // notify is still set below so that callers never block.
                if (isStep7Installed || signal == 2)
                {
                    switch (signal)
                    {
                        case 0:
                            ReadS7ProjectList();
                            break;
                        case 1:
                            ReadS7ProjectFromIndex();
                            break;
                        case 2:
                            Log.Basic.Verb("LoopEnded!", false);
                            // Cleared before notify is set, so that an Instance call after Release
                            // returns starts a new worker thread.
                            instance = null;
                            notify.Set();
                            return;
                    }
                }
                // Set for requests 0 and 1, also when they were skipped because the COM object is
                // missing.
                notify.Set();
            }
        }

        #region Read S7ProjectList

        private void ReadS7ProjectList()
        {
            // New lists are built on each call rather than cleared, so a list returned by an
            // earlier getter call keeps its old contents.
            s7ProjectList = new List<XMLObject>();
            s7MultiProjectList = new List<XMLObject>();
            IEnumerator iterator = simatic.Projects.GetEnumerator();
            S7Project projectTemp = null;
            while (iterator.MoveNext())
            {
                // Each project lands in at most one list: plain S7 projects go to s7ProjectList;
                // other entries go to s7MultiProjectList only when CategoryFlag has the bit with
                // value 32 set, and are left out otherwise.
                projectTemp = iterator.Current as S7Project;
                if (projectTemp.Type == S7ProjectType.S7Project)
                {
                    XMLObject projectInfo = new XMLObject("S7Project");
                    // Name and LogPath are exactly the values that S7ProjectName and S7ProjectPath
                    // must later be given for ReadS7ProjectFromIndex to find this project.
                    projectInfo.AddAttribute("Name", projectTemp.Name);
                    projectInfo.AddAttribute("Path", projectTemp.LogPath);
                    s7ProjectList.Add(projectInfo);
                }
                else if ((projectTemp.CategoryFlag & 32) == 32)
                {
                    XMLObject projectInfo = new XMLObject("S7MultiProject");
                    projectInfo.AddAttribute("Name", projectTemp.Name);
                    projectInfo.AddAttribute("Path", projectTemp.LogPath);
                    s7MultiProjectList.Add(projectInfo);
                }
            }

            // Orders by Name with the culture-sensitive string comparison of CompareTo; when
            // either entry lacks a Name the pair counts as equal.
            s7ProjectList.Sort(delegate(XMLObject x, XMLObject y)
            {
                string name1 = "";
                string name2 = "";
                if (x.GetAttribute("Name", out name1) && y.GetAttribute("Name", out name2))
                    return name1.CompareTo(name2);
                return 0;
            });

            // Same ordering by Name for the multi-project entries.
            s7MultiProjectList.Sort(delegate(XMLObject x, XMLObject y)
            {
                string name1 = "";
                string name2 = "";
                if (x.GetAttribute("Name", out name1) && y.GetAttribute("Name", out name2))
                    return name1.CompareTo(name2);
                return 0;
            });
        }
#endregion

        #region Read S7RootFromIndex
        /// <summary>
        /// Builds the HWCONFIGURATION tree for the project whose Name and LogPath equal
        /// s7ProjectName and s7ProjectPath. Stations are read first and attached with their
        /// subnets. Then each program's symbol table is attached to the HWModule whose LogPath
        /// matches the program's module, which needs the station tree to exist. Runs only on the
        /// worker thread.
        /// </summary>
        private void ReadS7ProjectFromIndex()
        {
            IS7Project s7pr = null;
            // The root always carries the requested name and path, whether or not a matching
            // project exists.
            XMLObject hwProject = new XMLObject("HWCONFIGURATION");
            hwProject.AddAttribute("ProjectName", s7ProjectName);
            hwProject.AddAttribute("ProjectPath", s7ProjectPath);
            // Without a COM object s7pr stays null and the method takes the not-found path.
            if (simatic != null)
            {
                // The projects are collected into a list before matching; the first project whose
                // Name and LogPath are both equal, in case-sensitive ordinal comparison, is used.
                List<IS7Project> projectsList = new List<IS7Project>();
                foreach (IS7Project projectTemp in simatic.Projects)
                {
                    projectsList.Add(projectTemp);
                }
                foreach (IS7Project projectTemp in projectsList)
                {
                    if (s7ProjectName.Equals(projectTemp.Name) && s7ProjectPath.Equals(projectTemp.LogPath))
                    {
                        s7pr = projectTemp;
                        break;
                    }
                }
            }
            // Assigned before the walk, so the not-found case returns a root node with the
            // requested name and path but no children.
            s7Project = hwProject;

            if (s7pr == null)
            {
                Log.Basic.Warn("ReadS7StationFromES(Loop) ({0} not found.)", s7ProjectName, false);
                // Cleared here because the early return skips the reset at the end of the method.
                abort = false;
                return;
            }
            else
            {
                // stationsAmount and the counter only feed the progress log, which reads for
                // example "(2 of 5)".
                int stationsAmount = s7pr.Stations.Count;
                int stationsCounter = 1;
                List<IS7Station5> stations = new List<IS7Station5>();
                // The station enumeration is completed into a list before any station is read.
                foreach (IS7Station5 station in s7pr.Stations)
                {
                    stations.Add(station);
                }
                foreach (IS7Station5 station in stations)
                {
                    // Once abort is set, the remaining stations are skipped, the program pass
                    // below is skipped too, and the final block then discards the tree.
                    if (!abort)
                    {
                        Log.Basic.Verb("ReadS7StationFromES(Loop) ({0} of {1})", "" + stationsCounter++, "" + stationsAmount, false);
                        XMLObject xmlStation = null;
                        try
                        {
                            xmlStation = ReadS7StationFromES(station);

                            string xmlStationType = "";
                            // Only stations whose Type attribute, the enum name written by
                            // ReadS7StationFromES, is S7400, S7300 or S7400H are kept. A station
                            // of any other type is read in full and then dropped, together with
                            // its subnets.
                            if (!xmlStation.GetAttribute("Type", out xmlStationType)
                                || !(xmlStationType.Equals("S7400")
                                    || xmlStationType.Equals("S7300")
                                    || xmlStationType.Equals("S7400H")))
                            {
                                xmlStation = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A COMException from the engineering API is logged at verbose level
                            // only, any other exception as a warning; either way this station is
                            // left out and the next one is read. The readers below split their
                            // errors the same way.
                            if (ex is COMException)
                            {
                                Log.Basic.Verb("Error reading station {0}", station.Name, false);
                                Log.Basic.Verb(ex.ToString(), false);
                            }
                            else
                            {
                                Log.Basic.Warn("Error reading station {0}", station.Name, false);
                                Log.Basic.Warn(ex, false);
                            }
                        }
                        if (xmlStation != null)
                        {
                            
                            ConnectionHandler.FillLocalAddresses(xmlStation);

                            // Subnets are read from the COM station after the station node is
                            // attached, so within an HWStation the HWSubNet children come after
                            // its I/O systems.
                            hwProject.AddObject(xmlStation);
                            List<IS7Subnet> subnets = new List<IS7Subnet>();
                            foreach (IS7Subnet subnet in station.Subnets)
                            {
                                subnets.Add(subnet);
                            }
                            foreach (IS7Subnet subnet in subnets)
                            {
                                if (!abort)
                                {
                                    XMLObject xmlSubnet = ReadS7SubNetFromES(subnet);
                                    if (xmlSubnet != null)
                                    {
                                        xmlStation.AddObject(xmlSubnet);
                                    }
                                }
                            }
                        }
                    }
                }

                // Second pass: for each program, the symbol table is exported to a temporary .asc
                // file, parsed, and attached under each matching HWModule node.
                List<IS7Program> programs = new List<IS7Program>();
                foreach (IS7Program program in s7pr.Programs)
                {
                    programs.Add(program);
                }
                foreach (IS7Program program in programs)
                {
                    if (!abort)
                    {
                        try
                        {
                            IS7SymbolTable symbolTable = program.SymbolTable;
                            // The file name is the temp directory, the program name and
                            // "_symbol.asc", so a program named Prog1 gives Prog1_symbol.asc in
                            // the temp folder; an existing file of that name is removed before the
                            // export.
                            string exportFile = Path.GetTempPath() + program.Name.ToString() + "_symbol.asc";
                            if (File.Exists(exportFile))
                                File.Delete(exportFile);
                            symbolTable.Export(exportFile);
                            // The search follows the fixed shape HWStation, HWIOSystem, HWDevice,
                            // HWModule built by the readers below. HWSubModule nodes are not
                            // searched. Central modules are found too, because ReadS7RacksFromES
                            // also produces an HWIOSystem with HWDevice children.
                            foreach (XMLObject tempS7Station in hwProject.Objects)
                            {
                                if (tempS7Station.Type.Equals("HWStation"))
                                {
                                    foreach (XMLObject tempS7Subsystem in tempS7Station.Objects)
                                    {
                                        if (tempS7Subsystem.Type.Equals("HWIOSystem"))
                                        {
                                            foreach (XMLObject tempS7deviceOrModule in tempS7Subsystem.Objects)
                                            {
                                                if (tempS7deviceOrModule.Type.Equals("HWDevice"))
                                                {
                                                    foreach (XMLObject tempS7Module in tempS7deviceOrModule.Objects)
                                                    {
                                                        if (tempS7Module.Type.Equals("HWModule"))
                                                        {
                                                            string tempLogPath = "";
                                                            // The program's module LogPath is compared with the
                                                            // LogPath attribute each module node got in
                                                            // ReadS7ModuleFromES. A node without LogPath is
                                                            // passed over, and for each node that matches, the
                                                            // export file is parsed again and attached.
                                                            string programLogPath = (string)((IS7Module)program.Module).LogPath;
                                                            if (tempS7Module.GetAttribute("LogPath", out tempLogPath))
                                                            {
                                                                if (tempLogPath.Equals(programLogPath))
                                                                {
                                                                    tempS7Module.AddObject(ASCHandler.ReadHWSymbolTable(exportFile));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            // Removed only after all matches for this program have been attached.
                            File.Delete(exportFile);                            
                        }
                        catch (Exception cex)
                        {
                            // A failure for one program is only written to Trace and the next
                            // program is processed; the station tree is kept.
                            Trace.WriteLine("HWCNExport, " + cex.Message);
                        }
                    }
                }
            }
            // An aborted read returns null instead of a partial tree, and the flag is cleared for
            // the next request.
            if (abort)
            {
                s7Project = null;
                abort = false;
            }
        }
        #endregion
        #region Read Station
        /// <summary>
        /// Builds an HWStation node whose Type is the station's enum name. The central racks become
        /// one HWIOSystem child placed before the station's distributed I/O systems. A failing I/O
        /// system is logged and left out, while an exception while reading the racks or the
        /// station's own properties reaches the catch in ReadS7ProjectFromIndex.
        /// </summary>
        private static XMLObject ReadS7StationFromES(IS7Station5 station)
        {
            XMLObject hwStation = new XMLObject("HWStation");
            Log.Basic.Verb("HWStation " + station.Name + " START ", false);
            hwStation.AddAttribute("Name", station.Name);
            hwStation.AddAttribute("Type", station.Type.ToString());
            // A station without racks gets no central HWIOSystem.
            if (station.Racks.Count > 0)
            {
                XMLObject xmlRacks = ReadS7RacksFromES(station.Racks);
                if (xmlRacks != null)
                {
                    hwStation.AddObject(xmlRacks);
                }
            }

            int tempCounter = 1;
            List<IS7SubSystem> subssList = new List<IS7SubSystem>();
            foreach (IS7SubSystem subss in station.SubSystems)
            {
                subssList.Add(subss);
            }
            foreach (IS7SubSystem subss in subssList)
            {
                if (!abort)
                {
                    XMLObject xmlSubsystem = null;
                    try
                    {
                        // The counter only feeds the progress log; SubSystems.Count is read from
                        // COM again on each pass.
                        Log.Basic.Verb("StationFromES" + " (" + tempCounter++ + "" + " of " + station.SubSystems.Count + ")", false);
                        xmlSubsystem = ReadS7SubSystemFromES(subss);
                    }
                    catch (Exception ex)
                    {
                        if (ex is COMException)
                        {
                            Log.Basic.Verb("Error reading subsystem: {0}", subss.Name, false);
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn("Error reading subsystem: {0}", subss.Name, false);
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (xmlSubsystem != null)
                    {                       
                        hwStation.AddObject(xmlSubsystem);
                    }
                }
            }
            Log.Basic.Verb("HWStation " + station.Name + " ENDE ", false);
            return hwStation;
        }
        #endregion
        #region Read Subsystem
        /// <summary>
        /// Builds an HWIOSystem node for one distributed I/O system, with one HWDevice child per
        /// slave that could be read.
        /// </summary>
        private static XMLObject ReadS7SubSystemFromES(IS7SubSystem subsystem)
        {
            if (subsystem == null)
            {
                // A null subsystem is logged with the current stack trace and yields no node,
                // which callers treat like a failed read.
                Log.Basic.Err("Empty SubSystem: {0}", Environment.StackTrace, false);
                return null;
            }
            XMLObject subsystemObj = new XMLObject("HWIOSystem");
            Log.Basic.Verb("HWIOSystem " + subsystem.Name + " START ", false);
            // The full index is stored as IOSystemNumber; only its low byte decides IOSystemType.
            int tempSubIndex = (int)subsystem.Index;
            subsystemObj.AddAttribute("Name", subsystem.Name);
            subsystemObj.AddAttribute("IOSystemNumber", tempSubIndex);
            subsystemObj.AddAttribute("SubNetName", (string)subsystem.get_Attribute("SUBNET_NAME"));
            // Low byte 0 to 32 gives Profibus, 100 to 115 gives Profinet, any other value no
            // IOSystemType attribute. For example index 0x0165 has low byte 0x65 = 101 and is
            // marked Profinet, index 1 is marked Profibus, and index 50 gets no type.
            if ((tempSubIndex & 0xff) < 33)
            { 
                subsystemObj.AddAttribute("IOSystemType", "Profibus");
            }
            if ((tempSubIndex & 0xff) > 99 && (tempSubIndex & 0xff) < 116)
            {
                subsystemObj.AddAttribute("IOSystemType", "Profinet");
            }
            List<IS7Slave> slavesList = new List<IS7Slave>();
            foreach (IS7Slave slave in subsystem.Slaves)
            {
                slavesList.Add(slave);
            }
            // Each slave is read in its own try, so a failing slave only drops that one device.
            foreach (IS7Slave slave in slavesList)
            {
                if (!abort)
                {
                    XMLObject xmlSlave = null;
                    try
                    {
                        xmlSlave = ReadS7SlaveFromES(slave);
                    }
                    catch (Exception ex)
                    {
                        if (ex is COMException)
                        {
                            Log.Basic.Verb("Error reading slave: {0}", slave.Name, false);
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn("Error reading slave: {0}", slave.Name, false);
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (xmlSlave != null)
                    {
                        subsystemObj.AddObject(xmlSlave);
                    }
                }
            }
            Log.Basic.Verb("HWIOSystem " + subsystem.Name + " ENDE ", false);
            return subsystemObj;
        }
        /// <summary>
        /// Wraps all racks of a station in one HWIOSystem named CentralRack with IOSystemNumber 0
        /// and IOSystemType Central. Central racks thus take the same HWIOSystem, HWDevice,
        /// HWModule shape as distributed I/O, which the symbol-table search in
        /// ReadS7ProjectFromIndex relies on.
        /// </summary>
        private static XMLObject ReadS7RacksFromES(IS7Racks racks)
        {
            XMLObject subsystemObj = new XMLObject("HWIOSystem");
            Log.Basic.Verb("Racks  START " + racks.Count, false);
            subsystemObj.AddAttribute("Name", "CentralRack");
            subsystemObj.AddAttribute("IOSystemNumber", 0);
            subsystemObj.AddAttribute("IOSystemType", "Central");
            int tempCounter = 1;
            List<S7Rack> rackList = new List<S7Rack>();
            foreach (S7Rack rack in racks)
            {
                rackList.Add(rack);
            }
            foreach (S7Rack rack in rackList)
            {
                if (!abort)
                {
                    XMLObject xmlDevice = null;
                    try
                    {
                        // The counter only feeds the progress log, for example "(1 of 2)".
                        Log.Basic.Verb("ReadS7RacksFromES" + " (" + tempCounter++ + "" + " of " + racks.Count + ")", false);
                        xmlDevice = ReadS7RackFromES(rack);
                    }
                    catch (Exception ex)
                    {
                        if (ex is COMException)
                        {
                            Log.Basic.Verb("Error reading Racks: {0}", rack.Name, false);
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn("Error reading Racks: {0}", rack.Name, false);
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (xmlDevice != null)
                    {
                        subsystemObj.AddObject(xmlDevice);
                    }
                }
            }
            Log.Basic.Verb("Racks  ENDE ", false);
            return subsystemObj;
        }
        /// <summary>
        /// Turns one rack into an HWDevice whose StationNumber is the rack index. The same index is
        /// passed to ReadS7ModuleFromES as rack, where it forms part of each connection's local
        /// TSAP. isCentral is true, so CPU parameters are read for these modules.
        /// </summary>
        private static XMLObject ReadS7RackFromES(IS7Rack rack)
        {
            XMLObject s7device = new XMLObject("HWDevice");
            Log.Basic.Verb("HWDevice " + rack.Name + " START " + rack.Modules.Count, false);
            int tempSlotIndex = (int)rack.Index;
            s7device.AddAttribute("Name", rack.Name);
            s7device.AddAttribute("StationNumber", tempSlotIndex);

            int tempCounter = 1;

            List<IS7Module> moduleList = new List<IS7Module>();
            foreach (IS7Module module in rack.Modules)
            {
                moduleList.Add(module);
            }
            foreach (IS7Module module in moduleList)
            {
                if (!abort)
                {
                    XMLObject xmlModule = null;
                    try
                    {
                        Log.Basic.Verb("ReadS7RackFromES" + " (" + tempCounter++ + "" + " of " + rack.Modules.Count + ")", false);
                        Log.Basic.Verb("Module in Rack " + module.Name + " START ", false);
                        // A failing module is logged and left out; the other modules of the rack
                        // are still read.
                        xmlModule = ReadS7ModuleFromES(module, tempSlotIndex,true);
                        Log.Basic.Verb("Module in Rack " + module.Name + " ENDE ", false);
                    }
                    catch (Exception ex)
                    {
                        if (ex is COMException)
                        {
                            Log.Basic.Verb("Error reading Modules: {0}", module.Name, false);
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn("Error reading Modules: {0}", module.Name, false);
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (xmlModule != null)
                    {
                        s7device.AddObject(xmlModule);
                    }
                }
            }
            Log.Basic.Verb("HWDevice " + rack.Name + " ENDE ", false);
            return s7device;
        }
        /// <summary>
        /// Turns one distributed I/O slave into an HWDevice: StationNumber is the slave index, MLFB
        /// is resolved through ConvertGSDMLToMLFB, and the slave's own local input addresses come
        /// before its module nodes. The slave index is passed as the rack argument of
        /// ReadS7ModuleFromES, and isCentral is false, so no CPU parameters are read.
        /// </summary>
        private static XMLObject ReadS7SlaveFromES(IS7Slave slave)
        {
            XMLObject s7s = new XMLObject("HWDevice");
            Log.Basic.Verb("HWDevice " + slave.Name + " START " + slave.Modules.Count, false);
            int si = (int)slave.Index;
            s7s.AddAttribute("Name", slave.Name);
            s7s.AddAttribute("StationNumber", si);
            s7s.AddAttribute("MLFB", ConvertGSDMLToMLFB(slave.MLFB));

            // Only the slave's local input addresses are read here; its modules add all four of
            // their own address groups.
            if (slave.LocalInAddresses != null)
            {
                List<XMLObject> tempAddresses = ConvertAddress(slave.LocalInAddresses, "IN");
                foreach (XMLObject tempAddress in tempAddresses)
                {
                    s7s.AddObject(tempAddress);
                }
            }

            int tempCounter = 1;
            List<IS7Module> moduleList = new List<IS7Module>();
            foreach (IS7Module module in slave.Modules)
            {
                moduleList.Add(module);
            }
            foreach (IS7Module module in moduleList)
            {
                if (!abort)
                {
                    XMLObject xmlModule = null;
                    try
                    {
                        Log.Basic.Verb("ReadS7SlaveFromES" + " (" + tempCounter++ + "" + " of " + slave.Modules.Count + ")", false);
                        xmlModule = ReadS7ModuleFromES(module, si, false);
                    }
                    catch (Exception ex)
                    {
                        // Failures here log the exception without the module name, unlike the
                        // other readers.
                        if (ex is COMException)
                        {
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (xmlModule != null)
                    {
                        s7s.AddObject(xmlModule);
                    }
                }
            }
            Log.Basic.Verb("HWDevice " + slave.Name + " START ", false);
            return s7s;
        }
        /// <summary>
        /// Builds an HWModule node in a fixed order: basic attributes, addresses and connections,
        /// subsystem number, Ethernet parameters, CPU parameters when isCentral is true, then
        /// submodules. The three middle steps run in separate try blocks, so a failure in one is
        /// logged and the others still run; children added before a failure stay on the node. rack
        /// is the parent's rack or slave index and is used only for connection TSAPs.
        /// </summary>
        private static XMLObject ReadS7ModuleFromES(IS7Module module, int rack, bool isCentral)
        {
            if (module == null)
            {
                // A null module is logged with the current stack trace and yields no node, which
                // callers treat like a failed read.
                Log.Basic.Err("Empty Module: {0}", Environment.StackTrace, false);
                return null;
            }
            XMLObject s7m = new XMLObject("HWModule");
            Log.Basic.Verb("HWModule " + module.Name + " START ", false);
            // The module index is both the SlotNumber attribute and the slot part of each
            // connection's local TSAP.
            int si = (int)module.Index;
            s7m.AddAttribute("Name", module.Name);
            s7m.AddAttribute("SlotNumber", si);
            s7m.AddAttribute("MLFB", ConvertGSDMLToMLFB(module.MLFB));
            // ReadS7ProjectFromIndex later matches this LogPath against a program's module to
            // attach the symbol table.
            s7m.AddAttribute("LogPath", module.LogPath);
            try
            {
                // Address groups are added in the order CPU input, CPU output, local input, local
                // output; ConvertAddress tags each HWAddress only with IN or OUT, not with the
                // group it came from.
                if (module.CpuInAddresses != null)
                {
                    List<XMLObject> tempAddresses = ConvertAddress(module.CpuInAddresses, "IN");
                    foreach (XMLObject tempAddress in tempAddresses)
                    {
                        s7m.AddObject(tempAddress);
                    }
                }
                if (module.CpuOutAddresses != null)
                {
                    List<XMLObject> tempAddresses = ConvertAddress(module.CpuOutAddresses, "OUT");
                    foreach (XMLObject tempAddress in tempAddresses)
                    {
                        s7m.AddObject(tempAddress);
                    }
                }
                if (module.LocalInAddresses != null)
                {
                    List<XMLObject> tempAddresses = ConvertAddress(module.LocalInAddresses, "IN");
                    foreach (XMLObject tempAddress in tempAddresses)
                    {
                        s7m.AddObject(tempAddress);
                    }
                }
                if (module.LocalOutAddresses != null)
                {
                    List<XMLObject> tempAddresses = ConvertAddress(module.LocalOutAddresses, "OUT");
                    foreach (XMLObject tempAddress in tempAddresses)
                    {
                        s7m.AddObject(tempAddress);
                    }
                }
                // Connections are only reachable through IS7Module5; a module that does not
                // implement it gets no HWConnection children.
                if (module is S7HCOM_XLib.IS7Module5)
                {
                    if ((module as S7HCOM_XLib.IS7Module5).Conns != null)
                    {
                        List<IS7Conn> connsList = new List<IS7Conn>();
                        foreach (IS7Conn conn in (module as S7HCOM_XLib.IS7Module5).Conns)
                        {
                            connsList.Add(conn);
                        }
                        foreach (IS7Conn conn in connsList)
                        {
                            // After an abort the remaining connections are skipped, but the module
                            // node is still returned with what was read.
                            if (!abort)
                            {
                                XMLObject xmlConn = ConvertConnection(conn, rack, si);
                                s7m.AddObject(xmlConn);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading properties of module: {0}", module.Name, false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading properties of module: {0}", module.Name, false);
                    Log.Basic.Warn(ex, false);
                }
            }
            try
            {
                if (module.SubSystem != null)
                {
                    // The same Index that ReadS7SubSystemFromES stores as IOSystemNumber, so a
                    // module can be tied to its HWIOSystem node.
                    int tempSubNum = (int)module.SubSystem.Index;
                    s7m.AddAttribute("HWIOSubSystemNumber", tempSubNum);
                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading module subsystem: {0}", module.Name, false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading module subsystem: {0}", module.Name, false);
                    Log.Basic.Warn(ex, false);
                }
            }
            try
            {
                if (module is S7HCOM_XLib.IS7Module5)
                {
                    // Written only for Industrial Ethernet modules. IP address, gateway and mask
                    // go through ConvertIPAddress; the MAC address is copied as given.
                    if ((module as S7HCOM_XLib.IS7Module5).SubnetTypeForModul == S7HCOM_XLib.S7SubnetType.INDUSTRIAL_ETHERNET)
                    {
                        XMLObject networkParameterObj = new XMLObject("HWNetworkParameter");
                        networkParameterObj.AddAttribute("IPAddress", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).IPAddress));
                        networkParameterObj.AddAttribute("MACAddress", (module as S7HCOM_XLib.IS7Module5).MACAddress);
                        networkParameterObj.AddAttribute("Gateway", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).RouterAddress));
                        networkParameterObj.AddAttribute("SubnetMask", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).SubnetMask));
                        s7m.AddObject(networkParameterObj);

                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading network parameter of module: {0}", module.Name, false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading network parameter of module: {0}", module.Name, false);
                    Log.Basic.Warn(ex, false);
                }
            }

            // CPU-level parameters are read only for modules in central racks.
            if (isCentral)
            {
                ReadS7ModuleProperties(module, s7m);
            }
            List<IS7Module> moduleList = new List<IS7Module>();
            foreach (IS7Module submodule in module.Modules)
            {
                moduleList.Add(submodule);
            }
            // Submodules receive this module's index as their slot, so their connections get the
            // same local TSAP slot part as the module's own.
            foreach (IS7Module submodule in moduleList)
            {
                if (!abort)
                {
                    XMLObject subs7m = null;
                    try
                    {
                        subs7m = ReadS7SubModuleFromES(submodule, rack, si);
                    }
                    catch (Exception ex)
                    {
                        if (ex is COMException)
                        {
                            Log.Basic.Verb("Error reading submodule: {0}", submodule.Name, false);
                            Log.Basic.Verb(ex.ToString(), false);
                        }
                        else
                        {
                            Log.Basic.Warn("Error reading submodule: {0}", submodule.Name, false);
                            Log.Basic.Warn(ex, false);
                        }
                    }
                    if (subs7m != null)
                    {
                        s7m.AddObject(subs7m);
                    }
                }
            }
            Log.Basic.Verb("HWModule " + module.Name + " ENDE ", false);
            return s7m;
        }
        /// <summary>
        /// Same steps as ReadS7ModuleFromES one level lower, with SubSlotNumber instead of
        /// SlotNumber and without CPU parameters or nested submodules. Addresses and connections
        /// are not wrapped in a try here, so a failure there ends this call; the caller logs it and
        /// leaves the whole submodule out.
        /// </summary>
        private static XMLObject ReadS7SubModuleFromES(IS7Module module, int rack, int slot)
        {
            XMLObject s7m = new XMLObject("HWSubModule");
            Log.Basic.Verb("HWSubModule " + module.Name + " START ", false);
            int si = (int)module.Index;
            s7m.AddAttribute("Name", module.Name);
            s7m.AddAttribute("SubSlotNumber", si);
            s7m.AddAttribute("MLFB", ConvertGSDMLToMLFB(module.MLFB));
            s7m.AddAttribute("LogPath", module.LogPath);

            if (module.CpuInAddresses != null)
            {
                List<XMLObject> tempAddresses = ConvertAddress(module.CpuInAddresses, "IN");
                foreach (XMLObject tempAddress in tempAddresses)
                {
                    s7m.AddObject(tempAddress);
                }
            }
            if (module.CpuOutAddresses != null)
            {
                List<XMLObject> tempAddresses = ConvertAddress(module.CpuOutAddresses, "OUT");
                foreach (XMLObject tempAddress in tempAddresses)
                {
                    s7m.AddObject(tempAddress);
                }
            }
            if (module.LocalInAddresses != null)
            {
                List<XMLObject> tempAddresses = ConvertAddress(module.LocalInAddresses, "IN");
                foreach (XMLObject tempAddress in tempAddresses)
                {
                    s7m.AddObject(tempAddress);
                }
            }
            if (module.LocalOutAddresses != null)
            {
                List<XMLObject> tempAddresses = ConvertAddress(module.LocalOutAddresses, "OUT");
                foreach (XMLObject tempAddress in tempAddresses)
                {
                    s7m.AddObject(tempAddress);
                }
            }
            if (module is S7HCOM_XLib.IS7Module5)
            {
                if ((module as S7HCOM_XLib.IS7Module5).Conns != null)
                {
                    List<IS7Conn> connsList = new List<IS7Conn>();
                    foreach (IS7Conn conn in (module as S7HCOM_XLib.IS7Module5).Conns)
                    {
                        connsList.Add(conn);
                    }
                    foreach (IS7Conn conn in connsList)
                    {
                        if (!abort)
                        {
                            // slot is the parent module's index, passed in by ReadS7ModuleFromES.
                            XMLObject xmlConn = ConvertConnection(conn, rack, slot);
                            s7m.AddObject(xmlConn);
                        }
                    }

                }
            }
            try
            {
                if (module.SubSystem != null)
                {
                    int tempSubNum = (int)module.SubSystem.Index;
                    s7m.AddAttribute("HWIOSubSystemNumber", tempSubNum);
                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading submodulesubsystems: {0}", module.Name, false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading submodulesubsystems: {0}", module.Name, false);
                    Log.Basic.Warn(ex, false);
                }
            }
            try
            {
                if (module is S7HCOM_XLib.IS7Module5)
                {
                    if ((module as S7HCOM_XLib.IS7Module5).SubnetTypeForModul == S7HCOM_XLib.S7SubnetType.INDUSTRIAL_ETHERNET)
                    {
                        XMLObject networkParameterObj = new XMLObject("HWNetworkParameter");
                        networkParameterObj.AddAttribute("IPAddress", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).IPAddress));
                        networkParameterObj.AddAttribute("MACAddress", (module as S7HCOM_XLib.IS7Module5).MACAddress);
                        networkParameterObj.AddAttribute("Gateway", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).RouterAddress));
                        networkParameterObj.AddAttribute("SubnetMask", ConvertIPAddress((module as S7HCOM_XLib.IS7Module5).SubnetMask));
                        s7m.AddObject(networkParameterObj);

                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading network parameter of submodule: {0}", module.Name, false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading network parameter of submodule: {0}", module.Name, false);
                    Log.Basic.Warn(ex, false);
                }
            }
            Log.Basic.Verb("HWSubModule " + module.Name + " ENDE ", false);
            return s7m;
        }
        #endregion
        #region StaticHelper

        /// <summary>
        /// Maps each address to an HWAddress node with direction, logical address, sub-address,
        /// length and part process image. A null collection gives an empty list, and an abort stops
        /// adding nodes, so the list may be shorter than the collection.
        /// </summary>
        private static List<XMLObject> ConvertAddress(S7Addresses addresses, string direction)
        {
            List<XMLObject> xmlAddressList = new List<XMLObject>();
            if (addresses != null)
            {
                List<IS7Address> addressList = new List<IS7Address>();
                foreach (IS7Address address in addresses)
                {
                    addressList.Add(address);
                }
                foreach (IS7Address address in addressList)
                {
                    if (!abort)
                    {
                        XMLObject xmlAddress = new XMLObject("HWAddress");
                        xmlAddress.AddAttribute("Direction", direction);
                        xmlAddress.AddAttribute("LogicalAddress", address.LogicalAddress);
                        xmlAddress.AddAttribute("SubAddress", address.SubAddress);
                        xmlAddress.AddAttribute("Length", address.Length);
                        xmlAddress.AddAttribute("PartProcessImage", address.PartProcessImage);
                        // Only when SMType equals 16 is LengthSize set to BIT; for other values no
                        // LengthSize attribute is written.
                        if (address.SMType == 16)
                        {
                            xmlAddress.AddAttribute("LengthSize", "BIT");
                        }

                        xmlAddressList.Add(xmlAddress);
                    }
                }
            }
            return xmlAddressList;
        }

        /// <summary>
        /// Records only the subnet's name, index and the enum name of its type; no members of the
        /// subnet are read.
        /// </summary>
        private static XMLObject ReadS7SubNetFromES(IS7Subnet subnet)
        {
            XMLObject xmlSubnet = new XMLObject("HWSubNet");
            Log.Basic.Verb("HWSubNet " + subnet.Name + " START ", false);
            int tempIndex = (int)subnet.Index;
            xmlSubnet.AddAttribute("Name", subnet.Name);
            xmlSubnet.AddAttribute("Index", tempIndex);
            xmlSubnet.AddAttribute("Type", subnet.Type.ToString());
            Log.Basic.Verb("HWSubNet " + subnet.Name + " ENDE ", false);
            return xmlSubnet;
        }

        /// <summary>
        /// Builds an HWConnection node from the connection's COM attributes, gathered once by
        /// GetAllAttributes. Common attributes come first; then a branch per connection type sets
        /// Type and the address and TSAP attributes. rack and slot are the index of the owning rack
        /// or slave and of the owning module.
        /// </summary>
        private static XMLObject ConvertConnection(IS7Conn conn, int rack, int slot)
        {
            XMLObject xmlConn = new XMLObject("HWConnection");

            Log.Basic.Verb("Connection " + conn.Name + " START ", false);

            // Looked up by key below; a missing key means the matching XML attribute is simply not
            // written.
            Dictionary<string, string> connectionAttributes = GetAllAttributes(conn);


            xmlConn.AddAttribute("Name", conn.Name);

            // conn.ID is the fallback and LOCAL_ID takes precedence. int.TryParse writes 0 on
            // failure, so an unparsable LOCAL_ID gives ID 0 even when conn.ID was numeric, and an
            // unparsable conn.ID with no LOCAL_ID also gives 0.
            int connIdTemp = 0;
            int.TryParse(conn.ID, out connIdTemp);
            if (connectionAttributes.ContainsKey("LOCAL_ID"))
            {
                int.TryParse(connectionAttributes["LOCAL_ID"], out connIdTemp);
            }
            xmlConn.AddAttribute("ID", connIdTemp);

            if (connectionAttributes.ContainsKey("REMOTE_PARTNER"))
            {
                xmlConn.AddAttribute("RemotePartner", connectionAttributes["REMOTE_PARTNER"]);
            }

            // The raw REMOTE_ADDRESS is written for every connection type; the S7 branch below
            // adds it again after ConvertIPAddress.
            if (connectionAttributes.ContainsKey("REMOTE_ADDRESS"))
            {
                xmlConn.AddAttribute("RemoteAddress", connectionAttributes["REMOTE_ADDRESS"]);
            }

            // Active is true for any positive number and false for zero or a negative one; a
            // non-numeric value writes no Active attribute.
            if (connectionAttributes.ContainsKey("ACTIVE_CONN_SETUP"))
            {
                int isActive = 0;
                if (int.TryParse(connectionAttributes["ACTIVE_CONN_SETUP"], out isActive))
                {
                    xmlConn.AddAttribute("Active", isActive > 0);
                }
            }

            if (conn.Type == S7HCOM_XLib.S7ConnType.S7_CONNECTION)
            {
                xmlConn.AddAttribute("Type", "S7");
                if (connectionAttributes.ContainsKey("REMOTE_ADDRESS"))
                {
                    xmlConn.AddAttribute("RemoteAddress", ConvertIPAddress(connectionAttributes["REMOTE_ADDRESS"]));
                }

                // The remote TSAP is two hex parts: LFDNR, then rack times 32 plus slot, each at
                // least two digits. LFDNR 1, rack 0, slot 3 gives 01.03; rack 1, slot 2 gives
                // 1*32+2 = 34 = 0x22, so 01.22. All three attributes must exist and parse,
                // otherwise no RemoteTSAP is written.
                int remmodLfdnr, remmodRackno, remmodSlotno;
                if ((connectionAttributes.ContainsKey("REMMOD_LFDNR")
                            && connectionAttributes.ContainsKey("REMMOD_RACKNO")
                            && connectionAttributes.ContainsKey("REMMOD_SLOTNO")
                            && int.TryParse(connectionAttributes["REMMOD_LFDNR"], out remmodLfdnr)
                            && int.TryParse(connectionAttributes["REMMOD_RACKNO"], out remmodRackno)
                            && int.TryParse(connectionAttributes["REMMOD_SLOTNO"], out remmodSlotno)))
                {
                    xmlConn.AddAttribute(
                        "RemoteTSAP",
                        remmodLfdnr.ToString("X2")
                        + "."
                        + (((remmodRackno * 32) + remmodSlotno).ToString("X2"))
                    );
                }

                // Same layout for the local end, using LFD_NO with the rack and slot passed in;
                // LFD_NO 5 on slot 2 of rack 0 gives 05.02.
                int lfdNo;

                if (connectionAttributes.ContainsKey("LFD_NO")
                        && int.TryParse(connectionAttributes["LFD_NO"], out lfdNo))
                {
                    xmlConn.AddAttribute(
                        "LocalTSAP",
                        lfdNo.ToString("X2")
                        + "."
                        + (((rack * 32) + slot).ToString("X2"))
                    );
                }
            }
            else if (conn.Type == S7HCOM_XLib.S7ConnType.S7_CONNECTION_REDUNDANT)
            {
                // Redundant S7 connections read their interface addresses from the flattened 4-way
                // and 2-way keys built by GetAllAttributes, each passed through ConvertIPAddress.
                // The 2-way keys are added after the 4-way ones, under the same names
                // RemoteAddress, RemoteAddress2, LocalAddress and LocalAddress2.
                xmlConn.AddAttribute("Type", "S7H");
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS1"))
                {
                    xmlConn.AddAttribute("RemoteAddress", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS1"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS2"))
                {
                    xmlConn.AddAttribute("RemoteAddress2", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS2"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS3"))
                {
                    xmlConn.AddAttribute("RemoteAddress3", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS3"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS4"))
                {
                    xmlConn.AddAttribute("RemoteAddress4", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS4"]));
                }

                if (connectionAttributes.ContainsKey("RED_CONN_2WAY_CONFIG_REMOTE_INTERFACE_ADDRESS1"))
                {
                    xmlConn.AddAttribute("RemoteAddress", ConvertIPAddress(connectionAttributes["RED_CONN_2WAY_CONFIG_REMOTE_INTERFACE_ADDRESS1"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_2WAY_CONFIG_REMOTE_INTERFACE_ADDRESS2"))
                {
                    xmlConn.AddAttribute("RemoteAddress2", ConvertIPAddress(connectionAttributes["RED_CONN_2WAY_CONFIG_REMOTE_INTERFACE_ADDRESS2"]));
                }

                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS1"))
                {
                    xmlConn.AddAttribute("LocalAddress", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS1"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS2"))
                {
                    xmlConn.AddAttribute("LocalAddress2", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS2"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS3"))
                {
                    xmlConn.AddAttribute("LocalAddress3", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS3"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS4"))
                {
                    xmlConn.AddAttribute("LocalAddress4", ConvertIPAddress(connectionAttributes["RED_CONN_4WAY_CONFIG_LOCAL_INTERFACE_ADDRESS4"]));
                }

                if (connectionAttributes.ContainsKey("RED_CONN_2WAY_CONFIG_LOCAL_INTERFACE_ADDRESS1"))
                {
                    xmlConn.AddAttribute("LocalAddress", ConvertIPAddress(connectionAttributes["RED_CONN_2WAY_CONFIG_LOCAL_INTERFACE_ADDRESS1"]));
                }
                if (connectionAttributes.ContainsKey("RED_CONN_2WAY_CONFIG_LOCAL_INTERFACE_ADDRESS2"))
                {
                    xmlConn.AddAttribute("LocalAddress2", ConvertIPAddress(connectionAttributes["RED_CONN_2WAY_CONFIG_LOCAL_INTERFACE_ADDRESS2"]));
                }

                // The TSAPs are built exactly as for a plain S7 connection, from the same REMMOD
                // and LFD_NO attributes.
                int remmodLfdnr, remmodRackno, remmodSlotno;
                if ((connectionAttributes.ContainsKey("REMMOD_LFDNR")
                            && connectionAttributes.ContainsKey("REMMOD_RACKNO")
                            && connectionAttributes.ContainsKey("REMMOD_SLOTNO")
                            && int.TryParse(connectionAttributes["REMMOD_LFDNR"], out remmodLfdnr)
                            && int.TryParse(connectionAttributes["REMMOD_RACKNO"], out remmodRackno)
                            && int.TryParse(connectionAttributes["REMMOD_SLOTNO"], out remmodSlotno)))
                {
                    xmlConn.AddAttribute(
                        "RemoteTSAP",
                        remmodLfdnr.ToString("X2")
                        + "."
                        + (((remmodRackno * 32) + remmodSlotno).ToString("X2"))
                    );
                }

                int lfdNo;

                if (connectionAttributes.ContainsKey("LFD_NO")
                        && int.TryParse(connectionAttributes["LFD_NO"], out lfdNo))
                {
                    xmlConn.AddAttribute(
                        "LocalTSAP",
                        lfdNo.ToString("X2")
                        + "."
                        + (((rack * 32) + slot).ToString("X2"))
                    );
                }
            }
            else if (conn.Type == S7HCOM_XLib.S7ConnType.ISO_ON_TCP)
            {
                // ISO-on-TCP, TCP and UDP connections take their TSAPs as configured strings with
                // the spaces removed, so "01 02" becomes "0102"; rack and slot are not used.
                xmlConn.AddAttribute("Type", "ISOonTCP");

                if (connectionAttributes.ContainsKey("LANVER_ISO_REMTSAP"))
                {
                    xmlConn.AddAttribute("RemoteTSAP", connectionAttributes["LANVER_ISO_REMTSAP"].Replace(" ", ""));
                }

                if (connectionAttributes.ContainsKey("LANVER_ISO_LOCTSAP"))
                {
                    xmlConn.AddAttribute("LocalTSAP", connectionAttributes["LANVER_ISO_LOCTSAP"].Replace(" ", ""));
                }
            }
            else if (conn.Type == S7HCOM_XLib.S7ConnType.SOCKET_TCP)
            {
                xmlConn.AddAttribute("Type", "TCP");

                if (connectionAttributes.ContainsKey("LANVER_ISO_REMTSAP"))
                {
                    xmlConn.AddAttribute("RemoteTSAP", connectionAttributes["LANVER_ISO_REMTSAP"].Replace(" ", ""));
                }

                if (connectionAttributes.ContainsKey("LANVER_ISO_LOCTSAP"))
                {
                    xmlConn.AddAttribute("LocalTSAP", connectionAttributes["LANVER_ISO_LOCTSAP"].Replace(" ", ""));
                }
            }
            else if (conn.Type == S7HCOM_XLib.S7ConnType.UDP)
            {
                xmlConn.AddAttribute("Type", "UDP");

                if (connectionAttributes.ContainsKey("LANVER_ISO_REMTSAP"))
                {
                    xmlConn.AddAttribute("RemoteTSAP", connectionAttributes["LANVER_ISO_REMTSAP"].Replace(" ", ""));
                }

                if (connectionAttributes.ContainsKey("LANVER_ISO_LOCTSAP"))
                {
                    xmlConn.AddAttribute("LocalTSAP", connectionAttributes["LANVER_ISO_LOCTSAP"].Replace(" ", ""));
                }
            }
            else
            {
                // For any other type, Type starts as INVALID. Only when both TSAPs and both TSAP
                // lengths are present is a second Type added from the local TSAP length: 2 gives
                // TCP, any other number ISOonTCP, a non-numeric length none. The TSAPs are then
                // written with spaces removed.
                xmlConn.AddAttribute("Type", "INVALID");

                if (    connectionAttributes.ContainsKey("LANVER_ISO_LOCTSAP_LEN")
                    &&  connectionAttributes.ContainsKey("LANVER_ISO_REMTSAP_LEN")
                    &&  connectionAttributes.ContainsKey("LANVER_ISO_LOCTSAP")
                    &&  connectionAttributes.ContainsKey("LANVER_ISO_REMTSAP"))
                {
                    int len;
                    if (int.TryParse(connectionAttributes["LANVER_ISO_LOCTSAP_LEN"],out len))
                    {
                        xmlConn.AddAttribute("Type", len == 2 ? "TCP" : "ISOonTCP");
                    }
                    xmlConn.AddAttribute("RemoteTSAP", connectionAttributes["LANVER_ISO_REMTSAP"].Replace(" ", ""));
                    xmlConn.AddAttribute("LocalTSAP", connectionAttributes["LANVER_ISO_LOCTSAP"].Replace(" ", ""));
                }
            }

            Log.Basic.Verb("Connection " + conn.Name + " ENDE ", false);
            return xmlConn;
        }

        /// <summary>
        /// A string containing a dot counts as already in dotted form and is returned as it is.
        /// Otherwise "0x" is prefixed and IPAddress.TryParse reads the string as one 32-bit number,
        /// most significant byte first, so each pair of hex digits becomes one octet in order. A
        /// string that does not parse gives an empty string.
        /// </summary>
        private static string ConvertIPAddress(string hexString)
        {
            if (!hexString.Contains("."))
            {
                hexString = "0x" + hexString;
            }
            else
            {
                return hexString;
            }

            IPAddress ip;
            if(IPAddress.TryParse(hexString, out ip))
            {
                return ip.ToString();
            }
            return "";
        }


        /// <summary>
        /// Reads the named attributes of a module or connection into a name-to-string map, calling
        /// GetFirstAttribute once and GetNextAttribute until it returns zero or less; values go
        /// through Convert.ToString. For connections a repeated name keeps the first value and logs
        /// both. Structured 4-way and 2-way redundancy values are also flattened into keys named
        /// after the attribute plus the field, so an attribute named RED_CONN_4WAY_CONFIG yields
        /// keys such as RED_CONN_4WAY_CONFIG_REMOTE_INTERFACE_ADDRESS1, which ConvertConnection
        /// looks up.
        /// </summary>
        private static Dictionary<string,string> GetAllAttributes(object comObject)
        {
            string attributeName;
            object obj; 
            Dictionary<string, string> attributeDict = new Dictionary<string,string>();
            if(comObject is IS7Module5)
            {
                IS7Module5 module = (comObject as IS7Module5);
                module.GetFirstAttribute(out attributeName, out obj);
                attributeDict.Add(attributeName,Convert.ToString(obj));
                while (module.GetNextAttribute(out attributeName, out obj) > 0)
                {
                    attributeDict.Add(attributeName,Convert.ToString(obj));
                }
            }
            if(comObject is IS7Conn)
            {
                IS7Conn connection = (comObject as IS7Conn);
                connection.GetFirstAttribute(out attributeName, out obj);
                if (!attributeDict.ContainsKey(attributeName))
                {
                    attributeDict.Add(attributeName, Convert.ToString(obj));
                }
                else
                {
                    Log.Basic.Verb("Double AttributeName:" + attributeName + ": 1.Value :"+ attributeDict[attributeName] + ": 2.Value :" + Convert.ToString(obj), false);
                }

                while (connection.GetNextAttribute(out attributeName, out obj) > 0)
                {
                    if (!attributeDict.ContainsKey(attributeName))
                    {
                        attributeDict.Add(attributeName, Convert.ToString(obj));
                    }
                    else
                    {
                        Log.Basic.Verb("Double AttributeName:" + attributeName + ": 1.Value :"+attributeDict[attributeName] +": 2.Value :" + Convert.ToString(obj), false);
                    }

                    // Only attributes delivered by GetNextAttribute are checked for the redundancy
                    // types; the first attribute is stored in its string form only.
                    if (obj is IS7NHC4Way)
                    {
                        IS7NHC4Way obj4 = (obj as IS7NHC4Way);
                        attributeDict.Add(attributeName + "_NUMBER_OF_WAYS", Convert.ToString(obj4.NUMBER_OF_WAYS));
                        attributeDict.Add(attributeName + "_REDUNDAND_REMOTE_RACK", Convert.ToString(obj4.REDUNDAND_REMOTE_RACK));
                        attributeDict.Add(attributeName + "_REDUNDAND_REMOTE_SLOT", Convert.ToString(obj4.REDUNDAND_REMOTE_SLOT));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS1", Convert.ToString(obj4.LOCAL_INTERFACE_ADDRESS1));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS2", Convert.ToString(obj4.LOCAL_INTERFACE_ADDRESS2));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS3", Convert.ToString(obj4.LOCAL_INTERFACE_ADDRESS3));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS4", Convert.ToString(obj4.LOCAL_INTERFACE_ADDRESS4));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY1", Convert.ToString(obj4.LOCAL_INTERFACE_MODULE_WAY1));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY2", Convert.ToString(obj4.LOCAL_INTERFACE_MODULE_WAY2));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY3", Convert.ToString(obj4.LOCAL_INTERFACE_MODULE_WAY3));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY4", Convert.ToString(obj4.LOCAL_INTERFACE_MODULE_WAY4));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS1", Convert.ToString(obj4.REMOTE_INTERFACE_ADDRESS1));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS2", Convert.ToString(obj4.REMOTE_INTERFACE_ADDRESS2));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS3", Convert.ToString(obj4.REMOTE_INTERFACE_ADDRESS3));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS4", Convert.ToString(obj4.REMOTE_INTERFACE_ADDRESS4));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY1", Convert.ToString(obj4.REMOTE_INTERFACE_MODULE_WAY1));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY2", Convert.ToString(obj4.REMOTE_INTERFACE_MODULE_WAY2));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY3", Convert.ToString(obj4.REMOTE_INTERFACE_MODULE_WAY3));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY4", Convert.ToString(obj4.REMOTE_INTERFACE_MODULE_WAY4));

                    }

                    if(obj is IS7NHC2Way)
                    {
                        IS7NHC2Way obj2 = (obj as IS7NHC2Way);
                        attributeDict.Add(attributeName + "_NUMBER_OF_WAYS", Convert.ToString(obj2.NUMBER_OF_WAYS));
                        attributeDict.Add(attributeName + "_REDUNDAND_REMOTE_RACK", Convert.ToString(obj2.REDUNDAND_REMOTE_RACK));
                        attributeDict.Add(attributeName + "_REDUNDAND_REMOTE_SLOT", Convert.ToString(obj2.REDUNDAND_REMOTE_SLOT));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS1", Convert.ToString(obj2.LOCAL_INTERFACE_ADDRESS1));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_ADDRESS2", Convert.ToString(obj2.LOCAL_INTERFACE_ADDRESS2));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY1", Convert.ToString(obj2.LOCAL_INTERFACE_MODULE_WAY1));
                        attributeDict.Add(attributeName + "_LOCAL_INTERFACE_MODULE_WAY2", Convert.ToString(obj2.LOCAL_INTERFACE_MODULE_WAY2));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS1", Convert.ToString(obj2.REMOTE_INTERFACE_ADDRESS1));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_ADDRESS2", Convert.ToString(obj2.REMOTE_INTERFACE_ADDRESS2));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY1", Convert.ToString(obj2.REMOTE_INTERFACE_MODULE_WAY1));
                        attributeDict.Add(attributeName + "_REMOTE_INTERFACE_MODULE_WAY2", Convert.ToString(obj2.REMOTE_INTERFACE_MODULE_WAY2));

                    }
                }
            }
            return attributeDict;
        }

        /// <summary>
        /// Collects module parameters by name through GetFirstParameter and GetNextParameter, which
        /// return a positive value while a parameter was delivered; the flags and index outputs are
        /// not kept. On a repeated name the first value wins. Any exception is logged and the
        /// parameters read so far are returned, and an object that is not IS7Module5 gives an empty
        /// map.
        /// </summary>
        private static Dictionary<string, string> GetAllParameters(object comObject)
        {
            string name, valueString;
            Dictionary<string, string> parameterDict = new Dictionary<string, string>();
            try
            {
                if (comObject is IS7Module5)
                {
                    IS7Module5 module = (comObject as IS7Module5);
                    ModuleIoFlags_t flags;
                    int index;
                    if (module.GetFirstParameter(out name, out valueString, out flags, out index) > 0)
                    {
                        parameterDict.Add(name, Convert.ToString(valueString));
                        while (module.GetNextParameter(out name, out valueString, out flags, out index) > 0)
                        {
                            if (!parameterDict.ContainsKey(name))
                            {
                                parameterDict.Add(name, valueString);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                if (ex is COMException)
                {
                    Log.Basic.Verb("Error reading Parameter.", false);
                    Log.Basic.Verb(ex.ToString(), false);
                }
                else
                {
                    Log.Basic.Warn("Error reading Parameter.", false);
                    Log.Basic.Warn(ex, false);
                }
            }
            return parameterDict;
        }


        /// <summary>
        /// Copies selected CPU parameters to the module node under new attribute names. The first
        /// table maps numeric parameters: OB30 to OB38 execution and priority, local data per
        /// priority class 1 to 29, and system area sizes. The second maps two designation strings.
        /// Only parameters present in the map from GetAllParameters are written, and numeric values
        /// go through Int32.Parse.
        /// </summary>
        private static void ReadS7ModuleProperties(IS7Module s7module, XMLObject xmlModule)
        {
            Dictionary<string, string> s7moduleParameter = GetAllParameters(s7module);
            Dictionary<string, string> xmlModuleNumericProperties = new Dictionary<string, string>();
            Dictionary<string, string> xmlModuleStringProperties = new Dictionary<string, string>();

            xmlModuleNumericProperties.Add("EXECUTION_OB30", "OB30_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB31", "OB31_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB32", "OB32_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB33", "OB33_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB34", "OB34_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB35", "OB35_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB36", "OB36_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB37", "OB37_CycleTime");
            xmlModuleNumericProperties.Add("EXECUTION_OB38", "OB38_CycleTime");
            xmlModuleNumericProperties.Add("PRIORITY_OB30", "OB30_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB31", "OB31_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB32", "OB32_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB33", "OB33_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB34", "OB34_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB35", "OB35_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB36", "OB36_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB37", "OB37_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_OB38", "OB38_Priority");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_1", "LocalData1");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_2", "LocalData2");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_3", "LocalData3");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_4", "LocalData4");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_5", "LocalData5");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_6", "LocalData6");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_7", "LocalData7");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_8", "LocalData8");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_9", "LocalData9");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_10", "LocalData10");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_11", "LocalData11");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_12", "LocalData12");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_13", "LocalData13");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_14", "LocalData14");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_15", "LocalData15");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_16", "LocalData16");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_17", "LocalData17");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_18", "LocalData18");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_19", "LocalData19");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_20", "LocalData20");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_21", "LocalData21");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_22", "LocalData22");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_23", "LocalData23");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_24", "LocalData24");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_25", "LocalData25");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_26", "LocalData26");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_27", "LocalData27");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_28", "LocalData28");
            xmlModuleNumericProperties.Add("PRIORITY_CLASS_29", "LocalData29");
            xmlModuleNumericProperties.Add("SIZE_OF_PROCESS_IMAGE_INPUT", "SystemArea_PII_Quantity");
            xmlModuleNumericProperties.Add("SIZE_OF_PROCESS_IMAGE_OUTPUT", "SystemArea_PIQ_Quantity");
            xmlModuleNumericProperties.Add("NUMBER_OF_S7_TIMERS_FROM_T0", "SystemArea_Timers_Quantity");
            xmlModuleNumericProperties.Add("NUMBER_OF_S7_COUNTERS_FROM_C0", "SystemArea_Counters_Quantity");
            xmlModuleNumericProperties.Add("USER_LOCAL_DATA_AREA", "SystemArea_LocalData_Quantity");
            xmlModuleNumericProperties.Add("NUMBER_OF_MEMORY_BYTES_FROM_MB0", "SystemArea_Memory_Quantity");

            xmlModuleStringProperties.Add("PLANT_DESIGNATION", "CPUPlantDesignation");
            xmlModuleStringProperties.Add("LOCAL_DESIGNATION", "CPULocalDesignation");

            // Each table entry is looked up in the module's parameters; the key is the Step7
            // parameter name and the value the XML attribute name.
            foreach (String key in xmlModuleNumericProperties.Keys)
            {
                String value = xmlModuleNumericProperties[key];
                if (s7moduleParameter.ContainsKey(key))
                {
                    xmlModule.AddAttribute(value, Int32.Parse(s7moduleParameter[key]));
                }
            }

            foreach (String key in xmlModuleStringProperties.Keys)
            {
                String value = xmlModuleStringProperties[key];
                if (s7moduleParameter.ContainsKey(key))
                {
                    xmlModule.AddAttribute(value, s7moduleParameter[key]);
                }
            }

            // ManualStartupType defaults to 100 and is written only when both start-up parameters
            // exist: HOT_RESTART with WARM_RESTART gives 101, COMPLETE_RESTART with COLD_RESTART
            // gives 102, and any other pair stays 100.
            int manualStartuptype = 100;

            if (s7moduleParameter.ContainsKey("STARTUP_AFTER_POWER_ON")
                    && s7moduleParameter.ContainsKey("COLD_RESTART"))
            {
                string valueSPOO = s7moduleParameter["STARTUP_AFTER_POWER_ON"];
                string valueCR = s7moduleParameter["COLD_RESTART"];
                if (valueSPOO.Equals("HOT_RESTART") && valueCR.Equals("WARM_RESTART"))
                {
                    manualStartuptype = 101;
                }
                if (valueSPOO.Equals("COMPLETE_RESTART") && valueCR.Equals("COLD_RESTART"))
                {
                    manualStartuptype = 102;
                }

                xmlModule.AddAttribute("ManualStartupType", manualStartuptype);
            }

            // ClockByte is the parsed MEMORY_BYTE and is written only when CLOCK_MEMORY is exactly
            // the string "1".
            if (s7moduleParameter.ContainsKey("MEMORY_BYTE")
                    && s7moduleParameter.ContainsKey("CLOCK_MEMORY")
                    && s7moduleParameter["CLOCK_MEMORY"].Equals("1"))
            {
                xmlModule.AddAttribute("ClockByte", Int32.Parse(s7moduleParameter["MEMORY_BYTE"]));
            }
        }

        /// <summary>
        /// Turns a reference of the form file.xml&lt;id&gt; into the order number found in that
        /// GSDML file; any other string is returned unchanged. For example
        /// "GSDML-X.xml&lt;DAP1&gt;" splits into the file name "GSDML-X.xml" and the ID "DAP1". If
        /// the registry read fails, the file is missing, no order number is found or reading
        /// throws, the input string is returned.
        /// </summary>
        private static string ConvertGSDMLToMLFB(string inputString)
        {
            String result = inputString;
            if (result.Contains(".xml<") && result.Contains(">"))
            {
                // The split is at the last ".xml<": the file part keeps ".xml", and the rest has
                // all leading and trailing angle brackets trimmed off.
                String gsdml = inputString.Substring(0, inputString.LastIndexOf(".xml<") + 4);
                String gsdmlID = inputString.Substring(inputString.LastIndexOf(".xml<") + 4).Trim(new char[] { '<', '>' });

                try
                {
                    string keypath = @"SOFTWARE\Siemens\AUTSW\STEP7";
                    // OpenSubKey returns null when the key is missing; the exception that follows
                    // is caught below and the input is returned unchanged.
                    object path = Registry.LocalMachine.OpenSubKey(keypath).GetValue("Path");
                    if (path != null)
                    {
                        // Without a Path value the bare file name is kept, and File.Exists then
                        // checks it relative to the current directory.
                        gsdml = path.ToString() + @"\S7DATA\GSD\" + gsdml;
                    }
                }
                catch (Exception ex)
                {
                    Log.Basic.Warn("Error reading Registry for STEP7.", false);
                    Log.Basic.Warn(ex, false);
                    return inputString;
                }
                if (!File.Exists(gsdml))
                {
                    return inputString;
                }
                XmlTextReader r = null;
                try
                {
                    r = new XmlTextReader(gsdml);
                    // With XmlResolver set to null, external DTDs and entities referenced by the
                    // file are not fetched.
                    r.XmlResolver = null;
                    r.MoveToContent();
                    while (r.Read())
                    {
                        // Elements written as empty, self-closing tags are skipped, so the ID has
                        // to be on an element with content; the first such element whose ID equals
                        // gsdmlID starts the inner search.
                        if (r.IsEmptyElement == false)
                        {
                            if (r.MoveToAttribute("ID"))
                            {
                                if (r.GetAttribute("ID").Equals(gsdmlID))
                                {
                                    // From the matching element on, the first node named
                                    // OrderNumber that has a Value attribute supplies the result;
                                    // the inner loop runs on through the rest of the file, not
                                    // only through the matched element's children.
                                    while (r.Read())
                                    {
                                        if (r.Name.Equals("OrderNumber"))
                                        {
                                            if (r.MoveToAttribute("Value"))
                                            {
                                                return r.GetAttribute("Value");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Basic.Warn("Error reading {0} from File {1}.", gsdmlID, gsdml, false);
                    Log.Basic.Warn(ex, false);
                }
                finally
                {
                    // The reader is closed on every path, including the early return of the found
                    // order number.
                    if (r != null)
                        r.Close();
                }
            }
            return inputString;
        }

        #endregion
    }
}
