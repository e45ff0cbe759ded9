/*
 * Writes protocols and measurement results as comma-separated text that CSVReader reads back.
 * WriteProtocolFile stores the two DataSet tables one column per line. WriteDataFile writes the
 * header and steps tables as name/value runs, then PlateResults grids or run-per-row tables, and
 * adds a Results well list for absorbance, two-value, kinetic or multi-read protocols. Every
 * section ends with a \x000B line, which lets several sections share one file and lets the reader
 * find where each starts. Unused wells are written as X or left empty, and data rows begin with a
 * comma so the reader does not take them for table names.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using UIControls;

namespace Modulus
{
	public class CSVWriter
	{
		public CSVWriter()
		{
		}

		/// <summary>
		/// Writes one result section. When Instrument.CurrentStatus.AddProtocol is set, writing
		/// starts at Instrument.fileLength so the new section follows earlier ones; otherwise the
		/// file is truncated first.
		/// </summary>
		public void WriteDataFile(Protocol resultProtocol, DirectoryInfo directory, string filename) {
			string fullFilename = Path.Combine(directory.FullName, filename + ".csv");
			DataSet dataSet = resultProtocol.GetDataSet();
			using (StreamWriter writer = new StreamWriter(new FileStream(fullFilename, FileMode.OpenOrCreate)))
			{
				if(Instrument.CurrentStatus.AddProtocol)
					{
						writer.BaseStream.Seek(Instrument.fileLength, System.IO.SeekOrigin.Begin);
					} 
					else 
					{
						// OpenOrCreate keeps the existing bytes, so without SetLength(0) a shorter
						// new file would leave the old tail behind.
						writer.BaseStream.SetLength(0);
						writer.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
					}
				// Data files are marked version 4 and protocol files version 2; CSVReader only
				// checks the ";version" prefix.
				WriteVersion(writer, 4);
				WriteHeaderTable(writer, dataSet.Tables[0], resultProtocol);
				writer.WriteLine("");
				WriteHeaderTable(writer, dataSet.Tables[1], resultProtocol);
				writer.WriteLine("");
				// Kinetic and multi-read protocols get no grids. Repeated runs on plates other
				// than 24 columns are written one row per run; single runs and 24-column plates
				// get one grid per run and read.
				if ((!resultProtocol.Kinetics)&&(!resultProtocol.MultiReadsPerWell))
				{
					if ((resultProtocol.PlateColumns != 24) && (resultProtocol.RunCount > 1))
					{
						WriteRepeatResults(writer, resultProtocol);
					}
					else
					{
						WriteResultPlates(writer, resultProtocol);
					}
					
				}
				// The Results list is written in addition to the grids for absorbance and
				// two-value reads, and is the only result table for kinetic and multi-read
				// protocols.
				if ((resultProtocol.Type == OperationType.Absorbance) || (resultProtocol.ValuesPerWell == 2) || resultProtocol.Kinetics || resultProtocol.MultiReadsPerWell) 
				{
					if (resultProtocol.RunCount > 1)
						WriteRepeatResultsTable(writer, resultProtocol);
					else
						WriteResultsTable(writer, resultProtocol);
				
				}
				// This is the section end that CSVReader.protocolInfoLength splits on and
				// ReadResultTable stops at.
				writer.WriteLine("\x000B");
			}
		}

		/// <summary>
		/// Writes version 2, both tables one column per line, and a \x000B terminator. overWrite is
		/// passed as StreamWriter's append flag: true adds this protocol after the existing
		/// content, which is how one file holds several protocols for ReadProtocolFile's
		/// protocolIndex; false replaces the file.
		/// </summary>
		public void WriteProtocolFile(Protocol protocol, string fullFilename, bool overWrite) {
			DataSet dataSet = protocol.GetDataSet();
			using (StreamWriter writer = new StreamWriter(fullFilename, overWrite))  {
				WriteVersion(writer, 2);
				WriteTableVert(writer, dataSet.Tables[0]);
				WriteTableVert(writer, dataSet.Tables[1]);
				writer.Write('\x000B');
				writer.WriteLine();
			}
		}

		private void WriteVersion(StreamWriter writer, int version)
		{
			writer.WriteLine(";version,{0}", version);
		}

		/// <summary>
		/// Row-per-record layout: a line of column names, then one line per DataRow, each line led
		/// by an empty field and every field followed by a comma.
		/// </summary>
		private void WriteTable(StreamWriter writer, DataTable table)
		{
			writer.WriteLine(table.TableName);
			writer.Write(",");
			foreach (DataColumn column in table.Columns)
				writer.Write("{0},", column.ColumnName);
			writer.WriteLine("");
			foreach (DataRow row in table.Rows) {
				writer.Write(",");
				foreach (object value in row.ItemArray)
					writer.Write("{0},", Convert.ToString(value, CultureInfo.InvariantCulture));
				writer.WriteLine("");
			}
			writer.WriteLine("");
		}

		/// <summary>
		/// Writes one line per column: ",Name," followed by ",value" for each row, giving
		/// ",Name,,v1,v2" for two rows. The empty third field is how CSVReader.ReadTable recognises
		/// this layout, and a blank line closes the table.
		/// </summary>
		private void WriteTableVert(StreamWriter writer, DataTable table)
		{
			writer.WriteLine(table.TableName);

			foreach (DataColumn column in table.Columns)
			{
				writer.Write(",{0},", column.ColumnName);
				foreach (DataRow row in table.Rows)
					writer.Write(",{0}", Convert.ToString(row.ItemArray[column.Ordinal], CultureInfo.InvariantCulture));
				writer.WriteLine("");
			}
			writer.WriteLine("");
		}

		/// <summary>
		/// Writes the table as name/value runs, leaving out the columns in the fixed list and those
		/// that do not fit the protocol type. Shake, incubation and dispense columns are written
		/// only for the matching type. Because cols starts at 0, a line break follows the leading
		/// comma at once, so a line holding only ',' comes after the table name.
		/// </summary>
		private void WriteHeaderTable(StreamWriter writer, DataTable table, Protocol protocol) {
			writer.WriteLine(table.TableName);
			writer.Write(",");
			int cols = 0;
			foreach (DataColumn column in table.Columns) {
				string col = column.ColumnName;

				if ((col == "Locked") || (col == "Creator") || (col == "Category") || (col == "Filename") || (col == "RunPeriod") || (col == "PreRunDelay") || (col == "KineticIntTime") || (col == "Volume") || (col == "Delay") || (col == "PostDelay") || (col == "FluoOpticalKitID") || (col == "IntegrationTime") || (col == "Wavelength1") || (col == "Wavelength2"))
					continue;
				if (protocol.Type == OperationType.Fluorescence)
				{
					if (col == "RefWellMap")
						continue;
					if (col == "KineticCount")
						continue;
				}
				else if (protocol.Type == OperationType.Luminescence)
				{
					if ((col == "RefWellMap") || (col == "FluoOpticalKitID"))
						continue;
					if (col == "FluoroFilter")
						continue;
				}
				else if (protocol.Type == OperationType.Absorbance)
				{
					if ((col == "FluoOpticalKitID") || (col == "KineticCount") || (col == "FluoroFilter"))
						continue;
				}

				// This reads as Shaking || (not a shake column): shake columns pass only for
				// shaking protocols and every other column passes. The two nested tests apply the
				// same rule to incubation and dispense columns.
				if ((protocol.Type == OperationType.Shaking)||(col != "ShakeIntensity") && (col != "ShakeTime") && (col != "ShakeType"))
				{
					if ((protocol.Type == OperationType.Incubation)||(col != "IncubateTemp") && (col != "IsHeatedIncubation") && (col != "IncubateTime"))
					{
						if ((protocol.Type == OperationType.Dispense)||(col != "DispenseMap") && (col != "DispenseVolume") && (col != "PumpIndex"))
						{
							// Every seventh written column starts a new line; 15 columns give
							// lines of 7, 7 and 1 groups.
							if (cols % 7 == 0)
							{
								writer.Write("\r\n" + ",");
							}
							writer.Write("{0},", column.ColumnName);
							cols++;
							if (col == "FluoroFilter")
							{
								// FluoroFilter is written once, as the ToString text of the
								// protocol property rather than from the table rows;
								// CSVReader.ReadItems parses a non-numeric value back with
								// Enum.Parse.
								writer.Write("{0},", (protocol.FluoroFilter).ToString());
							}
							else
							{
								foreach (DataRow row in table.Rows) 
								{
									writer.Write("{0},", Convert.ToString(row.ItemArray[column.Ordinal], CultureInfo.InvariantCulture));
								}
							}
						}
					}
				}
			}
			// This is a single space, not an empty line, so the reader's table loop goes on to the
			// blank line WriteDataFile writes next.
			writer.WriteLine(" ");
		}


		/// <summary>
		/// Writes the Results well list. numValues is ValuesPerWell, or KineticCount for kinetic
		/// luminescence. Absorbance first gets reference rows: two, or four for two values per
		/// well. Without kinetics or multi-reads, the well labels and then all values each fill one
		/// line; otherwise each mapped well gets its own line of readings.
		/// </summary>
		private void WriteResultsTable(StreamWriter writer, Protocol resultProtocol) {
			ArrayList resultList = resultProtocol.GetResultList();
			int numValues = resultProtocol.ValuesPerWell;
			if ((resultProtocol.Type == OperationType.Luminescence) && resultProtocol.Kinetics)
				numValues = resultProtocol.KineticCount;
			BitArray wellMap = resultProtocol.WellMapBits;
			
			string[] rowLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			string[] refRead = {"Ref1(on)", "Ref1(off)", "Ref2(on)", "Ref2(off)"};
			int resultListIndex = 0;
			writer.WriteLine("Results");
			writer.WriteLine("");
			
			#region Absorbance Results
			
			int rowMax = 0;
			if (resultProtocol.Type == OperationType.Absorbance) 
			{
				if (resultProtocol.ValuesPerWell == 2)  
				{
					rowMax = 4;
				} 
				else 
				{
					rowMax = 2;                        
				}
				// Without multi-reads the references are the first rowMax entries of the result
				// list, so well values start after them.
				if (!resultProtocol.MultiReadsPerWell)
				{
					for (int i = 0; i < rowMax; i += 1) 
					{
						writer.Write(",");
						writer.Write(refRead[i]);
						if (i < resultList.Count) 
						{
							writer.Write(",{0}", Convert.ToString(resultList[i], CultureInfo.InvariantCulture));
						}
						writer.WriteLine("");
					}
					resultListIndex += rowMax;
				}
				else
				{
					// With multi-reads the references sit in the first well's float array at
					// indices 1 to rowMax; index 0 holds the count.
					for (int i = 1; i <= rowMax; i ++) 
					{
						writer.Write(",");
						writer.Write(refRead[i - 1]);

						if (i < ((float[])resultList[0]).Length) 
						{
							writer.Write(",{0}", Convert.ToString(((float[])resultList[0]).GetValue(i), CultureInfo.InvariantCulture));
						}
						writer.WriteLine("");
					}
				}
			}
			#endregion

			#region Plate results

			// Wells with two values get an extra empty header column, so the labels line up with
			// the value pairs.
			if ((!resultProtocol.Kinetics) && (!resultProtocol.MultiReadsPerWell)) 
			{
				for (int row = 0; row < resultProtocol.PlateRows; row++) 
				{
					for (int col = 0; col < resultProtocol.PlateColumns; col++) 
					{
						writer.Write(",");
						writer.Write(rowLetters[row] + (col+1));
						if (numValues > 1) 
						{
							writer.Write(",");
						}
					}
				}
				writer.WriteLine(",");
			} 
			else 
			{
				writer.Write(",Well");
				for (int readIndex = 1; readIndex <= numValues; readIndex++)
				{ 
					writer.Write(",Read {0}", readIndex);
				}
				writer.WriteLine("");
			}

			for (int row = 0; row < resultProtocol.PlateRows; row++) 
			{
				for (int col = 0; col < resultProtocol.PlateColumns; col++) 
				{
					// WellMapBits is indexed row by row: on an 8 x 12 plate, B3 is bit 1*12+2 =
					// 14.
					if (wellMap[row * resultProtocol.PlateColumns + col]) 
					{
						if (resultProtocol.Kinetics || resultProtocol.MultiReadsPerWell) 
						{
							writer.Write(",{0}", rowLetters[row] + (col+1));
							if (resultListIndex < resultList.Count) 
							{
								// Element 0 holds the number of readings that follow. For
								// absorbance the first array also carries the rowMax references,
								// so rowMax 2 and a count of 5 write elements 3 to 5. Once a value
								// is written, rowMax becomes 0 and later wells start at element 1.
								float[] resultArray = (float[])resultList[resultListIndex];
								if (resultProtocol.Type == OperationType.Absorbance) 
								{
									for(int j = rowMax + 1; j <= resultArray[0]; j++)
									{
										writer.Write(",{0}", resultArray[j].ToString(CultureInfo.InvariantCulture));
										rowMax = 0;
									}
								} 
								else 
								{
									for(int j = 1; j <= resultArray[0]; j++)
										writer.Write(",{0}", resultArray[j].ToString(CultureInfo.InvariantCulture));
								}
								resultListIndex++;
								writer.WriteLine("");
							}
						} 
						else 
						{  // no kinetics nor multi
							// Values are taken in order, one per read. A missing entry writes
							// nothing, so the line gets shorter.
							for (int i = 1; i <= numValues; i++) 
							{
								if (resultListIndex < resultList.Count) 
								{
									writer.Write(",{0}", Convert.ToString(resultList[resultListIndex], CultureInfo.InvariantCulture));
									resultListIndex++;
								}
							}
						}
					} 
					else 
					{
						// Unused wells keep their place: a labelled empty line in kinetic or
						// multi-read output, otherwise one empty field per value.
						if (resultProtocol.Kinetics || resultProtocol.MultiReadsPerWell)
							writer.Write("," + rowLetters[row] + (col+1) + "\r\n");
						else if (!resultProtocol.Kinetics && (numValues == 1))
							writer.Write(",");
						else if (!resultProtocol.Kinetics && (numValues == 2))
							writer.Write(",,");
					}
				}
			}
			writer.WriteLine("\r\n");

			#endregion
		}

		/// <summary>
		/// Run-per-row form of WriteResultsTable. The header starts with two empty fields so the
		/// labels line up after each row's ",Run n" cell, then gives the absorbance reference
		/// labels and one label per well, plus an empty column for two values. The result list
		/// holds one ArrayList per run, each written by WriteDataRow.
		/// </summary>
		private void WriteRepeatResultsTable(StreamWriter writer, Protocol resultProtocol)
		{
			int numValues = resultProtocol.ValuesPerWell;
			string[] rowLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			string[] refRead = {"Ref1(on)", "Ref1(off)", "Ref2(on)", "Ref2(off)"};
			bool absorbance = (resultProtocol.Type == OperationType.Absorbance);

			writer.WriteLine("Results");
			writer.Write(",");
			if (absorbance)
			{
				writer.Write(","+refRead[0]);
				writer.Write(","+refRead[1]);
				if (numValues == 2)
				{
					writer.Write(","+refRead[2]);
					writer.Write(","+refRead[3]);
				}

			}
			for (int row = 0; row < resultProtocol.PlateRows; row++) 
			{
				for (int col = 0; col < resultProtocol.PlateColumns; col++) 
				{
					writer.Write(","+rowLetters[row] + (col+1));
					if (numValues == 2)
					{
						writer.Write(",");
					}
				}
			}

			writer.WriteLine("");


			ArrayList resultList = resultProtocol.GetResultList();
			BitArray wellMap = resultProtocol.WellMapBits;

			for (int runIndex = 0; runIndex < resultList.Count; runIndex++) 
			{
				WriteDataRow(writer, resultList, runIndex, numValues, wellMap, absorbance, resultProtocol);
			}

			writer.WriteLine("");

		}

		/// <summary>
		/// Writes one run as ",Run n", then the 2*numValues absorbance references, then numValues
		/// values per mapped well row by row, with empty fields for unused wells. Values are used
		/// in order only while entries remain, so a short run list leaves later mapped wells blank
		/// and the row shorter than the header.
		/// </summary>
		private void WriteDataRow(StreamWriter writer, ArrayList runList, int runIndex,int numValues, BitArray wellMap, bool absorbance, Protocol resultProtocol)
		{
			ArrayList dataRow = (ArrayList)runList[runIndex];
			int resultIndex = 0;

			writer.Write(",Run {0}",runIndex + 1);

			if (absorbance)
			{
				int numRefRows = 2 * numValues;
				for (int i = 0; i < numRefRows; i += 1) 
				{
					if (i < dataRow.Count) 
					{
						writer.Write(",{0}", Convert.ToString(dataRow[i], CultureInfo.InvariantCulture));
					}
					
				}
				resultIndex += numRefRows;
			}

			for (int row = 0; row < resultProtocol.PlateRows; row++) 
			{
				for (int col = 0; col < resultProtocol.PlateColumns; col++) 
				{
					if (wellMap[row * resultProtocol.PlateColumns + col]) 
					{
						for (int i = 1; i <= numValues; i++) 
						{
							if (resultIndex < dataRow.Count) 
							{
								writer.Write(",{0}", Convert.ToString(dataRow[resultIndex], CultureInfo.InvariantCulture));
								resultIndex++;
							}
						}
					}
					else
					{
						for (int i = 1; i <= numValues; i++) 
						{
							writer.Write(",");
						}
					}

				}
			}
			writer.WriteLine("");


		}

		/// <summary>
		/// Writes PlateResults as one grid per run and read. Two-value luminescence also gets a
		/// ratio grid, built from run 0 by passing readIndex 2.
		/// </summary>
		private void WriteResultPlates(StreamWriter writer, Protocol resultProtocol) 
		{
			writer.WriteLine("PlateResults");        
			for (int runCount = 0; runCount < resultProtocol.RunCount; runCount ++)
			{
				for (int readIndex = 0; readIndex < resultProtocol.ValuesPerWell; readIndex++)
				{
					WriteResultsTablePlate(writer, resultProtocol, readIndex,runCount);
				}
			}
			if ((resultProtocol.Type == OperationType.Luminescence)&&(resultProtocol.ValuesPerWell == 2))
			{
				WriteResultsTablePlate(writer, resultProtocol, 2,0);
			}
		}

		/// <summary>
		/// Draws one plate grid: a ",Read n" (or ratio) line, a column-number line, then one line
		/// per row letter. A well's values are interleaved by read, so rowIndex starts at readIndex
		/// and WriteResult advances it by numValues after each used well. With two values, read 1
		/// takes entries 0, 2, 4 and read 2 takes 1, 3, 5.
		/// </summary>
		private void WriteResultsTablePlate(StreamWriter writer, Protocol resultProtocol, int readIndex, int runCount) {
			ArrayList resultsList = resultProtocol.GetResultList();
			int numValues = resultProtocol.ValuesPerWell;
			BitArray wellMap = resultProtocol.WellMapBits;
			string[] rowLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			bool ratio = (readIndex == 2);
			int rowIndex;
			// GetValueCount for this run is the limit for rowIndex. Absorbance subtracts the
			// 2*numValues reference entries, so 26 with two values per well leaves 22.
			int valueCount = resultProtocol.GetValueCount(runCount);
			bool references = resultProtocol.AbsWellRef;
			AbsCalc absorbanceCalculation = resultProtocol.AbsCalcMethod;

			if (ratio)
			{
				rowIndex = 0;
				writer.WriteLine(",Ratio 1 / 2");
			}
			else
			{
				rowIndex = readIndex;
				writer.Write(",Read {0}", readIndex + 1);
			}

			if (resultProtocol.Type == OperationType.Absorbance) 
			{
				if (readIndex == 0) 
				{
					writer.Write(",{0}", resultProtocol.GetWavelength1(InjectorID.Left));
				}
				else 
				{
					writer.Write(",{0}", resultProtocol.GetWavelength2(InjectorID.Left));
				}
				writer.Write(",nm");
				valueCount -= 2 * numValues;
				// These two settings are changed only while this grid is written; the values saved
				// above are put back at the end.
				resultProtocol.AbsWellRef = true;
				resultProtocol.AbsCalcMethod = AbsCalc.AB;
			}

			writer.WriteLine("");
			writer.Write(",");
			for (int i = 1; i <= resultProtocol.PlateColumns; i ++)
			{
				writer.Write(",{0}", i);
			}
			writer.WriteLine("");
			for (int row = 0; row < resultProtocol.PlateRows; row++)
			{
				writer.Write(",");
				writer.Write(rowLetters[row]);
				for (int col = 0; col < resultProtocol.PlateColumns; col++)
				{
					WriteResult(writer, resultProtocol, resultsList, runCount, 
						row, col, ref rowIndex, valueCount, ratio, wellMap, 
						numValues);
				}
				writer.WriteLine("");
			}
			writer.WriteLine("");

			// Restore the changed properties
			resultProtocol.AbsWellRef = references;
			resultProtocol.AbsCalcMethod = absorbanceCalculation;
		}

		/// <summary>
		/// Writes one cell and moves rowIndex, which is shared by reference with the caller, to the
		/// same read of the next well. A mapped well below lastDataRow gets a ratio, "R" for an
		/// absorbance reference well, or the stored read. Otherwise it gets X and rowIndex stays
		/// put.
		/// </summary>
		private void WriteResult(StreamWriter writer, Protocol resultProtocol, 
			ArrayList resultsList, int runIndex, int row, int col, 
			ref int rowIndex, int lastDataRow, bool ratio, BitArray wellMap, 
			int numValues) 
		{ 
			if (wellMap[row * resultProtocol.PlateColumns + col] && (rowIndex < lastDataRow))
			{
				if (ratio)
				{
					// Divides the well's first value by its second (4 and 2 give 2). When the
					// second value would lie at or past lastDataRow, X is written instead.
					if (rowIndex < (lastDataRow - 1))
					{
						float ratioValue = (float)resultsList[rowIndex] / (float)resultsList[rowIndex + 1];
						writer.Write(",{0}", ratioValue.ToString(CultureInfo.InvariantCulture));
					}
					else
					{
						writer.Write(",X");
					}
				}
				else if ((resultProtocol.Type == OperationType.Absorbance)
					&& resultProtocol.AbsReferenceWell(rowIndex, 0))
				{
					writer.Write(",R");
				}
				else
				{
					float val = resultProtocol.GetMapValueRead(runIndex, rowIndex);
					writer.Write(",{0}", val.ToString(CultureInfo.InvariantCulture));
				}
				rowIndex = rowIndex + numValues;
			}
			else
			{
				writer.Write(",X");
			}
		}

		/// <summary>
		/// Repeat-run form of PlateResults: one table per read, each with a line per run.
		/// </summary>
		private void WriteRepeatResults(StreamWriter writer, Protocol resultProtocol) 
		{
			writer.WriteLine("PlateResults");        
			
			for (int readIndex = 0; readIndex < resultProtocol.ValuesPerWell; readIndex++)
			{
				WriteRepeatResult(writer, resultProtocol, readIndex);
			}
		}

		/// <summary>
		/// Writes the line for one read, a ",,Time(s),A1,A2,..." label line, then one line per run.
		/// rowIndex is passed by value, so every run starts again at readIndex. Absorbance settings
		/// are swapped and restored as in WriteResultsTablePlate.
		/// </summary>
		private void WriteRepeatResult(StreamWriter writer, Protocol resultProtocol, int readIndex) 
		{
			ArrayList resultsList = resultProtocol.GetResultList();
			int numValues = resultProtocol.ValuesPerWell;
			BitArray wellMap = resultProtocol.WellMapBits;
			string[] rowLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			bool ratio = (readIndex == 2);
			int rowIndex;
			int valueCount;
			bool references = resultProtocol.AbsWellRef;
			AbsCalc absorbanceCalculation = resultProtocol.AbsCalcMethod;

			if (ratio)
			{
				rowIndex = 0;
				writer.WriteLine(",Ratio 1 / 2");
			}
			else
			{
				rowIndex = readIndex;
				writer.Write(",Read {0}", readIndex + 1);
			}

			if (resultProtocol.Type == OperationType.Absorbance) 
			{
				if (readIndex == 0) 
				{
					writer.Write(",{0}", resultProtocol.GetWavelength1(InjectorID.Left));
				}
				else 
				{
					writer.Write(",{0}", resultProtocol.GetWavelength2(InjectorID.Left));
				}
				writer.Write(",nm");
				resultProtocol.AbsWellRef = true;
				resultProtocol.AbsCalcMethod = AbsCalc.AB;
			}
			writer.WriteLine("");
			writer.Write(",");
			writer.Write(",Time(s)");
			for (int row = 0; row < resultProtocol.PlateRows; row++)
			{
				for (int col = 1; col <= resultProtocol.PlateColumns; col++)
				{
					writer.Write(",{0}{1}", rowLetters[row], col);
				}
			}
			writer.WriteLine("");
			ArrayList resultsArray = resultProtocol.GetResultList();

			for (int runCount = 0; runCount < resultsArray.Count; runCount ++)
			{
				// The limit is looked up again for each run, less the absorbance references.
				valueCount = resultProtocol.GetValueCount(runCount);
				if (resultProtocol.Type == OperationType.Absorbance) 
				{
					valueCount -= 2 * numValues;
				}
				WriteResultRow(writer, resultProtocol, resultsArray, runCount, rowIndex, valueCount, ratio, wellMap, numValues);
			}

			writer.WriteLine("");

			// Restore the changed properties
			resultProtocol.AbsWellRef = references;
			resultProtocol.AbsCalcMethod = absorbanceCalculation;
		}

		/// <summary>
		/// Writes ",Run n", then the whole seconds since the first run started (0 for run 1), then
		/// one WriteResult cell per well. Start times 90.7 seconds apart give 90, because the int
		/// cast truncates.
		/// </summary>
		private void WriteResultRow(StreamWriter writer, Protocol resultProtocol, 
			ArrayList runList, int runIndex, int rowIndex, int lastDataRow, 
			bool ratio, BitArray wellMap, int numValues)
		{
			// This run's list is used only by ratio cells; other cells read GetMapValueRead by run
			// index.
			ArrayList resultsList = (ArrayList)runList[runIndex];
			writer.Write(",Run {0}",runIndex+1);
			if (runIndex > 0)
			{
				ArrayList startTimes = resultProtocol.GetStartTimes;
				TimeSpan difference = ((DateTime)startTimes[runIndex]).Subtract((DateTime)startTimes[0]);
				writer.Write(",{0}", ((int)difference.TotalSeconds).ToString());
			}
			else
			{
				writer.Write(",0");
			}
	
			for (int row = 0; row < resultProtocol.PlateRows; row++)
			{
				for (int col = 0; col < resultProtocol.PlateColumns; col++)
				{
					WriteResult(writer, resultProtocol, resultsList, runIndex, row, col, 
						ref rowIndex, lastDataRow, ratio, wellMap, numValues);

				}
			}
			writer.WriteLine("");
		}
	}
}
