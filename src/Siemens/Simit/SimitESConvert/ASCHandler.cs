using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace Siemens.Simit.SimitESConvert
{

    public class ASCHandler
    {
        const int ASC_LENGTH_HEAD = 4;
        const int ASC_LENGTH_SYMBOL = 24;
        const int ASC_LENGTH_ADDRESS = 12;
        const int ASC_LENGTH_DATATYPE = 10;
        const int ASC_LENGTH_COMMENT = 80;


        /// <summary>
        /// Turns each 130-char line of a symbol table export into one HWSymbolSignal child; lines
        /// of other lengths are ignored.
        /// </summary>
        public static XMLObject ReadHWSymbolTable(String filename)
        {
            XMLObject symboltable = new XMLObject("HWSymbolTable");

            StreamReader sr = null;
            try
            {
                //ASCII - encoding is needed for STEP7-ASC-File
                //Siemens-ANSI-Characterset is 1252
                sr = new StreamReader(filename, System.Text.Encoding.GetEncoding(1252));
                String line = null;
                while (!sr.EndOfStream)
                {
                    // A bad line is skipped without stopping the rest of the file.
                    try
                    {
                        line = sr.ReadLine();
                        if (String.IsNullOrEmpty(line))
                            continue;

                        //check for valid length of Line
                        //the line should have exactly 130 Chars
                        if (line.Length != (ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL + ASC_LENGTH_ADDRESS + ASC_LENGTH_DATATYPE + ASC_LENGTH_COMMENT))
                            continue;

                        //every line is made by
                        // [4 Chars]    HEAD
                        // [24 Chars]   SYMBOL
                        // [12 Chars]   ADDRESS
                        // [10 Chars]   DATATYPE
                        // [80 Chars]   COMMENT

                        XMLObject hwsymbolsignal = new XMLObject("HWSymbolSignal");
                        // Field offsets add up: symbol starts at 4, address at 28, datatype at 40,
                        // comment at 50, giving 130 chars in total.
                        hwsymbolsignal.AddAttribute("Symbol", line.Substring(ASC_LENGTH_HEAD, ASC_LENGTH_SYMBOL).Trim());
                        //Ab V5.3 keine Leerzeichen in Symbolnamen erlaubt
                        hwsymbolsignal.AddAttribute("Address", line.Substring(ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL, ASC_LENGTH_ADDRESS).Replace(" ", "").Trim());
                        hwsymbolsignal.AddAttribute("Datatype", line.Substring(ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL + ASC_LENGTH_ADDRESS, ASC_LENGTH_DATATYPE).Replace(" ", "").Trim());
                        hwsymbolsignal.AddAttribute("Comment", line.Substring(ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL + ASC_LENGTH_ADDRESS + ASC_LENGTH_DATATYPE, ASC_LENGTH_COMMENT).Trim());
                        symboltable.AddObject(hwsymbolsignal);
                    }
                    catch  { }
                }
            }
            finally 
            {
                try
                {
                    // sr stays null when opening the file fails; the resulting exception is caught
                    // and written to the console, and the open error goes on to the caller.
                    sr.Close();
                }
                catch(Exception e) 
                {
                    Console.WriteLine(e);
                }
            }

            // A bad line is skipped; a file that cannot be opened or read throws.
            return symboltable;
        }

        /// <summary>
        /// Maps data block symbol names to their DB numbers, using the same fixed-width layout as
        /// ReadHWSymbolTable.
        /// </summary>
        public static Dictionary<string, int> ReadDBDictionary(String filename)
        {
            Dictionary<string, int> result = new Dictionary<string,int>();
            StreamReader sr = null;
            try
            {
                //ASCII - encoding is needed for STEP7-ASC-File
                //Siemens-ANSI-Characterset is 1252
                sr = new StreamReader(filename, System.Text.Encoding.GetEncoding(1252));
                String line = null;
                while (!sr.EndOfStream)
                {


                    try
                    {
                        line = sr.ReadLine();
                        if (String.IsNullOrEmpty(line))
                            continue;

                        //check for valid length of Line
                        //the line should have exactly 130 Chars
                        if (line.Length != (ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL + ASC_LENGTH_ADDRESS + ASC_LENGTH_DATATYPE + ASC_LENGTH_COMMENT))
                            continue;

                        //every line is made by
                        // [4 Chars]    HEAD
                        // [24 Chars]   SYMBOL
                        // [12 Chars]   ADDRESS
                        // [10 Chars]   DATATYPE
                        // [80 Chars]   COMMENT

                        String symbol = line.Substring(ASC_LENGTH_HEAD, ASC_LENGTH_SYMBOL).Trim();
                        String address = line.Substring(ASC_LENGTH_HEAD + ASC_LENGTH_SYMBOL, ASC_LENGTH_ADDRESS).Replace(" ", "").Trim();

                        if (address.ToUpper().StartsWith("DB"))
                        {
                            int dbnr = 0;
                            // Takes the text after the "DB" prefix, e.g. address "DB12" gives 12;
                            // a non-numeric rest such as "DBX" is skipped.
                            if (Int32.TryParse(address.Substring(2), out dbnr))
                            {
                                // DB numbers of zero or below are not added to the map.
                                if (dbnr > 0)
                                {
                                    // The first line for a symbol wins; later duplicates are
                                    // ignored instead of throwing from Add.
                                    if (!result.ContainsKey(symbol))
                                    {
                                        result.Add(symbol, dbnr);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                try
                {
                    sr.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            return result;
        }

    }


}
