/*
 * Loads protocol and result CSV files made of sections, each ended by a line holding a vertical
 * tab (\x000B) and each starting with a ";version" line. protocolInfoLength finds where each
 * section starts. For each section, ReadFile fills the protocol's DataSet from the ProtocolHeader
 * and Steps tables, appends snapshots to MultiplexProtocolList, works out the plate size from the
 * well map, and passes the values to Protocol.AddDataPoint. ReadProtocolFile instead jumps to one
 * section with MoveCursorInStream and loads every table in it. All scanning goes through NextLine,
 * which drops lines starting with ';', and NextTableName, which treats any line whose first field
 * is non-empty as a table name.
 */
using System;
using System.Data;
using System.IO;
using System.Globalization;
using System.Collections;

namespace Modulus
{
    public class CSVReader
    {
        /// <summary>
        /// Holds the path of the last file opened by ReadFile or ReadProtocolFile.
        /// </summary>
        private string fileName;

        public CSVReader()
        {
        }

        /// <summary>
        /// Reads every section of a data file into protocol, opening the file twice at the same
        /// offset for section j. The first pass loads the header and steps and takes the
        /// MultiplexProtocol snapshots. The second pass uses the newest snapshot to choose the
        /// results table, so the first pass must come first. j and the section count are passed to
        /// AddDataPoint so that values are kept per section.
        /// </summary>
        public void ReadFile(Protocol protocol, string fullFilename) 
        {
            string tableName;
            // The list always holds at least 0, so a file with no separators is read as one
            // section.
            ArrayList arrayList=protocolInfoLength(fullFilename);
            fileName=fullFilename;
            for(int j=0;j<arrayList.Count;j++)
            {
                
                protocol.NumberOfProtocols=arrayList.Count;
                using(StreamReader reader=new StreamReader(fullFilename))
                {
                    // The reader has not read anything yet, so moving its base stream makes its
                    // first read start at the section offset.
                    reader.BaseStream.Seek(Convert.ToInt64(arrayList[j]),SeekOrigin.Begin);
                    if (j==0)
                    {
                        // Only the first section is checked for the ";version" line. A mismatch
                        // throws NotSupportedException out of ReadFile.
                        TestFile(reader);
                    }
                    while ((tableName=NextTableName(reader))!=null)
                    {
                        // Other table names are passed over, and the loop stops right after Steps.
                        if ((tableName=="ProtocolHeader")||(tableName=="Steps"))
                        {
                            ReadTable(protocol.GetDataSet(),tableName,reader);
                            if (tableName=="Steps")
                            {
                                // One snapshot is taken per run: with RunCount 3 the list gains
                                // three entries for this section, and with RunCount 0 it gains
                                // none.
                                for(int i=0;i<protocol.RunCount;i++)
                                {
                                    this.CopyProtocolInfo(protocol);
                                
                                }
                                break;
                         
                            }
                        }                       
                    }
                }
                // The plate size must be set before the results are read, because ReadResultItems
                // compares PlateColumns with 24.
                protocol.PlateRows=CalculateRowsCount(protocol.WellMap);
                protocol.PlateColumns=CalculateColsCount(protocol.WellMap);
                using(StreamReader reader=new StreamReader(fullFilename))
                {
                    reader.BaseStream.Seek(Convert.ToInt64(arrayList[j]),SeekOrigin.Begin);
                    // This is the snapshot added just above for the current section.
                    MultiplexProtocol mProtocol=(MultiplexProtocol)protocol.MultiplexProtocolList[protocol.MultiplexProtocolList.Count-1];
                    // Single-value reads that are not absorbance, kinetic or multi-read are stored
                    // as plate grids under PlateResults; every other case uses the Results well
                    // list, which are the two layouts CSVWriter.WriteDataFile emits.
                    if ((mProtocol.operationType!=OperationType.Absorbance)&&!mProtocol.kinetics&&!mProtocol.multiReadsPerWell&&(mProtocol.valuesPerWell == 1))
                    {
                        while ((tableName=NextTableName(reader))!=null)
                        {
                            if (tableName=="PlateResults")
                            {
                                ReadResultTable(protocol,reader,protocol.NumberOfProtocols,j);
                                break;
                            }
                        }
                    }
                    else
                    {
                        while ((tableName=NextTableName(reader))!=null)
                        {
                            if (tableName=="Results")
                            {
                                ReadResultTable(protocol,reader,protocol.NumberOfProtocols,j);
                                break;
                            }
                        }

                    }
                }
            }
        
            
        }

