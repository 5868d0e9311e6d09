/*
 * Holds INI data as a dictionary from section name to key/value pairs and moves it between files
 * and XMLObject trees. ReadINI fills the dictionary from a file, WriteINI writes it back, and
 * GetOverrideObject turns it into an XMLObject whose children are the sections. AddValue is the
 * insert-or-replace step that the other fillers use or mirror. AddValuesFromAttributes maps known
 * CPU attributes into fixed sections when the handler's file is the soft PLC ini, then applies
 * override sections addressed to this file name. AddValuesFromOtherIni merges another handler's
 * data. A later write replaces an earlier one for the same section and key, so the order of calls
 * decides which source wins.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Siemens.Simit.Logging;
namespace Siemens.Simit.SimitESConvertXMLHandler
{
    //Klasse zur Erstellung und zum Einlesen von Ini-dateien für CPU Setup, Prozess-Timing und HLL-Excludes
    public class IniHandler
    {
        /// <summary>
        /// The file-name part of this path also decides whether the soft PLC mapping runs and which
        /// override objects apply to this handler.
        /// </summary>
        public String FileName { get { return this.filename; } }
        private String filename = "";
        //Dictionary key String Section, value als Dictionary key String Keys, values String
        public Dictionary<String, Dictionary<String, String>> sections;
        /// <summary>
        /// Only stores the path; sections stays null until ReadINI or one of the Add methods
        /// creates it.
        /// </summary>
        public IniHandler(String filename)
        {
            this.filename = filename;
        }
        //schreibt die Ini-Datei
        public Boolean WriteINI()
        {
            // An existing file is deleted before the try, so a failure there propagates to the
            // caller. Errors while writing are logged and return false; this includes a null
            // sections when nothing was read or added.
            TextWriter tw = null;
            if (File.Exists(this.filename)) { File.Delete(this.filename); }
            try
            {
                tw = new StreamWriter(this.filename);
                foreach (String section in sections.Keys) 
                {
                    // Each section is written as a [name] header, then its key=value lines, then a
                    // blank separator line. A null value yields "key=" with nothing after it,
                    // which ReadINI reads back as an empty string, not null.
                    tw.WriteLine("[" + section + "]");
                    Dictionary<String, String> tempD = sections[section];
                    foreach (String key in tempD.Keys) 
                    {
                        tw.WriteLine(key + "=" + tempD[key]);
                    }
                    tw.WriteLine();
                }
                return true;
            }
            catch (Exception e) { Log.Basic.Warn(e); return false; }
            finally { if (tw != null) { tw.Close(); } }
        }
        //liest die Ini-Datei
        public Boolean ReadINI()
        {
            // sections is replaced on every call, so earlier entries are dropped even when the
            // file is missing. In that case the method warns and returns false, leaving an empty
            // dictionary rather than null.
            sections = new Dictionary<string, Dictionary<string, string>>();
            TextReader tr = null;
            String tempS; String tempSectionS = null; String[] tempKeyA = null;
            if (File.Exists(this.filename))
            {
                try
                {
                    // From here on, I/O errors are logged and rethrown rather than turned into
                    // false; the reader is closed in finally either way.
                    tr = new StreamReader(this.filename);
                    tempS = tr.ReadLine();
                    while (tempS != null)
                    {
                        tempS = tempS.Trim();
                        if (!tempS.Equals("") && !tempS.StartsWith(";"))//skip empty and comment-lines
                        {
                            if (tempS.StartsWith("[") && tempS.EndsWith("]"))//section-lines
                            {
                                // The brackets are stripped without trimming inside them, so "[
                                // OB1 ]" names the section " OB1 " and "[]" names the empty
                                // section.
                                tempSectionS = tempS.Substring(1, tempS.Length - 2);
                            }
                            else 
                            {
                                // Only the whole line was trimmed, so spaces around '=' stay in
                                // the key and value: "CycleTime = 10" gives key "CycleTime " and
                                // value " 10". Splitting into at most two parts keeps later '='
                                // characters in the value, so a=b=c gives key a and value b=c.
                                tempKeyA = tempS.Split(new char[] { '=' } , 2);
                                String value = null;
                                // Key lines that appear before any section header go into a
                                // section named ROOT.
                                if (tempSectionS == null) { tempSectionS = "ROOT"; }
                                // A line without '=' stores its whole text as a key with a null
                                // value.
                                if (tempKeyA.Length > 1) { value = tempKeyA[1]; }
                                // A key repeated within a section keeps its last value, because
                                // AddValue overwrites.
                                AddValue(tempSectionS, tempKeyA[0], value);
                            }
                        }
                        tempS = tr.ReadLine();
                    }
                    return true;
                }
                catch (Exception e){ Log.Basic.Warn(e); throw; }
                finally { if (tr != null) { tr.Close(); } }
            }
            Log.Basic.Warn("Error reading file {0}! File does not exist!", this.filename);
            return false;
            
        }
        
        //Erstelle Override aus Ini-Datei, erzeugt ein XMLObjekt mit den enthaltenden Informationen
        public XMLObject GetOverrideObject()
        {
            //Erzeuge neues, xml-ähnliches Object fuer Override-Ini
            XMLObject xoi = new XMLObject(Path.GetFileName(this.filename));
            // Requires sections to be set by ReadINI or an Add method. The root is named by the
            // file name without its directory, each section becomes a child named by the section,
            // and each key becomes an attribute. AddValuesFromAttributes reads this same shape
            // back when it sits under an Override object.
            foreach (String section in sections.Keys)
            {
                XMLObject xo = new XMLObject(section);
                foreach (String key in sections[section].Keys)
                {
                    xo.AddAttribute(key, sections[section][key]);
                }
                xoi.AddObject(xo);
            }
            return xoi;
        }
        //Hinzufügen von Eintraegen
        public Boolean AddValue(String sectionString, String keyString, String valueString)
        {   
            // Creating the dictionary lazily lets values be added without a prior ReadINI. A
            // missing section is created, an existing key is overwritten, and the result is always
            // true. Example: AddValue("OB1","CycleTime","100") followed by
            // AddValue("OB1","CycleTime","50") leaves 50.
            if (sections == null) { sections = new Dictionary<string, Dictionary<string, string>>(); }
            Dictionary<String, String> tempSection;
            if (sections.ContainsKey(sectionString))    //the section exists
            {
                tempSection = sections[sectionString];
            }
            else            //the section doesn't exist
            {
                tempSection = new Dictionary<String, String>();
                sections.Add(sectionString, tempSection);
            }
            if (tempSection.ContainsKey(keyString))    //the key exists
            {
                tempSection[keyString] = valueString;
            }
            else            //the key doesn't exist
            {
                tempSection.Add(keyString, valueString);
            }
            return true;
        }
        //Hinzufügen von Eintraegen aus den Attributen der uebergebenen XMLObjekte
        public Boolean AddValuesFromAttributes(XMLObject xobi)
        {
            //für IniHandler softplc.ini Datei
            if ( Path.GetFileName( this.filename ).ToLower().Equals( VCFileGenerator.SOFTPLC_INI.ToLower() ) )
            {
                // This mapping is reached only when the handler's file name, ignoring directory
                // and case, equals VCFileGenerator.SOFTPLC_INI. Each attribute key is compared
                // with every literal below, exactly and case-sensitively. A match writes only when
                // its typed GetAttribute call returns true; a key that matches no literal writes
                // nothing.
                foreach( String key in xobi.Attribute.Keys )
                {
                    // Attributes read as int are written back through ToString, those read as bool
                    // become 1 or 0, and those read as strings are copied unchanged.
                    String tempS = "";
                    int temp = 0;
                    Boolean tempB = false;
                    //OB-CycleTime
                    if ( key.Equals( "OB1_CycleTime" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "OB1" , "CycleTime" , temp.ToString() ); }
                    //OB-FreezeBlock
                    if ( key.Equals( "OB1_FreezeBlock" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB1" , "FrezeBlock" , tempS ); }
                    // The OB30 to OB38 cycle times, like their priorities below, are read as
                    // strings and copied unchanged, whereas OB1_CycleTime above is read as an int.
                    // Each goes to section OBn, so a block's CycleTime and Priority share one
                    // section.
                    if ( key.Equals( "OB30_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB30" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB31_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB31" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB32_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB32" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB33_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB33" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB34_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB34" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB35_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB35" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB36_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB36" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB37_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB37" , "CycleTime" , tempS ); }
                    if ( key.Equals( "OB38_CycleTime" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB38" , "CycleTime" , tempS ); }
                    //OBn_Priority
                    if ( key.Equals( "OB30_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB30" , "Priority" , tempS ); }
                    if ( key.Equals( "OB31_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB31" , "Priority" , tempS ); }
                    if ( key.Equals( "OB32_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB32" , "Priority" , tempS ); }
                    if ( key.Equals( "OB33_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB33" , "Priority" , tempS ); }
                    if ( key.Equals( "OB34_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB34" , "Priority" , tempS ); }
                    if ( key.Equals( "OB35_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB35" , "Priority" , tempS ); }
                    if ( key.Equals( "OB36_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB36" , "Priority" , tempS ); }
                    if ( key.Equals( "OB37_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB37" , "Priority" , tempS ); }
                    if ( key.Equals( "OB38_Priority" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "OB38" , "Priority" , tempS ); }
                    //OB-LocalData1-29
                    if ( key.Equals( "LocalData1" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData1" , tempS ); }
                    // Only LocalData1 to LocalData29 are mapped; they keep their names as keys in
                    // section Priority-Classes, so LocalData30 or localdata1 write nothing.
                    if ( key.Equals( "LocalData2" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData2" , tempS ); }
                    if ( key.Equals( "LocalData3" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData3" , tempS ); }
                    if ( key.Equals( "LocalData4" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData4" , tempS ); }
                    if ( key.Equals( "LocalData5" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData5" , tempS ); }
                    if ( key.Equals( "LocalData6" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData6" , tempS ); }
                    if ( key.Equals( "LocalData7" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData7" , tempS ); }
                    if ( key.Equals( "LocalData8" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData8" , tempS ); }
                    if ( key.Equals( "LocalData9" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData9" , tempS ); }
                    if ( key.Equals( "LocalData10" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData10" , tempS ); }
                    if ( key.Equals( "LocalData11" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData11" , tempS ); }
                    if ( key.Equals( "LocalData12" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData12" , tempS ); }
                    if ( key.Equals( "LocalData13" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData13" , tempS ); }
                    if ( key.Equals( "LocalData14" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData14" , tempS ); }
                    if ( key.Equals( "LocalData15" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData15" , tempS ); }
                    if ( key.Equals( "LocalData16" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData16" , tempS ); }
                    if ( key.Equals( "LocalData17" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData17" , tempS ); }
                    if ( key.Equals( "LocalData18" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData18" , tempS ); }
                    if ( key.Equals( "LocalData19" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData19" , tempS ); }
                    if ( key.Equals( "LocalData20" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData20" , tempS ); }
                    if ( key.Equals( "LocalData21" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData21" , tempS ); }
                    if ( key.Equals( "LocalData22" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData22" , tempS ); }
                    if ( key.Equals( "LocalData23" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData23" , tempS ); }
                    if ( key.Equals( "LocalData24" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData24" , tempS ); }
                    if ( key.Equals( "LocalData25" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData25" , tempS ); }
                    if ( key.Equals( "LocalData26" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData26" , tempS ); }
                    if ( key.Equals( "LocalData27" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData27" , tempS ); }
                    if ( key.Equals( "LocalData28" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData28" , tempS ); }
                    if ( key.Equals( "LocalData29" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "Priority-Classes" , "LocalData29" , tempS ); }

                    //CPUSetup HSystem
                    if ( key.Equals( "HSystem" ) && xobi.GetAttribute( key , out tempB ) )
                    {
                        // Any HSystem attribute that reads as a boolean also forces MainRack and
                        // MasterCPU to 1, even when HSystem itself is false.
                        AddValue( "StartUp" , "HSystem" , ( tempB ? 1 : 0 ).ToString() );
                        AddValue( "StartUp" , "MainRack" , "1" );   //muss gesetzt sein
                        AddValue( "StartUp" , "MasterCPU" , "1" ); //muss gesetzt sein
                    }
                    //CPUSetup FSystem
                    if ( key.Equals( "FSystem" ) && xobi.GetAttribute( key , out tempB ) ) { AddValue( "StartUp" , "FSystem" , ( tempB ? 1 : 0 ).ToString() ); }
                    //CPUSetup SLevel
                    if ( key.Equals( "SLevel" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "SLevel" , temp.ToString() ); }
                    //CPUSetup Akkus
                    if ( key.Equals( "NumberOfAkku" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "Akkus" , temp.ToString() ); }
                    //CPUSetup TimeSliceMilliSec
                    if ( key.Equals( "TimeSliceMilliSec" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "TimeSliceMilliSec" , temp.ToString() ); }
                    //CPUSetup CPUPlantDesignation
                    if ( key.Equals( "CPUPlantDesignation" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "CPUPlantDesignation" , tempS ); }
                    //CPUSetup CPUSerialNumber
                    if ( key.Equals( "CPUSerialNumber" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "CPUSerialNumber" , tempS ); }
                    //CPUSetup MemCardSerialNumber
                    if ( key.Equals( "MemCardSerialNumber" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "MemCardSerialNumber" , tempS ); }
                    //CPUSetup CPUTypeName
                    if ( key.Equals( "CPUTypeName" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "CPUTypeName" , tempS ); }
                    //CPUSetup CPUManufacturerID
                    if ( key.Equals( "CPUManufacturerID" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "CPUManufacturerId" , temp.ToString() ); }
                    //CPUSetup CPUProfileID
                    if ( key.Equals( "CPUProfileID" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "CPUProfileId" , temp.ToString() ); }
                    //CPUSetup CPUProfileSpecificType
                    if ( key.Equals( "CPUProfileSpecificType" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "CPUProfileSpecificType" , temp.ToString() ); }
                    //CPUSetup CPUOEMID
                    if ( key.Equals( "CPUOEMID" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "CPUOEMID" , temp.ToString() ); }
                    //CPUSetup CPULocalDesignation
                    if ( key.Equals( "CPULocalDesignation" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "CPULocalDesignation" , tempS ); }
                    //CPUSetup WaitForTimeSlice
                    if ( key.Equals( "WaitForTimeSlice" ) && xobi.GetAttribute( key , out tempB ) ) { AddValue( "StartUp" , "WaitForTimeSlice" , ( tempB ? "1" : "0" ) ); }
                    //CPUSetup ManualStartupType --Neustartoption
                    if ( key.Equals( "ManualStartupType" ) && xobi.GetAttribute( key , out temp ) )
                    {
                        // ManualStartupType codes 100, 101 and 102 become 0, 1 and 2, and any
                        // other value falls back to 0; for example, 101 is written as
                        // ManualStartupType=1. S7Clock below is normalised in a similar way: any
                        // value other than UT is written as LT.
                        int tempNr = 0;
                        if ( temp==100 ) { tempNr = 0; }
                        if ( temp==101 ) { tempNr = 1; }
                        if ( temp==102 ) { tempNr = 2; }
                        AddValue( "StartUp" , "ManualStartupType" , tempNr.ToString() );
                    }
                    //CPUSetup ClockByte
                    if ( key.Equals( "ClockByte" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "StartUp" , "ClockByte" , temp.ToString() ); }
                    //CPUSetup S7Clock
                    if ( key.Equals( "S7Clock" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "S7Clock" , tempS.Equals( "UT" ) ? "UT" : "LT" ); }
                    //SSL01110001 Module Offset22=BGTyp
                    if ( key.Equals( "Module_BGTyp" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110001" , "Offset22" , temp.ToString() ); }
                    //SSL01110001 Module Offset24=Ausbg1
                    if ( key.Equals( "Module_Ausbg1" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110001" , "Offset24" , temp.ToString() ); }
                    //SSL01110001 Module Offset26=Ausbg2
                    if ( key.Equals( "Module_Ausbg2" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110001" , "Offset26" , temp.ToString() ); }
                    //SSL01110006 Hardware Offset22=BGTyp
                    if ( key.Equals( "Hardware_BGTyp" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110006" , "Offset22" , temp.ToString() ); }
                    //SSL01110006 Hardware Offset24=Ausbg1
                    if ( key.Equals( "Hardware_Ausbg1" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110006" , "Offset24" , temp.ToString() ); }
                    //SSL01110006 Hardware Offset26=Ausbg2
                    if ( key.Equals( "Hardware_Ausbg2" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110006" , "Offset26" , temp.ToString() ); }
                    //SSL01110007 Firmware Offset22=BGTyp
                    if ( key.Equals( "Firmware_BGTyp" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110007" , "Offset22" , temp.ToString() ); }
                    //SSL01110007 Firmware Offset24=Ausbg1
                    if ( key.Equals( "Firmware_Ausbg1" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110007" , "Offset24" , temp.ToString() ); }
                    //SSL01110007 Firmware Offset26=Ausbg2
                    if ( key.Equals( "Firmware_Ausbg2" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01110007" , "Offset26" , temp.ToString() ); }

                    //SSL01140001 SystemArea Offset04=PII-Quantity
                    if ( key.Equals( "SystemArea_PII_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01140001" , "Offset04" , temp.ToString() ); }
                    //SSL01140002 SystemArea Offset04=PIQ-Quantity
                    if ( key.Equals( "SystemArea_PIQ_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01140002" , "Offset04" , temp.ToString() ); }
                    //RETENTIVE Timers
                    if ( key.Equals( "SystemArea_Timers_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "RETENTIVE" , "Timers" , temp.ToString() ); }
                    //RETENTIVE Counter
                    if ( key.Equals( "SystemArea_Counters_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "RETENTIVE" , "Counters" , temp.ToString() ); }
                    //SSL01140006 SystemArea Offset04=LocalData-Quantity
                    if ( key.Equals( "SystemArea_LocalData_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01140006" , "Offset04" , temp.ToString() ); }
                    //RETENTIVE Flags/Memory
                    if ( key.Equals( "SystemArea_Memory_Quantity" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "RETENTIVE" , "Flags" , temp.ToString() ); }

                    //SSL01150800 OB
                    if ( key.Equals( "OB_MaxAnz" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150800" , "Offset02" , temp.ToString() ); }
                    // The OB, DB, SDB, FC and FB limits all follow one pattern: MaxAnz goes to
                    // Offset02, MaxLng to Offset04 and Maxabl to Offset06 of that block type's SSL
                    // section.
                    if ( key.Equals( "OB_MaxLng" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150800" , "Offset04" , temp.ToString() ); }
                    if ( key.Equals( "OB_Maxabl" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150800" , "Offset06" , temp.ToString() ); }
                    //SSL01150A00 DB
                    if ( key.Equals( "DB_MaxAnz" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150A00" , "Offset02" , temp.ToString() ); }
                    if ( key.Equals( "DB_MaxLng" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150A00" , "Offset04" , temp.ToString() ); }
                    if ( key.Equals( "DB_Maxabl" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150A00" , "Offset06" , temp.ToString() ); }
                    //SSL01150B00 SDB
                    if ( key.Equals( "SDB_MaxAnz" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150B00" , "Offset02" , temp.ToString() ); }
                    if ( key.Equals( "SDB_MaxLng" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150B00" , "Offset04" , temp.ToString() ); }
                    if ( key.Equals( "SDB_Maxabl" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150B00" , "Offset06" , temp.ToString() ); }
                    //SSL01150C00 FC
                    if ( key.Equals( "FC_MaxAnz" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150C00" , "Offset02" , temp.ToString() ); }
                    if ( key.Equals( "FC_MaxLng" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150C00" , "Offset04" , temp.ToString() ); }
                    if ( key.Equals( "FC_Maxabl" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150C00" , "Offset06" , temp.ToString() ); }
                    //SSL01150E00 FB
                    if ( key.Equals( "FB_MaxAnz" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150E00" , "Offset02" , temp.ToString() ); }
                    if ( key.Equals( "FB_MaxLng" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150E00" , "Offset04" , temp.ToString() ); }
                    if ( key.Equals( "FB_Maxabl" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "SSL01150E00" , "Offset06" , temp.ToString() ); }

                    //Memory
                    if ( key.Equals( "WorkRAM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "WorkRAM" , temp.ToString() ); }
                    // Memory sizes are read as ints and keep their attribute names as keys in
                    // section Memory.
                    if ( key.Equals( "LoadInternRAM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "LoadInternRAM" , temp.ToString() ); }
                    if ( key.Equals( "LoadExternRAM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "LoadExternRAM" , temp.ToString() ); }
                    if ( key.Equals( "WorkFEPROM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "WorkFEPROM" , temp.ToString() ); }
                    if ( key.Equals( "LoadInternFEPROM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "LoadInternFEPROM" , temp.ToString() ); }
                    if ( key.Equals( "LoadExternFEPROM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "LoadExternFEPROM" , temp.ToString() ); }
                    if ( key.Equals( "WorkCodeRAM" ) && xobi.GetAttribute( key , out temp ) ) { AddValue( "Memory" , "WorkCodeRAM" , temp.ToString() ); }

                    //HLL-Functions ExcludedBlocks
                    if ( key.Equals( "ExcludedBlocks" ) )
                    {
                        // The list is split on commas without trimming, and empty entries are
                        // skipped. So "FC1,,FC2" adds FC1 and FC2, while "FC1, FC2" adds FC1 and "
                        // FC2" with a leading space.
                        String tempStr = "";
                        xobi.GetAttribute( key , out tempStr );
                        String[] blocks = tempStr.Split( ',' );
                        foreach ( String blockName in blocks )
                        {
                            if ( blockName.Length > 0 )
                            {
                                // Every listed block gets the same value, SoftPlc7_SYF,NOP, so
                                // only the key tells the entries apart.
                                AddValue( "HLL-Functions" , blockName , "SoftPlc7_SYF,NOP" );
                            }
                        }
                    }
                    // LicenseNumber and LicenseNumberIP go to StartUp as LICNUM and LICPRV, and a
                    // null string is written as an empty value.
                    if ( key.Equals( "LicenseNumber" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "LICNUM" , tempS != null ? tempS : "" ); }
                    if ( key.Equals( "LicenseNumberIP" ) && xobi.GetAttribute( key , out tempS ) ) { AddValue( "StartUp" , "LICPRV" , tempS != null ? tempS : "" ); }
                }
            }

            //für IniHandler Override-Ini Datei
            foreach ( XMLObject xo in xobi.Objects )
            {
                // This part runs for every handler, whatever its file name. It runs after the soft
                // PLC mapping, so an override entry replaces a mapped value with the same section
                // and key. Only direct children of type Override are searched.
                if ( xo.Type.Equals( "Override" ) )
                {
                    foreach ( XMLObject oxo in xo.Objects )
                    {
                        // Inside an Override object, only children whose Type matches this
                        // handler's file name, ignoring case, are applied; this lets one Override
                        // hold data for several ini files.
                        if ( oxo.Type.ToLower().Equals( Path.GetFileName( this.filename ).ToLower() ) )
                        {
                            String section = "";
                            String key = "";
                            String value = "";
                            foreach ( XMLObject sxo in oxo.Objects )
                            {
                                // Each child of the matched object is one section named by its
                                // Type, and each of its attributes becomes a key in it.
                                section = sxo.Type;
                                foreach ( XMLAttribute xoa in sxo.Attribute.Values )
                                {
                                    // The key is taken from each XMLAttribute's name and looked up
                                    // again as a string; the value is added only when that lookup
                                    // returns true.
                                    key = xoa.name;
                                    if ( sxo.GetAttribute( key , out value ) )
                                    {
                                        AddValue( section , key , value );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Always returns true, whether or not anything was added.
            return true;
        }
        //Hinzufügen von Eintraegen aus einer anderen Ini-Datei
        public Boolean AddValuesFromOtherIni(IniHandler other)
        {
            // Merges other into this handler, and other's values win. Requires other.sections to
            // be set. Example: this OB1 has CycleTime=100, other OB1 has CycleTime=50 and
            // Priority=2, giving CycleTime=50 and Priority=2 here.
            if (sections == null) { sections = new Dictionary<string, Dictionary<string, string>>(); }
            foreach (String section in other.sections.Keys)
            {
                // A fresh dictionary is used only for a section that is new here; an existing
                // section is updated in place. Either way other's dictionaries are never shared,
                // so later changes to other do not reach this handler.
                Dictionary<String, String> tempSection = new Dictionary<String, String>();
                if (sections.ContainsKey(section))        //the section already exists
                {
                        tempSection = sections[section];
                }
                foreach (String key in other.sections[section].Keys)
                {
                    if (tempSection.ContainsKey(key))       //the key already exists
                    {
                        // Removing and then adding replaces the value, the same overwrite that
                        // AddValue performs.
                        tempSection.Remove(key);
                    }
                    tempSection.Add(key, other.sections[section][key]);
                }
                // A new section is attached only after all its keys are copied; an existing one is
                // already in sections.
                if (!sections.ContainsKey(section))
                { sections.Add(section, tempSection); }
            }
            return true;
        }
    }
}
