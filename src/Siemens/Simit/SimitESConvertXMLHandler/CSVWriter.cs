/*
 * Flattens a station's hardware tree into semicolon-separated address rows and writes them to a
 * file. The constructor does the whole conversion. createLines starts each top-level IO system.
 * writeHWIOSubSystemLines walks systems, devices, modules and submodules, carries area, subnet,
 * master, slave, slot and subslot values down the tree, and recurses into any IO system that a
 * module names. writeAddressLines turns each address node into a row. AddLine folds rows that
 * share their first six columns into one. The handledIOSystems list is shared by the top-level
 * loop and the recursion, so each system number is expanded at most once. WriteCSV must be called
 * afterwards to put the rows on disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Siemens.Simit.Logging;
namespace Siemens.Simit.SimitESConvertXMLHandler
{
 public class CSVWriter
 {
     /// <summary>
     /// AddLine splits on this character, while GetLine and AddLine join with a literal ";", so the
     /// two must stay equal.
     /// </summary>
     public const char CSV_SEPARATOR = ';';
     private String filename;
     /// <summary>
     /// Rows are kept in insertion order, except that a merged row is moved to the end; WriteCSV
     /// writes them as they stand.
     /// </summary>
     private List<String> lines = new List<string>();
     /// <summary>
     /// The number check comes before a system is walked, so neither the recursion nor the
     /// top-level loop expands the same number twice.
     /// </summary>
     private List<int> handledIOSystems = new List<int>();

     /// <summary>
     /// Column order that AddLine relies on: 0-5 locate the address (area to subslot), 6-7 are
     /// input address and length, 8-9 output address and length. Example: area 2, subnet 1, master
     /// 2, slave 3, slot 4, subslot 1, output at 256 with 2 bytes gives 2;1;2;3;4;1;0;0;256;2.
     /// </summary>
     private String GetLine( long Area , int SubnetID , int MasterAdress , int SlaveNbr , int SlotNbr , int SubSlotNbr , long InAdr , long InLen , long OutAdr , long OutLen )
     {
         return Area + ";" + SubnetID + ";" + MasterAdress + ";" + SlaveNbr + ";" + SlotNbr + ";" + SubSlotNbr + ";" + InAdr + ";" + InLen + ";" + OutAdr + ";" + OutLen;
     }
     public CSVWriter(String filename , XMLObject station)
     {
         this.filename = filename;
         createLines( station );
     }
     /// <summary>
     /// Starts a level-1 walk for each HWIOSystem directly under the station whose number is not
     /// yet handled, with that number as the initial subnet ID. Systems already reached through
     /// recursion from an earlier system are skipped. Always returns true.
     /// </summary>
     private Boolean createLines( XMLObject station )
     {
         int nbr = 0;
         //Start mit Hauptsystem
         foreach ( XMLObject ch in station.Objects )
         {
             if ( ch.Type.Equals( "HWIOSystem" ) && ch.GetAttribute( "IOSystemNumber" , out nbr ) && !handledIOSystems.Contains( nbr ) )
             {
                 //Master-System
                 writeHWIOSubSystemLines( station , nbr , 1 , 0 , nbr , 0 , 0 , 0 , 0 );
                 handledIOSystems.Add( nbr );
             }
         }
         return true;
     }
     /// <summary>
     /// Finds the HWIOSystem numbered subSystem among the station's direct children and emits a row
     /// for every address beneath it. Location values arrive by value, so changes here never reach
     /// the caller. Below level 3 they are read from attributes and cleared after each node; from
     /// level 3 on, area, subnet and slave are inherited and slots are counted instead of read.
     /// </summary>
     private void writeHWIOSubSystemLines(XMLObject station, int subSystem, int level, long Area, int SubnetID, int MasterAdress, int SlaveNbr, int SlotNbr, int SubSlotNbr)
     {
         int nbr = 0;
         String tempS = "";
         Boolean isload = false;
         if (station.GetAttribute("Type", out tempS))
         {
             if (tempS.Equals("S7300"))
             {
                 isload = true;
             }
         }
         else
         {
             isload = false;
         }

         foreach ( XMLObject ch1 in station.Objects )
         {
             if ( ch1.Type.Equals( "HWIOSystem" ) )
             {
                 if ( ch1.GetAttribute( "IOSystemNumber" , out nbr ) )
                 {
                     // A HWIOSystem without an IOSystemNumber attribute is not skipped by this
                     // check, so it is walked on every call.
                     if ( handledIOSystems.Contains( nbr ) || subSystem != nbr )
                     {
                         continue;   //weiter suchen da dieses System nicht das uebergebene System darstellt
                     }
                     if ( level < 3 )
                     {
                         SubnetID = nbr;
                     }
                     // The system is marked before its children are walked, so a module that
                     // points back at this system recurses into nothing instead of looping.
                     handledIOSystems.Add( subSystem );
                 }
                 //Bereich
                 if ( ch1.GetAttribute( "IOSystemType" , out tempS ) )
                 {
                     // isload is true only when the station Type is exactly S7300. Central gives
                     // area 1 on such a station and 0 otherwise, Profibus gives 2 and Profinet
                     // 0x15 (21); any other type keeps the inherited area.
                     if ( level < 3 ) 
                     {
                         if ( tempS.Equals( "Central" ) )
                         {
                             Area = isload ? 1 : 0; //S7-300 Load: Nbr=1, others Nbr = 0
                         }
                         if ( tempS.Equals( "Profibus" ) )
                         {
                             Area = 0x02;
                         }
                         if ( tempS.Equals( "Profinet" ) )
                         {
                             Area = 0x15;
                         }
                     }
                 }
                 // Unlike the other location values, the master address is taken at every level.
                 if ( ch1.GetAttribute( "IOSystemMasterAdress" , out nbr ) ) { MasterAdress = nbr; }
                 foreach ( XMLObject ch2 in ch1.Objects )
                 {
                     //in SlaveNbr
                     if ( ch2.GetAttribute( "StationNumber" , out nbr ) )
                     {
                         if ( level < 3 )
                         {
                             SlaveNbr = nbr;
                         }
                     }
                     if ( ch2.Type.Equals( "HWAddress" ) )
                     {
                         //hole Adressdaten
                         writeAddressLines( ch2 , Area , SubnetID , MasterAdress , SlaveNbr , SlotNbr , SubSlotNbr );
                     }
                     if ( ch2.Type.Equals( "HWDevice" ) )
                     {
                         foreach ( XMLObject ch3 in ch2.Objects )
                         {
                             //in SlotNbr
                             if ( ch3.GetAttribute( "SlotNumber" , out nbr ) )
                             {
                                 if ( level < 3 ) //es ist nicht S7_300_IO im Einsatz, dort wird SlotNr zurückgesetzt und an SubSlot-Nbr gehängt
                                 {
                                     SlotNbr = nbr;
                                 }
                                 else //Fall S7_300_IO
                                 {
                                     // Example: a level-3 call entered with SlotNbr 4 numbers the
                                     // children that carry a SlotNumber as 5, 6, 7 in order,
                                     // whatever their SlotNumber values are.
                                     SlotNbr=SlotNbr+1;
                                 }
                             }
                             if ( ch3.Type.Equals( "HWAddress" ) )
                             {
                                 //hole Adressdaten
                                 writeAddressLines( ch3 , Area , SubnetID , MasterAdress , SlaveNbr , SlotNbr , SubSlotNbr );
                             }
                             // A module's subsystem starts at slot 0 when called from level 1 and
                             // at the current slot from deeper levels. A submodule's subsystem
                             // starts at slot 1 from level 1. The subslot always restarts at 0.
                             if ( ch3.Type.Equals( "HWModule" ) )
                             {
                                 //Modul Systemnummer suchen
                                 if ( ch3.GetAttribute( "HWIOSubSystemNumber" , out nbr ) )
                                 {
                                     //recursiv Submodule suchen
                                     writeHWIOSubSystemLines( station , nbr , level + 1 , Area , SubnetID , MasterAdress , SlaveNbr , level == 1 ? 0 : SlotNbr , 0 );
                                 }
                                 foreach ( XMLObject ch4 in ch3.Objects )
                                 {
                                     //in SubSlotNbr
                                     if ( ch4.GetAttribute( "SubSlotNumber" , out nbr ) ) { SubSlotNbr = nbr; }
                                     if ( ch4.Type.Equals( "HWAddress" ) )
                                     {
                                         //hole Adressdaten
                                         writeAddressLines( ch4 , Area , SubnetID , MasterAdress , SlaveNbr , SlotNbr , SubSlotNbr );
                                     }
                                     if ( ch4.Type.Equals( "HWSubModule" ) )
                                     {
                                         //Modul Systemnummer suchen
                                         if ( ch4.GetAttribute( "HWIOSubSystemNumber" , out nbr ) )
                                         {
                                             //recursiv Submodule suchen
                                             writeHWIOSubSystemLines( station , nbr , level + 1 , Area , SubnetID , MasterAdress , SlaveNbr , level == 1 ? 1 : SlotNbr , 0 );
                                         }
                                         foreach ( XMLObject ch5 in ch4.Objects )
                                         {
                                             if ( ch5.Type.Equals( "HWAddress" ) )
                                             {
                                                 //hole Adressdaten
                                                 writeAddressLines( ch5 , Area , SubnetID , MasterAdress , SlaveNbr , SlotNbr , SubSlotNbr );
                                             }
                                         }
                                     }
                                     // Cleared after every module child, so a subslot number read
                                     // for one submodule does not carry over to the next.
                                     SubSlotNbr = 0;
                                 }
                             }  
                             // Clearing slot, slave, subnet and master after each node below level
                             // 3 means a sibling without its own attribute reports 0, not the
                             // previous sibling's number.
                             if ( level < 3 ) { SlotNbr = 0; }
                         }
                     }
                     if ( level < 3 ) { SlaveNbr = 0; }
                 }
                 if ( level < 3 ) { SubnetID = 0; }
                 if ( level < 3 ) { MasterAdress = 0; }
             }
         }
     }
     private void writeAddressLines( XMLObject address , long Area , int SubnetID , int MasterAdress , int SlaveNbr , int SlotNbr , int SubSlotNbr )
     {
         long inAdr = 0;
         long inLen = 0;
         long outAdr = 0;
         long outLen = 0;
         String tempS = "";
         // Any Direction other than IN fills the output pair; the unused pair stays 0;0.
         address.GetAttribute( "Direction" , out tempS );
         //Eingang
         if ( tempS.Equals( "IN" ) )
         {
             // With LengthSize BIT the length is rounded up to whole bytes, with a minimum of 1:
             // 12 bits gives (12+7)/8 = 2, and 0 bits gives 1. The output branch does the same.
             int tempI = 0; String tempLengthSizeS = "";
             //in AdrOfs
             if ( address.GetAttribute( "LogicalAddress" , out tempI ) ) { inAdr = tempI; }

             //in Length
             if ( address.GetAttribute( "Length" , out tempI ) ) { inLen = tempI; }
			 //hol LengthSize
             if ( address.GetAttribute( "LengthSize" , out tempLengthSizeS ) && tempLengthSizeS.Equals("BIT") ) { inLen = Math.Max( 1 , ( inLen + 7 ) / 8 ); }
         }
         //Ausgang
         else
         {
             int tempI = 0; String tempLengthSizeS = "";
             //out AdrOfs
             if ( address.GetAttribute( "LogicalAddress" , out tempI ) ) { outAdr = tempI; }
             //out Length
             if ( address.GetAttribute( "Length" , out tempI ) ) { outLen = tempI; }
			 //hol LengthSize
             if ( address.GetAttribute( "LengthSize" , out tempLengthSizeS ) && tempLengthSizeS.Equals("BIT") ) { outLen = Math.Max( 1 , ( outLen + 7 ) / 8 ); }
         }
         AddLine( GetLine( Area , SubnetID , MasterAdress , SlaveNbr , SlotNbr , SubSlotNbr , inAdr , inLen , outAdr , outLen ) );
     }
     //fügt Zeile ein.
     //Wenn vorher schon eine Zeile mit der Area und den Adressen vorhanden ist, wird die Zeile erweitert,
     //eine neue wird nicht eingefügt.
     //Eingang bleibt Eingang, Ausgang bleibt Ausgang.
     //die neuen Daten werden so eingefügt, dass die Adressen größer (bzw. unverändert) bleiben.
     //ist nur im bestehenden Datensatz der Ausgang vorhanden, wird vom neuen nur der Eingang benutzt.
     //ist nur im neuen Datensatz der Ausgang vorhanden, wird nur der Ausgang eingefügt.
     private Boolean AddLine( String line )
     {
         String[] newLine = line.Split( CSV_SEPARATOR );
         foreach ( String s in lines )
         {
             String[] oldLine = s.Split( CSV_SEPARATOR );
             // Only columns 0-5 (area through subslot) are compared; the Length > 9 check keeps
             // indices 6-9 valid for the merge.
             if ( oldLine.Length > 9 && oldLine.Length == newLine.Length && oldLine[0].Equals( newLine[0] ) && oldLine[1].Equals( newLine[1] ) && oldLine[2].Equals( newLine[2] ) && oldLine[3].Equals( newLine[3] ) && oldLine[4].Equals( newLine[4] ) && oldLine[5].Equals( newLine[5] ) )
             {
                 String neu = oldLine[0] + ";" + oldLine[1] + ";" + oldLine[2] + ";" + oldLine[3] + ";" + oldLine[4] + ";" + oldLine[5] + ";";
                 // A pair counts as present when its length is not "0", and the old pair wins when
                 // both are present. Example: old 2;1;2;3;4;0;10;2;0;0 and new
                 // 2;1;2;3;4;0;0;0;20;4 give 2;1;2;3;4;0;10;2;20;4.
                 if ( !oldLine[7].Equals( "0" ) ) { neu = neu + oldLine[6] + ";" + oldLine[7] + ";"; }
                 else { neu = neu + newLine[6] + ";" + newLine[7] + ";"; }
                 if ( !oldLine[9].Equals( "0" ) ) { neu = neu + oldLine[8] + ";" + oldLine[9]; }
                 else { neu = neu + newLine[8] + ";" + newLine[9]; }
                 // Returning right after the change means the foreach never continues over a
                 // modified list.
                 lines.Remove( s );
                 lines.Add( neu );
                 return true;
             }
         }
         lines.Add( line );
         return true;
     }
     public Boolean WriteCSV()
     {
         TextWriter tw = null;
         // The delete runs before the try, so an error while deleting reaches the caller. Errors
         // while opening or writing are logged and return false, and the writer is closed in
         // finally on both paths.
         if (File.Exists(this.filename)) { File.Delete(this.filename); }
         try
         {
             tw = new StreamWriter(this.filename);
             foreach (String line in lines) { tw.WriteLine(line); }
             return true;
         }
         catch (Exception e) { Log.Basic.Warn(e); return false; }
         finally { if (tw != null) { tw.Close(); } }
     }
 }
}