        /// <summary>
        /// Loads one protocol section, picked by protocolIndex (0 is the first), reading tables
        /// until the \x000B line or the end of the file. Any exception gives false, including the
        /// NotSupportedException for a missing ";version" line. Tables already read stay in the
        /// DataSet.
        /// </summary>
        public bool ReadProtocolFile(Protocol protocol, string fullFilename, int protocolIndex)
        {
            fileName = fullFilename;

            using(StreamReader reader = new StreamReader(fullFilename)) 
            {
                string tableName;
                MoveCursorInStream(protocolIndex, reader);
                try
                {
                    TestFile(reader);
                    tableName = NextTableName(reader);
                    while(tableName != "\x000B" && tableName != null) 
                    {
                        ReadTable(protocol.GetDataSet(), tableName, reader);
                        tableName = NextTableName(reader);
                    }
                }
                catch (NotSupportedException)
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Places the reader just past the protocolIndex-th \x000B and the rest of its line.
        /// Example: for protocolIndex 2 it reads characters up to the second \x000B, then ReadLine
        /// drops the line break after it. The loop also stops at end of stream (Read returns -1) or
        /// at a NUL character. An index of 0 or less leaves the reader where it is.
        /// </summary>
        public static void MoveCursorInStream(int protocolIndex, StreamReader reader)
        {
            if (protocolIndex > 0)
            {
                int referenceCount = 0;
                int character = 0;
                do
                {
                    character = reader.Read();
                    if (character == '\x000B')
                    {
                        referenceCount++;
                    }
                }
                while (referenceCount < protocolIndex && character > 0);
                reader.ReadLine();
            }
        }
        /// <summary>
        /// Copies the protocol's settings, as they stand after the Steps table is read, into a new
        /// MultiplexProtocol appended to MultiplexProtocolList.
        /// </summary>
        private void CopyProtocolInfo(Protocol protocol)
        {
            MultiplexProtocol mProtocol = new MultiplexProtocol();
            mProtocol.wellMap = protocol.WellMap;
            mProtocol.label = protocol.Label;
            mProtocol.dateRead = protocol.DateRead;
            mProtocol.runCount = protocol.RunCount;
            mProtocol.valuesPerWell = protocol.ValuesPerWell;
            mProtocol.version = protocol.Version;
            mProtocol.operationType = protocol.Type;
            mProtocol.kinetics = protocol.Kinetics;
            mProtocol.result = protocol.Result;
            mProtocol.refWellMap = protocol.ReferenceWellMap;
            mProtocol.kineticCount = protocol.KineticCount;
            mProtocol.multiReadsPerWell = protocol.MultiReadsPerWell;
            mProtocol.shakeIntensity = protocol.ShakeIntensity;
            mProtocol.shakeTime = protocol.ShakeTime;
            mProtocol.shakeType = protocol.ShakeType;
            mProtocol.incubateTemp = protocol.IncubateTemp;
            mProtocol.incubateTime = protocol.IncubateTime;
            mProtocol.dispenseVolume = protocol.DispenseVolume;
            protocol.MultiplexProtocolList.Add(mProtocol);
         
        }
        /// <summary>
        /// Returns the start offset of each \x000B-separated section as the sum of the lengths of
        /// the earlier segments; the separator characters are not added. Example: "120
        /// chars\x000B80 chars\x000B\r\n" gives [0, 120]. The segment after the last separator is
        /// never counted. A preceding segment under 10 characters stops the scan and keeps the
        /// offsets found so far.
        /// </summary>
        public ArrayList protocolInfoLength(string fileName)
        {
            ArrayList arrayList=new ArrayList();
            long length=0;
            arrayList.Add(0);
            
            using (StreamReader reader=new StreamReader(fileName))
            {
                string str=reader.ReadToEnd();
                string[] splitStr= str.Split(new char[] {'\x000B'});
                for(int i=1;i<splitStr.Length-1;i++)
                {
                    if(splitStr[i-1].Length<10)
                        return arrayList;
                    length+=splitStr[i-1].Length;
                    arrayList.Add(length);
                    
                }
             
            }
            return arrayList;

        }
        /// <summary>
        /// Maps the well-map length to plate rows. Together with CalculateColsCount, lengths 2, 3,
        /// 8, 12, 24 and 96 give plates of 2x3, 3x4, 4x6, 6x8, 8x12 and 16x24, and any other length
        /// falls back to 8 rows.
        /// </summary>
        private int CalculateRowsCount(string wellmap)
		{
			int rows=8;
			switch(wellmap.Length)
			{
				case 2:
				rows=2;
				break;
				case 3:
				rows=3;
				break;
				case 8:
				rows=4;
				break;
				case 12:
				rows=6;
				break;
				case 24:
				rows=8;
				break;
				case 96:
				rows=16;
				break;
			}
			return rows;
		}

		/// <summary>
		/// Column counterpart of CalculateRowsCount. An unknown length gives 12 columns, so the
		/// fallback plate is 8 x 12.
		/// </summary>
		private int CalculateColsCount(string wellmap)
		{
			int cols=12;
			switch(wellmap.Length)
			{
				case 2:
					cols=3;
					break;
				case 3:
					cols=4;
					break;
				case 8:
					cols=6;
					break;
				case 12:
					cols=8;
					break;
				case 24:
					cols=12;
					break;
				case 96:
					cols=24;
					break;
			}
			return cols;	
		}


        /// <summary>
        /// Consumes the first line and requires it to begin with ";version", which both CSVWriter
        /// outputs write. At end of stream the line is null and the call throws
        /// NullReferenceException instead.
        /// </summary>
        private void TestFile(StreamReader reader) 
        {
            string line = reader.ReadLine();
            if (!line.StartsWith(";version")) 
            {
                throw new NotSupportedException("Invalid CSV file format");
            }
        }

        /// <summary>
        /// Returns the first field of the next non-comment line whose first field is non-empty, or
        /// null at the end. Data rows from CSVWriter begin with a comma and blank lines have an
        /// empty first field, so both are skipped; callers use this to jump to the next table
        /// heading.
        /// </summary>
        private string NextTableName(StreamReader reader) 
        {
            string line;
            while ((line = NextLine(reader)) != null)
            {
                string[] split = line.Split(',');
                if (split[0].Length > 0) 
                {
                    return split[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Reads value rows up to the \x000B section end or the end of the stream. The first
        /// ReadLine drops the line after the table name. For non-absorbance, non-kinetic protocols
        /// a second line is dropped too; in the PlateResults layout these are the ",Read n" line
        /// and the column-number line.
        /// </summary>
        private void ReadResultTable(Protocol protocol, StreamReader reader, int multiplexing, int currentProtocolIdx)
        {
            string line = reader.ReadLine();

            if ((protocol.Type != OperationType.Absorbance) && (!protocol.Kinetics))
                line = reader.ReadLine();
            while (null != (line = NextLine(reader)))
            {
                // A blank line ends one plate. The next two lines, the following plate's ",Read n"
                // line and its column-number line, are skipped unless either one is the \x000B
                // section end.
                if (line == "")
                {
                    line = reader.ReadLine();
                    if (line == "\x000B")
                    {
                        return;
                    }
                    line = reader.ReadLine();
                    if (line == "\x000B")
                    {
                        return;
                    }
                }
                else if (!line.StartsWith(";"))
                {
                    // Splitting on 'X' as well as ',' turns the X that CSVWriter writes for unused
                    // wells into empty fields, which ReadResultItems skips.
                    string[] split = line.Split(new char[] { ',', 'X' });
                    ReadResultItems(protocol, split, multiplexing, currentProtocolIdx);
                }
            }
        }

        /// <summary>
        /// Adds one data point per non-empty field. Repeat-run rows (RunCount above 1, not
        /// absorbance, plate not 24 columns) skip three fields: ",Run 2,90,..." splits into "",
        /// "Run 2" and "90", so values start at index 3 and the elapsed seconds are not stored.
        /// </summary>
        private void ReadResultItems(Protocol protocol, string[] split, int multiplexing, int currentProtocolIdx) 
        {
            int i = 0;
            if (protocol.RunCount > 1 && protocol.Type != OperationType.Absorbance && protocol.PlateColumns != 24) 
            {
                i = 3;
            }
            for (; i < split.Length; i++) 
            {
                //check for empty field
                if (split[i] != "") 
                {
                    try 
                    { 
                      // Shaking, incubation, dispense and prompt steps store 0 for every non-empty
                      // field, labels included. Other types keep only fields that parse as
                      // numbers, so row letters, "R" markers and labels are dropped.
                      if((protocol.Type == OperationType.Shaking) || (protocol.Type == OperationType.Incubation) || (protocol.Type == OperationType.Dispense) ||(protocol.Type == OperationType.UserPrompt))
                       {
                        protocol.AddDataPoint(0, multiplexing, currentProtocolIdx);
                     }
                     else
                     {
                         if(IsNumeric(split[i]))
                         {
                         protocol.AddDataPoint(float.Parse(split[i], CultureInfo.InvariantCulture), multiplexing, currentProtocolIdx);
                         }
                     }
                    } 
                    catch
                    {
                        // An exception from parsing or AddDataPoint abandons the rest of this
                        // line.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True when the text converts to a double under invariant-culture rules (a decimal point,
        /// not a comma). Any conversion failure gives false.
        /// </summary>
        private bool IsNumeric(string str) 
        {
            try
            {
                Convert.ToDouble(str, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
               return false;
            }
        }

        /// <summary>
        /// Reads the rows of one table until a blank line or the end of the stream and passes each
        /// group to ReadItems. ProtocolHeader is read as name,value pairs; any other table is read
        /// as name,value,value triples of the non-empty fields.
        /// </summary>
        private void ReadTable(DataSet protocol, string tableName, StreamReader reader)
        {
            string line;

            while ((line = NextLine(reader)) != null)
            {
                if (line == "")
                {
                    return;
                }
                string[] split = SplitAndRemoveEmptyStrings(line);
                if (tableName == "ProtocolHeader")
                {
                    string[] fields = line.Split(',');
                    // Protocol files write ",Name,,value", four fields with the third empty, which
                    // compacts to [Name, value]. Data-file lines such as ",Name,5,Other,," keep
                    // every field after the first, so an empty value stays paired with its name. A
                    // trailing unpaired field is ignored by the pair loop.
                    if (fields.Length != 4 || fields[2] != "")
                    {
                        // result file: name,value pairs where a value may be empty
                        split = new string[fields.Length - 1];
                        Array.Copy(fields, 1, split, 0, split.Length);
                    }
                    for (int i = 0; i < split.Length - 1; i += 2)
                    {
                        string []splitArray = new string[2];
                        splitArray[0] = split[i];
                        splitArray[1] = split[i + 1];
                        ReadItems(protocol, tableName, splitArray[0], splitArray);
                    }
                }
                else
                {
                    // Each triple is a column name followed by the values for rows 0 and 1:
                    // ",Name,,10,20" compacts to [Name, 10, 20].
                    for (int i = 0; i < split.Length - 2; i += 3)
                    {
                        string []splitArray = new string[3];
                        splitArray[0] = split[i];
                        splitArray[1] = split[i+1];
                        splitArray[2] = split[i+2];

                        ReadItems(protocol, tableName, splitArray[0], splitArray);
                    }
                }
            }
        }

        /// <summary>
        /// Splits on commas and drops empty fields, so a blank value shifts later positions:
        /// ",a,,b" gives [a, b].
        /// </summary>
        private string[] SplitAndRemoveEmptyStrings(string source)
        {
            string[] temp;
            temp = source.Split(',');
            ArrayList list = new ArrayList();

            for (int i = 0; i < temp.Length; i++)
                if (temp[i].Length != 0)
                    list.Add(temp[i]);
            string[] result = (string[])list.ToArray(typeof(string));
            return result;
        }

        /// <summary>
        /// Stores split[1..] into successive rows of the named column, converting each to the
        /// column's type with invariant culture. Only non-empty values move to the next row. The
        /// finally block moves on even when the column, row or conversion fails, so that value is
        /// dropped silently, including values for rows the table does not have.
        /// </summary>
        private void ReadItems(DataSet protocol, string tableName, string columnName, string[] split) 
        {


            int row = 0;

            for (int i = 1; i < split.Length; i++) 
            {
                if (split[i] != "") 
                {
                    try 
                    {
                        Type type = protocol.Tables[tableName].Columns[columnName].DataType;
                        // WriteHeaderTable writes FluoroFilter as an enum name, so Enum.Parse
                        // turns the name back into its number before conversion.
                        if (columnName == "FluoroFilter" && !IsNumeric(split[i]))
                            split[i] = ((int)Enum.Parse(typeof(FluorometerFP), split[i])).ToString();     // result files name the kit
                        protocol.Tables[tableName].Rows[row][columnName] = Convert.ChangeType(split[i], type, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                    finally 
                    {
                        row++;
                    }
                }
            }
        }

       



        /// <summary>
        /// Returns the next line not starting with ';', or null at the end. Because this also skips
        /// ";version,4", TestFile must read the version line with ReadLine directly.
        /// </summary>
        private string NextLine(StreamReader reader) 
        {
            string line;
            while ((line = reader.ReadLine()) != null) 
            {
                if (!line.StartsWith(";"))
                    break;
            }
            return line;
        }
    }//END CLASS
}//END NAMESPACE
