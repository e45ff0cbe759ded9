/*
 * Holds one plate-reader protocol as a two-table DataSet: a single header row of run settings and
 * a Steps table with one row per injector, exposed through typed properties that read and write
 * those rows. Well selections are stored as hex strings in which each plate row is a group of hex
 * digits and each set bit, most significant first, marks a selected well; the string length alone
 * fixes the plate size. Readings arrive through AddDataPoint into a shared results list whose
 * layout depends on kinetics, multi-read, run count and multiplexing, and MapToResultsList,
 * GetMapValueRead and the absorbance helpers must read that layout back the same way. Absorbance
 * results are derived from reference on/off readings or reference wells and turned into OD,
 * percent transmittance or percent absorbance. CSV reading and writing accept the DataSet changes,
 * so Edited reports false afterwards.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Drawing;


namespace Modulus
{
	public class Protocol
	{
		#region Member Variables
		/// <summary>
		/// Built with its schema and default rows by the constructor. Every header accessor reads
		/// Tables[0].Rows[0] and every injector accessor reads Tables[1] by injector number, so a
		/// replacement set must keep that table order and row count.
		/// </summary>
		DataSet protocolDS = new DataSet("Protocol");

		/// <summary>
		/// Results in arrival order. Holds plain floats for a single plain run, one ArrayList per
		/// run when runs or protocols repeat, or one float[] per well for kinetic or multi-read
		/// runs, where element 0 counts the values that follow.
		/// </summary>
		private ArrayList resultsList = new ArrayList();

		/// <summary>
		/// Lets callers mark the protocol as edited even when the DataSet has no pending changes;
		/// cleared by every CSV read or write.
		/// </summary>
		private bool forceSave;
		private AbsCalc absCalcMethod;
		private ArrayList multiplexWellMap = new ArrayList();
		/// <summary>
		/// Appended by AddStartTime and handed out as the live list by GetStartTimes.
		/// </summary>
		private ArrayList startTimes = new ArrayList();
		/// <summary>
		/// One MultiplexProtocol per run; when empty, every per-run lookup falls back to the header
		/// row's settings.
		/// </summary>
		private ArrayList multiplexProtocolList = new ArrayList();

		/// <summary>
		/// Plate size used by AddDataPoint; defaults to a 12 by 8 plate and is reset from the well
		/// map length by ReadProtocolFile, not by assigning WellMap.
		/// </summary>
		private int plateColumns = 12;
		private int plateRows = 8;
		private bool absWellRef;
		/// <summary>
		/// Reference well ordinals from AbsRefIndexes; overwritten on every absorbance lookup, so
		/// it only mirrors the most recent run asked for.
		/// </summary>
		private ArrayList refIndexes;
		/// <summary>
		/// Compared with zero and one to choose between per-run and header settings and between
		/// flat and nested result layouts.
		/// </summary>
		private int numberOfProtocols;
		#endregion

		#region Properties
		public int PlateColumns
		{
			get{ return this.plateColumns;}
			set{ this.plateColumns = value; }
		}
		public int PlateRows
		{
			get{ return this.plateRows;}
			set{ this.plateRows = value; }
		}

		/// <summary>
		/// Maps the hex string length to the plate's row count; for example 24 digits give 8 rows,
		/// and any unlisted length also gives 8. CalculateColsCount and ReadProtocolFile use the
		/// same length table and must be changed together with this one.
		/// </summary>
		public int CalculateRowsCount(string wellmap)
		{
			int RowCount = 8;
			switch(wellmap.Length)
			{
				case 2:
					RowCount = 2;
					break;
				case 3:
					RowCount = 3;
					break;
				case 8:
					RowCount = 4;
					break;
				case 12:
					RowCount = 6;
					break;
				case 24:
					RowCount = 8;
					break;
				case 96:
					RowCount = 16;
					break;
			}
			return RowCount;
		}

		/// <summary>
		/// Column counterpart of CalculateRowsCount; a 24-digit map has no case of its own and
		/// falls to the default of 12 columns. Example: 8 digits give 6 columns, and with 4 rows at
		/// 2 digits each that uses exactly 8 digits.
		/// </summary>
		public int CalculateColsCount(string wellmap)
		{
			int ColsCount = 12;
			switch(wellmap.Length)
			{
				case 2:
					ColsCount = 3;
					break;
				case 3:
					ColsCount = 4;
					break;
				case 8:
					ColsCount = 6;
					break;
				case 12:
					ColsCount = 8;
					break;
				case 96:
					ColsCount = 24;
					break;
			}
			return ColsCount;
		}

		public AbsCalc AbsCalcMethod
		{
			get
			{
				return this.absCalcMethod;
			}
			set
			{
				this.absCalcMethod = value;
			}
		}

		public ArrayList MultiplexProtocolList
		{
			get { return multiplexProtocolList; }
			set { multiplexProtocolList = value; }
		}

		public bool AbsWellRef
		{
			set { this.absWellRef = value; }
			get { return this.absWellRef; }
		}

		/// <summary>
		/// Turns a result index into a well ordinal by dividing by the values each well produces,
		/// then matches it against the ordinals from AbsRefIndexes. Example: two values per well
		/// and mapIndex 5 give ordinal 2, which is true only if the third selected well is marked
		/// in the reference map.
		/// </summary>
		public bool AbsReferenceWell(int mapIndex, int runIndex)
		{
			int refWellMapIndex;
			if(multiplexProtocolList.Count == 0)
				refWellMapIndex = mapIndex / this.ValuesPerWell;
			else
			{
				MultiplexProtocol multiplexProtocol = (MultiplexProtocol)(multiplexProtocolList[runIndex]);
				refWellMapIndex = mapIndex / multiplexProtocol.valuesPerWell;
			}

			refIndexes = AbsRefIndexes(runIndex);
			foreach(int index in refIndexes)
			{
				if(index == refWellMapIndex)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True after any DataSet change not yet accepted or when a caller forced it; setting false
		/// clears only the forced flag, not pending changes.
		/// </summary>
		public bool Edited
		{
			get{ return this.forceSave || protocolDS.HasChanges();}
			set{ this.forceSave = value;}
		}

		public DataSet GetDataSet()
		{
			return protocolDS;
		}

		public ArrayList GetResultList()
		{
			return resultsList;
		}

		/// <summary>
		/// Returns a detached copy with the same schema holding the header row and the first two
		/// steps rows; those rows must exist, and any further rows are not copied.
		/// </summary>
		public DataSet CopyDataSet
		{
			get
			{
				DataSet ds = protocolDS.Clone();
				ds.Tables[0].ImportRow(protocolDS.Tables[0].Rows[0]);
				ds.Tables[1].ImportRow(protocolDS.Tables[1].Rows[0]);
				ds.Tables[1].ImportRow(protocolDS.Tables[1].Rows[1]);
				return ds;
			}
		}

		public string Version
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["Version"];}
			set{ protocolDS.Tables[0].Rows[0]["Version"] = value;}
		}

		public string Label
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["Label"];}
			set{ protocolDS.Tables[0].Rows[0]["Label"] = value;}
		}

		public bool Locked
		{
			get{ return (bool)protocolDS.Tables[0].Rows[0]["Locked"];}
			set{ protocolDS.Tables[0].Rows[0]["Locked"] = value;}
		}

		public string Creator
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["Creator"];}
			set{ protocolDS.Tables[0].Rows[0]["Creator"] = value;}
		}

		public OperationType Type
		{
			get{ return (OperationType)protocolDS.Tables[0].Rows[0]["ReaderType"];}
			set{ protocolDS.Tables[0].Rows[0]["ReaderType"] = value;}
		}

		/// <summary>
		/// The per-run setting is used only when protocols are counted and the list has an entry
		/// for runIndex; otherwise the header value applies. The two methods below follow the same
		/// rule.
		/// </summary>
		public OperationType getMultiplexOperationType(int runIndex)
		{
			if(this.NumberOfProtocols > 0 && this.MultiplexProtocolList.Count > runIndex)
				return ((MultiplexProtocol)this.MultiplexProtocolList[runIndex]).operationType;
			return Type;
		}

		public bool getMultiplexKinetics(int runIndex)
		{
			if(this.NumberOfProtocols > 0 && this.MultiplexProtocolList.Count > runIndex)
				return ((MultiplexProtocol)this.MultiplexProtocolList[runIndex]).kinetics;
			return Kinetics;
		}

		public bool GetMultiplexScanning(int runIndex)
		{
			if(this.NumberOfProtocols > 0 && this.MultiplexProtocolList.Count > runIndex)
				return ((MultiplexProtocol)this.MultiplexProtocolList[runIndex]).multiReadsPerWell;
			return MultiReadsPerWell;
		}

		public ProtocolCat Category
		{
			get{ return (ProtocolCat)protocolDS.Tables[0].Rows[0]["Category"];}
			set{ protocolDS.Tables[0].Rows[0]["Category"] = (int)value;}
		}

		public FluorometerFP FluoroFilter
		{
			get{ return (FluorometerFP)protocolDS.Tables[0].Rows[0]["FluoroFilter"];}
			set{ protocolDS.Tables[0].Rows[0]["FluoroFilter"] = (int)value;}
		}

		/// <summary>
		/// DateRead has no column default, so a new row holds DBNull; the getter then returns the
		/// current time instead of throwing, and HasDate tells the two cases apart.
		/// </summary>
		public DateTime DateRead
		{
			get
			{
				object o = protocolDS.Tables[0].Rows[0]["DateRead"];
				if(o is DateTime)
					return (DateTime)o;
				return DateTime.Now;
			}
			set{ protocolDS.Tables[0].Rows[0]["DateRead"] = value;}
		}

		public bool HasDate
		{
			get{ return protocolDS.Tables[0].Rows[0]["DateRead"] != DBNull.Value;}
		}

		public string Filename
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["Filename"];}
			set{ protocolDS.Tables[0].Rows[0]["Filename"] = value;}
		}

		public string InstrumentSN
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["InstrumentSN"];}
			set{ protocolDS.Tables[0].Rows[0]["InstrumentSN"] = value;}
		}

		public string FluoOpticalKitID
        {
            get { return (string)protocolDS.Tables[0].Rows[0]["FluoOpticalKitID"]; }
            set { protocolDS.Tables[0].Rows[0]["FluoOpticalKitID"] = value; }
        }
        
		public int Result
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["Result"];}
			set{ protocolDS.Tables[0].Rows[0]["Result"] = value;}
		}

		public string Prefix
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["Prefix"];}
			set{ protocolDS.Tables[0].Rows[0]["Prefix"] = value;}
		}

		public string WellMap
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["WellMap"];}
			set{ protocolDS.Tables[0].Rows[0]["WellMap"] = value;}
		}

		public string ReferenceWellMap
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["RefWellMap"];}
			// Also refreshes the cached reference ordinals through AbsRefIndexes(0), which reads
			// this header map only when no multiplex runs are listed.
			set 
			{ 
				protocolDS.Tables[0].Rows[0]["RefWellMap"] = value;
				refIndexes = AbsRefIndexes(0);
			}
		}

		/// <summary>
		/// Bit holding the row's first column. A row is parsed from whole hex digits, so for 6
		/// columns the 8-bit value starts at bit 7 and for 3 columns the single digit starts at bit
		/// 3, leaving low bits unused; other widths fill their digits exactly, e.g. 12 columns give
		/// 1 &lt;&lt; 11.
		/// </summary>
		private ulong GetRowMask(int cols)
		{
			ulong rowMask;
			if(cols == 6)
				rowMask = 128ul;
			else if(cols == 3)
				rowMask = 8ul;
			else
				rowMask = ((ulong)1 << (cols - 1));
			return rowMask;
		}

		/// <summary>
		/// Hex digits per plate row: cols / 4, rounded up for the two widths that are not multiples
		/// of four. Example: 12 columns give 3 digits, 6 give 2, 3 give 1, 24 give 6.
		/// </summary>
		private int GetNumCharsPerRow(int cols)	
		{
			int chars = 0;
			if(cols == 6 || cols == 3)
				chars = (cols >> 2) + 1;
			else
				chars = cols >> 2;
			return chars;
		}

		/// <summary>
		/// Finds the plate position of the index-th selected well, counting from zero row by row
		/// and left to right. If index is past the last selected well, the result is the position
		/// of the last selected well, and a map with no bits set gives (0, 0). Example: a full
		/// 12-column map and index 13 give X 1, Y 1.
		/// </summary>
		public Point WellMapLocation(int index, string wellMap)
		{
			string digit;
			ulong wellMapMask, mask;
			int wellCount = 0;
			Point loc = new Point(0, 0);
			int rows = CalculateRowsCount(wellMap);
			int cols = CalculateColsCount(wellMap);
			for(int i = 0; i < rows; i++)
			{
				mask = GetRowMask(cols);
				int chars = GetNumCharsPerRow(cols);
				digit = wellMap.Substring(i * chars, chars);
				// Each row's digits are parsed on their own as an unsigned hex value; the widest
				// row, six digits, still fits in 32 bits.
				wellMapMask = System.UInt32.Parse(digit, System.Globalization.NumberStyles.AllowHexSpecifier);
				for(int x = 0; x < cols; x++)
				{
					if((wellMapMask & mask) != 0)
					{
						loc.X = x;
						loc.Y = i;
						if(wellCount == index)
							return loc;
						wellCount++;
					}
					// Shifting right moves to the next column, so column 0 is the most significant
					// bit of the row.
					mask = mask >> 1;
				}
			}
			return loc;
		}

		/// <summary>
		/// Counts selected wells in a run's map, or in the header map when runIndex is -1 or no
		/// multiplex runs exist. Example: the default map of 24 F digits gives 96.
		/// </summary>
		public int WellMapTotal(int runIndex)
		{
			string digit;
			int total = 0;
			ulong wellMap, mask;
			string wellmap = null;
			if(this.MultiplexProtocolList.Count == 0 || runIndex == -1)
				wellmap = (string)protocolDS.Tables[0].Rows[0]["WellMap"];
			else
				wellmap = ((MultiplexProtocol)this.MultiplexProtocolList[runIndex]).wellMap;

			int rows = CalculateRowsCount(wellmap);
			int cols = CalculateColsCount(wellmap);
			for(int i = 0; i < rows; i++)
			{
				mask = GetRowMask(cols);
				int chars = GetNumCharsPerRow(cols);
				digit = wellmap.Substring(i * chars, chars);
				wellMap = System.UInt32.Parse(digit, System.Globalization.NumberStyles.AllowHexSpecifier);
				for(int x=0; x<cols; x++)
				{
					if((wellMap & mask) != 0)
						total++;
					mask = mask >> 1;
				}
			}//for rows
			return total;
		}

		public BitArray WellMapBits
		{
			get{ return CreateWellMapBits((string)protocolDS.Tables[0].Rows[0]["WellMap"]);}
		}

		/// <summary>
		/// Unlike WellMapTotal, a non-empty multiplex list is indexed with runIndex directly, so
		/// runIndex must be a valid list position there.
		/// </summary>
		public BitArray getWellMapBits(int runIndex)
		{
			if(multiplexProtocolList.Count == 0)
				return CreateWellMapBits((string)protocolDS.Tables[0].Rows[0]["WellMap"]);
			else
				return CreateWellMapBits(((MultiplexProtocol)multiplexProtocolList[runIndex]).wellMap);
		}

		/// <summary>
		/// Expands a hex well map into rows times cols flags in row-major order, so flag i*cols + x
		/// is row i, column x; the plate size comes from the string length as in the counting
		/// methods.
		/// </summary>
		public BitArray CreateWellMapBits(string wellMap)
		{
			string digit;
			ulong wellMapMask, mask;
			int cols = CalculateColsCount(wellMap);
			int rows = CalculateRowsCount(wellMap);

			BitArray bitWellMap = new BitArray(cols*rows); 
			for(int i = 0; i < rows; i++)
			{
				mask = GetRowMask(cols);
				int chars = GetNumCharsPerRow(cols);
				digit = wellMap.Substring(i * chars, chars);
				wellMapMask = System.UInt32.Parse(digit, System.Globalization.NumberStyles.AllowHexSpecifier);
				for(int x = 0; x < cols; x++)
				{
					if((wellMapMask & mask) == 0)
						bitWellMap[i*cols + x] = false;
					else
						bitWellMap[i*cols + x] = true;
					mask = mask >> 1;
				}
			}
			return bitWellMap;
		}

		public int RunCount
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["RunCount"];}
			set{ protocolDS.Tables[0].Rows[0]["RunCount"] = value;}
		}

		public int NumberOfProtocols
		{
			get { return numberOfProtocols; }
			set { numberOfProtocols = value; }
		}

		public int RunPeriod
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["RunPeriod"];}
			set{ protocolDS.Tables[0].Rows[0]["RunPeriod"] = value;}
		}

		public bool Kinetics
		{
			get{ return (bool)protocolDS.Tables[0].Rows[0]["Kinetics"];}
			// Turning kinetics on forces RunCount to 1; turning it off leaves RunCount unchanged.
			set
			{ 
				protocolDS.Tables[0].Rows[0]["Kinetics"] = value;
				if(value == true)
					this.RunCount = 1;
			}
		}

		public float KineticIntTime
		{
			get{ return (float)protocolDS.Tables[0].Rows[0]["KineticIntTime"];}
			set{ protocolDS.Tables[0].Rows[0]["KineticIntTime"] = value;}
		}

		public int KineticCount
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["KineticCount"];}
			set{ protocolDS.Tables[0].Rows[0]["KineticCount"] = value;}
		}

		public int PreRunDelay
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["PreRunDelay"];}
			set{ protocolDS.Tables[0].Rows[0]["PreRunDelay"] = value;}
		}

		public int IncubateTime
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["IncubateTime"];}
			set{ protocolDS.Tables[0].Rows[0]["IncubateTime"] = value;}
		}

		public float IncubateTemp
		{
			get{ return (float)protocolDS.Tables[0].Rows[0]["IncubateTemp"];}
			set{ protocolDS.Tables[0].Rows[0]["IncubateTemp"] = value;}
		}

		public bool IsHeatedIncubation
		{
			get{ return (bool)protocolDS.Tables[0].Rows[0]["IsHeatedIncubation"];}
			set{ protocolDS.Tables[0].Rows[0]["IsHeatedIncubation"] = value;}
		}

		public int ShakeTime
		{
			get{ return (int)protocolDS.Tables[0].Rows[0]["ShakeTime"];}
			set{ protocolDS.Tables[0].Rows[0]["ShakeTime"] = value;}
		}

		public ShakeIntensities ShakeIntensity
		{
			get{ return (ShakeIntensities)protocolDS.Tables[0].Rows[0]["ShakeIntensity"];}
			set{ protocolDS.Tables[0].Rows[0]["ShakeIntensity"] = (int)value;}
		}

		public ShakeTypes ShakeType
		{
			get{ return (ShakeTypes)protocolDS.Tables[0].Rows[0]["ShakeType"];}
			set{ protocolDS.Tables[0].Rows[0]["ShakeType"] = (int)value;}
		}

		public short DispenseVolume
		{
			get{ return (short)protocolDS.Tables[0].Rows[0]["DispenseVolume"];}
			set{ protocolDS.Tables[0].Rows[0]["DispenseVolume"] = value;}
		}

		public short PumpIndex
		{
			get{ return (short)protocolDS.Tables[0].Rows[0]["PumpIndex"];}
			set{ protocolDS.Tables[0].Rows[0]["PumpIndex"] = value;}
		}
		
		public bool MultiReadsPerWell
		{
			get{ return (bool)protocolDS.Tables[0].Rows[0]["MultiReadsPerWell"];}
			set{ protocolDS.Tables[0].Rows[0]["MultiReadsPerWell"] = value;}
		}

		public string PromptText
		{
			get{ return (string)protocolDS.Tables[0].Rows[0]["PromptText"];}
			set{ protocolDS.Tables[0].Rows[0]["PromptText"] = value;}
		}

		/// <summary>
		/// Injector accessors index the Steps rows with the injector's numeric value, so the row
		/// order built by MakeDefaultProtocol must match InjectorID.
		/// </summary>
		public bool GetInject(InjectorID injector)
		{
			return (bool)protocolDS.Tables[1].Rows[(int)injector]["Inject"];
		}

		/// <summary>
		/// Setting an injector also sets its Read flag to the same value. Afterwards, if the left
		/// injector does not inject, its Read flag depends on the right one: it reads when neither
		/// injects and does not when only the right does. Example: turning on the right injector
		/// alone leaves left Read false and right Read true.
		/// </summary>
		public void SetInject(InjectorID injector, bool state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Inject"] = state;
			protocolDS.Tables[1].Rows[(int)injector]["Read"] = state;
			if((bool)protocolDS.Tables[1].Rows[(int)InjectorID.Left]["Inject"] == false)
			{
				if((bool)protocolDS.Tables[1].Rows[(int)InjectorID.Right]["Inject"] == false)
					protocolDS.Tables[1].Rows[(int)InjectorID.Left]["Read"] = true;
				else
					protocolDS.Tables[1].Rows[(int)InjectorID.Left]["Read"] = false;
			}
		}

		public int GetVolume(InjectorID injector)
		{
			return (int)protocolDS.Tables[1].Rows[(int)injector]["Volume"];
		}

		public void SetVolume(InjectorID injector, int state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Volume"] = state;
		}

		public float GetDelay(InjectorID injector)
		{
			return (float)protocolDS.Tables[1].Rows[(int)injector]["Delay"];
		}

		public void SetDelay(InjectorID injector, float state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Delay"] = state;
		}

		public bool GetRead(InjectorID injector)
		{
			return (bool)protocolDS.Tables[1].Rows[(int)injector]["Read"];
		}

		public void SetRead(InjectorID injector, bool state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Read"] = state;
		}

		public float GetPostDelay(InjectorID injector)
		{
			return (float)protocolDS.Tables[1].Rows[(int)injector]["PostDelay"];
		}

		public void SetPostDelay(InjectorID injector, float state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["PostDelay"] = state;
		}

		public float GetIntegrationTime(InjectorID injector)
		{
			return (float)protocolDS.Tables[1].Rows[(int)injector]["IntegrationTime"];
		}

		public void SetIntegrationTime(InjectorID injector, float state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["IntegrationTime"] = state;
		}

		public int GetWavelengthCount(InjectorID injector)
		{
			return (int)protocolDS.Tables[1].Rows[(int)injector]["WavelengthCount"];
		}

		public void SetWavelengthCount(InjectorID injector, int state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["WavelengthCount"] = state;
		}

		public string GetWavelength1(InjectorID injector)
		{
			return (string)protocolDS.Tables[1].Rows[(int)injector]["Wavelength1"];
		}

		public void SetWavelength1(InjectorID injector, string state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Wavelength1"] = state;
		}

		public string GetWavelength2(InjectorID injector)
		{
			return (string)protocolDS.Tables[1].Rows[(int)injector]["Wavelength2"];
		}

		public void SetWavelength2(InjectorID injector, string state)
		{
			protocolDS.Tables[1].Rows[(int)injector]["Wavelength2"] = state;
		}



		/// <summary>
		/// Returns one plain value for a result position. Absorbance goes through the reference
		/// calculation; for nested layouts the run's first entry comes from MapToResultsList, and
		/// scanning runs average the well's float[] found there plus mapIndex while other runs
		/// index into the run's ArrayList; a single plain run reads the flat list directly.
		/// </summary>
		public float GetMapValueRead(int runIndex, int mapIndex)
		{
			OperationType opType = getMultiplexOperationType(runIndex);
			if(opType == OperationType.Absorbance)
				return this.GetAbsMapValueCalced(runIndex, mapIndex);


			if(RunCount > 1 || NumberOfProtocols > 1 || GetMultiplexScanning(runIndex))
			{
				int resultIndex = MapToResultsList(runIndex);
				if(GetMultiplexScanning(runIndex))
					return GetAverageValue((float[])resultsList[resultIndex + mapIndex]);
				else
					return (float)(((ArrayList) resultsList[resultIndex])[mapIndex]);
			}
			else
				return (float)resultsList[mapIndex];
		}

		/// <summary>
		/// Averages an array whose element 0 holds the value count n, summing elements 1 to n and
		/// dividing by n. Values past the array end are skipped but still counted in n, and n of 0
		/// gives 0/0, which is NaN for floats. Example: {3, 2, 4, 6} gives 12 / 3 = 4.
		/// </summary>
		private float GetAverageValue(float[] resultsList)
		{
			float sum = 0;

			//this first loop accumulates the total value of the well size defined in the first element of the results
			//float resultsList containing the Scanned data array. 
			for(int i = 1; i <= resultsList[0]; i++)
			{
				if(i < resultsList.Length)
					sum += resultsList[i];
				
			}

			//the average value is calculated by dividing the total value by the well size.
			float values = sum / resultsList[0];
			return values;
		}

		/// <summary>
		/// Returns one well's raw array from a multiplexed scanning run, or each element converted
		/// by CalculateScanningODValue for absorbance. An empty multiplex list or a short results
		/// list makes the ArrayList indexer throw ArgumentOutOfRangeException, which is turned into
		/// an empty array.
		/// </summary>
		public float[] GetScannedValues(int runIndex, int mapIndex)
		{
			int resultIndex = this.MapToResultsList(runIndex);
			try
			{
				float[] values = (float[])resultsList[resultIndex + mapIndex];
				OperationType opType = ((MultiplexProtocol)multiplexProtocolList[runIndex]).operationType;
				if(opType != OperationType.Absorbance)
					return values;
				else
				{
					float[] retVals = new float[values.Length];
					for(int i = 0; i < values.Length; i++)
					{
						retVals[i] = this.CalculateScanningODValue(values[i], runIndex, mapIndex);
					}
					return retVals;
				}
				
			}
			catch(ArgumentOutOfRangeException)
			{
				return new float[0];
			}
		}

		/// <summary>
		/// Computes an absorbance result. In a run's value list the first 2 * valuesPerWell entries
		/// are on/off reference pairs, one pair per value slot, followed by the well readings, and
		/// mapIndex % valuesPerWell picks the slot. Scanning runs are handed to
		/// getAverageScanningODValue instead.
		/// </summary>
		private float GetAbsMapValueCalced(int runIndex, int mapIndex)
		{
    		float absValue = 0;
   			float refValue;

			int wellIndex;
			int valsPerWell;
			if(this.multiplexProtocolList.Count == 0)
				wellIndex = mapIndex % ValuesPerWell;
			else
				wellIndex = mapIndex % ((MultiplexProtocol)multiplexProtocolList[runIndex]).valuesPerWell;
			
			ArrayList readList;
			
			if(RunCount > 1 || NumberOfProtocols > 1 || GetMultiplexScanning(runIndex))
			{
				if(GetMultiplexScanning(runIndex))
					readList = ConvertToArrayList((float[])resultsList[MapToResultsList(runIndex)]) ;
				else
					readList = (ArrayList) resultsList[MapToResultsList(runIndex)];

			}
			else
				readList = resultsList;

			// For scanning runs the list read above is replaced by this well's own array, found at
			// the run's start plus mapIndex.
			if(GetMultiplexScanning(runIndex))
			{
				readList = ConvertToArrayList((float[])resultsList[MapToResultsList(runIndex) + mapIndex]) ;
				return getAverageScanningODValue(readList, runIndex, mapIndex);
			}

			else
			{
				
				// With reference wells the reference level comes from their averaged readings;
				// otherwise it is the slot's on reading minus its off reading.
				if(absWellRef)
				{
					refValue = CalcAbsPlateReference(runIndex, wellIndex);
				}
				else
				{
					refValue= (float)readList[wellIndex * 2] - (float)readList[1 + wellIndex * 2];
				}

				if(multiplexProtocolList.Count == 0)
					valsPerWell = 2 * this.ValuesPerWell;
				else
					valsPerWell = 2 * ((MultiplexProtocol)multiplexProtocolList[runIndex]).valuesPerWell;

				// The well reading is offset past the reference pairs, has the slot's off reading
				// removed and is clamped at zero. Example: one value per well, on 1000, off 100
				// and reading 190 give 90 / 900 = 0.1, so AB 1.0, %T 10 and %A 90.
				float wellValue = (float)readList[mapIndex + valsPerWell] - (float)readList[1 + wellIndex * 2];			
				wellValue = (float)Math.Max(wellValue, 0);

				float measuredValue = wellValue / refValue;
				
				switch(absCalcMethod)
				{
					case AbsCalc.AB:
						// A zero ratio would make the logarithm infinite, so it is reported as the
						// cap of 5; any other result is also capped at 5.
						if(measuredValue == 0)
							absValue = 5f;
						else
							absValue = (float)(Math.Min(5, -Math.Log10(measuredValue)));
						break;
					case AbsCalc.PercentT:
						absValue = measuredValue * 100f;
						break;
					case AbsCalc.PercentA:
						absValue = (1 - measuredValue) * 100f;
						break;
				}
				return absValue;
			}
		}

		/// <summary>
		/// Averages OD over one well's scanned readings. The first well's array of a run also holds
		/// the two reference readings in elements 1 and 2, so they are removed and the count
		/// lowered by 2 before conversion. Example: {6, on, off, a, b, c, d} becomes {4, a, b, c,
		/// d}. Element 0 keeps the count; only the readings are converted.
		/// </summary>
		public float getAverageScanningODValue(ArrayList results, int runIndex, int mapIndex)
		{
			if(mapIndex == 0)
			{
				const int skip = 2;
				float[] valuesArray = new float[results.Count - skip];
				int index = 1;
				//this condition will check the first two elements of the results array containing the ref results

				//and ignore them.
				valuesArray[0] = (float)results[0] - (float)skip;
				for(int i = 3; i < results.Count; i++)
				{
					valuesArray[index++] = (float)results[i];
				}

				//This code is added since each well containing the well size in the first element, when calculating
				//scanning needs to be handled. The total of each well containing in the first element of each float[]
				//needs to be divided by individual size of each well. For ex, well 1 containing 4 wells will have a 
				//value of 4 in the first element, whereas well 2 will have a value of 9 in the first element containing 9
				//wells.

				float[] moddedValue = new float[valuesArray.Length];
				moddedValue[0] = valuesArray[0];
				for(int i = 1; i < valuesArray.Length; i++)
				{
					moddedValue[i] = this.CalculateScanningODValue(valuesArray[i], runIndex, mapIndex);
				}
				return this.GetAverageValue(moddedValue);
			}
			else
			{

				float[] moddedValue = new float[results.Count];
				moddedValue[0] = (float)results[0];
				for(int i = 1; i < results.Count; i++)
				{
					moddedValue[i] = this.CalculateScanningODValue((float)(results[i]), runIndex, mapIndex);
				}
				return this.GetAverageValue(moddedValue);
			}
		}

		/// <summary>
		/// Converts one scanned reading to OD. The reference is elements 1 minus 2 of the run's
		/// first entry, which in a scanning array are the on and off readings after the count, or
		/// the reference wells' level; the off reading is subtracted from the value, clamped at
		/// zero, and the same three formulas as GetAbsMapValueCalced apply.
		/// </summary>
		public float CalculateScanningODValue(float wellScannedValues, int runIndex, int mapIndex)
		{
			float absValue = 0;
			float refValue;

			ArrayList readList;
			
			if(RunCount > 1 || NumberOfProtocols > 1 || GetMultiplexScanning(runIndex))
			{
				if(GetMultiplexScanning(runIndex))
					readList = ConvertToArrayList((float[])resultsList[MapToResultsList(runIndex)]) ;
				else
					readList = (ArrayList) resultsList[MapToResultsList(runIndex)];

			}
			else
				readList = resultsList;

			if(absWellRef)
			{
				refValue = CalcAbsPlateReference(runIndex, 0);
			}
			else
			{
				refValue= (float)readList[1] - (float)readList[2];
			}

			float wellValue = wellScannedValues - (float)readList[2];			
			wellValue = (float)Math.Max(wellValue, 0);

			float measuredValue = wellValue / refValue;
				
			switch(absCalcMethod)
			{
				case AbsCalc.AB:
					if(measuredValue == 0)
						absValue = 5f;
					else
						absValue = (float)(Math.Min(5, -Math.Log10(measuredValue)));
					break;
				case AbsCalc.PercentT:
					absValue = measuredValue * 100f;
					break;
				case AbsCalc.PercentA:
					absValue = (1 - measuredValue) * 100f;
					break;
			}
			return absValue;
		}
		
		/// <summary>
		/// Counts values for a run. Nested layouts report the well count for float[] runs and the
		/// list length for ArrayList runs, and 0 when runIndex + 1 exceeds the number of entries;
		/// the flat layout returns the whole list length whatever runIndex is.
		/// </summary>
		public int GetValueCount(int runIndex)
		{
			if(RunCount > 1 || NumberOfProtocols > 1)
			{
				if(runIndex + 1 > resultsList.Count)
					return 0;
				else if(resultsList[MapToResultsList(runIndex)].GetType().ToString() == "System.Single[]")
					return this.WellMapTotal(runIndex);
				else
					return ((ArrayList)resultsList[MapToResultsList(runIndex)]).Count;
			}
			else
				return resultsList.Count;
		}

		/// <summary>
		/// Turns a run number into the position of its first entry in the results list: kinetic and
		/// scanning runs take one entry per selected well, other runs take one. Example: if run 0
		/// scans 10 wells and run 1 is plain, run 2 starts at 10 + 1 = 11.
		/// </summary>
		public int MapToResultsList(int runIndex)
		{
			int resultsIndex = 0;
			for(int i = 0; i < runIndex; i++)
			{
				if(getMultiplexKinetics(i) || GetMultiplexScanning(i))
					resultsIndex += this.WellMapTotal(i);
				else
					resultsIndex++;
			}
			return resultsIndex;
		}
        
		/// <summary>
		/// Averages the readings of the run's reference wells for one value slot and subtracts that
		/// slot's off reading. When no reference well contributes, the slot's on reading is used
		/// instead, so the result then equals the plain on-minus-off reference.
		/// </summary>
		private float CalcAbsPlateReference(int runIndex, int valIndex)
		{
			float refValue = 0;
			int count = 0;
			refIndexes = AbsRefIndexes(runIndex);

			ArrayList readList = null;
			if(RunCount > 1 || NumberOfProtocols > 1 || GetMultiplexScanning(runIndex))
			{
				if(GetMultiplexScanning(runIndex))
					readList = ConvertToArrayList((float[])resultsList[MapToResultsList(runIndex)]);
				else
					readList = (ArrayList) resultsList[MapToResultsList(runIndex)];

			}
			else
				readList = resultsList;

			int numValues;
			float[] moddedValues;
			const int injectShift = 2;
			foreach(int index in refIndexes)
			{
				
				if(this.MultiplexProtocolList.Count > 0)
					numValues = ((MultiplexProtocol)multiplexProtocolList[runIndex]).valuesPerWell;
				else
					numValues = this.ValuesPerWell;

				int refIndex;
				// Positions skip the leading reference pairs: with two values per well that is
				// four entries plus two per earlier well plus the slot, otherwise the single pair
				// of two entries. Example: one value per well and ordinal 1 give position 3.
				if(numValues == 2)
					refIndex = (index * 2) + 4 + valIndex; 
				else
					refIndex = index + injectShift;

                
				if(GetMultiplexScanning(runIndex) && index < resultsList.Count )
					{
                          // The first well's array also carries the reference readings, so the
                          // count is lowered by refIndex and copying starts after position
                          // refIndex before averaging.
                          if ( index == 0)
                          {
                              moddedValues = new float[readList.Count - count];
                              int innerIndex = 1;
                              moddedValues[0] = (float)readList[0] - (float)refIndex;
                              for (int i = refIndex + 1; i < ((float[])resultsList[MapToResultsList(runIndex) + index]).Length; i++)
                                  moddedValues[innerIndex++] = (float)((float[])resultsList[MapToResultsList(runIndex)])
                                      .GetValue(i);
                              refValue += this.GetAverageValue(moddedValues);
                              count++;
                          }
                          else
                          {
                              refValue += this.GetAverageValue((float[])resultsList[MapToResultsList(runIndex) + index]);
                              count++;
                          }

					}
				
				else if(refIndex < readList.Count)
                    {
                    	refValue += (float)readList[refIndex];
                    	count++;
                    }
			}
			if(count > 0)
				refValue /= count;
            else
            {
                if (GetMultiplexScanning(runIndex))
                {
                    refValue = (float)readList[1 + valIndex * 2];
                }
                else
                {
                    refValue = (float)readList[valIndex * 2];
                }
            }
            // Scanning arrays keep the count in element 0, so their on and off readings sit one
            // position later than in plain lists.
            if (GetMultiplexScanning(runIndex))
            {
                refValue -= (float)readList[2 + valIndex * 2];
            }
            else
            {
                refValue -= (float)readList[1 + valIndex * 2];
            }
              
			return refValue;
		}

		/// <summary>
		/// Boxes each float into an ArrayList so float[] runs can be indexed the same way as
		/// ArrayList runs.
		/// </summary>
		private ArrayList ConvertToArrayList(float[] floatArray)
		{
			ArrayList arrayList = new ArrayList();
			foreach(float value in floatArray)
			{
				arrayList.Add(value);
			}
			
			return arrayList;			
		}

		/// <summary>
		/// Lists, for each selected well marked in the reference map, its ordinal among selected
		/// wells rather than its plate position. Example: wells 0, 1 and 5 selected and well 5
		/// marked give {2}. Both maps are read at the same bit index, so the reference map needs
		/// the same plate format as the well map.
		/// </summary>
		private ArrayList AbsRefIndexes(int runIndex)
		{
			BitArray referenceMap;
			if(multiplexProtocolList.Count == 0)
				referenceMap = CreateWellMapBits(this.ReferenceWellMap);
			else
				referenceMap = CreateWellMapBits(((MultiplexProtocol)multiplexProtocolList[runIndex]).refWellMap);

			BitArray wellMap = getWellMapBits(runIndex);
			ArrayList refWellIndexes = new ArrayList();
			int refWellMapIndex = 0;
			for(int i = 0; i < wellMap.Count; i++)
			{
				if(wellMap[i])
				{ 
					if(referenceMap[i])
						refWellIndexes.Add(refWellMapIndex);
					refWellMapIndex++;
				}
			}
			return refWellIndexes;
		}

		/// <summary>
		/// Values each well yields per read: 1 for kinetics, otherwise the wavelength count summed
		/// over injectors whose Read flag is set. With the default steps only the left injector
		/// reads, giving 1. The setter does nothing.
		/// </summary>
		public int ValuesPerWell
		{
			get
			{
				if(Kinetics == true)
					return 1;

				int injectors = 0;
				for(int i = 0; i < protocolDS.Tables[1].Rows.Count; i++)
				{
					InjectorID injector = (InjectorID)i;
					if(this.GetRead(injector))
						injectors += GetWavelengthCount(injector);
				}
				return injectors;
			}
            set { }
		}
		#endregion

		//ctor
		public Protocol()
		{
			this.MakeDefaultProtocol(protocolDS);
		}

		/// <summary>
		/// Replaces the DataSet without rebuilding anything; results, multiplex runs and plate size
		/// are kept as they are.
		/// </summary>
		public void SetDataSet(DataSet theDataSet)
		{
			protocolDS = theDataSet;
		}

		#region CSVWriter
		/// <summary>
		/// Writes name.csv in the directory through CSVWriter, then accepts changes and clears the
		/// forced flag so Edited reads false.
		/// </summary>
		public void WriteProtocolFile(DirectoryInfo directory, ProtocolInfo protocolInfo, bool overWrite)
		{
			CSVWriter writer = new CSVWriter();
			string filename = Path.Combine(directory.FullName, protocolInfo.Name + ".csv");
			writer.WriteProtocolFile(this, filename, overWrite);
			protocolDS.AcceptChanges();
            forceSave = false;
		}

		public void WriteDataFile(DirectoryInfo directory, string filename)
		{
			CSVWriter writer = new CSVWriter();
			writer.WriteDataFile(this, directory, filename);
			protocolDS.AcceptChanges();
            forceSave = false;
		}
		#endregion

		#region CSVReader
		/// <summary>
		/// Loads a data file into this protocol through CSVReader and marks the protocol as
		/// unedited.
		/// </summary>
		public void ReadDataFile(string filename)
		{
			CSVReader reader = new CSVReader();
			reader.ReadFile(this, filename);
			protocolDS.AcceptChanges();
            forceSave = false;
		}


		/// <summary>
		/// Reads the protocol named by pInfo, then overwrites Label and Category from pInfo and
		/// accepts changes a second time so those assignments do not count as edits. Plate size is
		/// set from the well map length with the same table as CalculateRowsCount and
		/// CalculateColsCount. An empty name reads nothing and returns false.
		/// </summary>
		public bool ReadProtocolFile(DirectoryInfo directory, ProtocolInfo pInfo)
		{
			bool ret = false;
			if(pInfo.Name != string.Empty)
			{
				string filename = Path.Combine(directory.FullName, pInfo.Name + ".csv");
				CSVReader reader = new CSVReader();
				ret = reader.ReadProtocolFile(this, filename, pInfo.ProtocolIndex);
				protocolDS.AcceptChanges();
                forceSave = false;
				this.Label = pInfo.Name;
				this.Category = pInfo.Category;

				protocolDS.AcceptChanges();

				switch(this.WellMap.Length)
				{
					case 2: 
						this.PlateColumns = 3;
						this.PlateRows = 2;
						break;
					case 3: 
						this.PlateColumns = 4;
						this.PlateRows = 3;
						break;
					case 8: 
						this.PlateColumns = 6;
						this.PlateRows = 4;
						break;
					case 12: 
						this.PlateColumns = 8;
						this.PlateRows = 6;
						break;
					case 96: 
						this.PlateColumns = 24;
						this.PlateRows = 16;
						break;
					default: 
						this.PlateColumns = 12;
						this.PlateRows = 8;
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Reverts the DataSet to its last accepted state; the forced-edit flag and the results are
		/// left untouched.
		/// </summary>
		public void RejectChanges()
		{
			protocolDS.RejectChanges();
		}
		#endregion

		#region DataSet Schema

		/// <summary>
		/// Adds the tables, one header row of column defaults and two steps rows: the first keeps
		/// the defaults, Injector Left and Read true, and the second is set to Injector Right with
		/// Read false.
		/// </summary>
		private void MakeDefaultProtocol(DataSet protocol)
		{
			CreateSchema(protocol);
			DataRow protocolHeader = protocol.Tables["ProtocolHeader"].NewRow();
			
			protocol.Tables["ProtocolHeader"].Rows.Add(protocolHeader);
			
			DataRow protocolStep = protocol.Tables["Steps"].NewRow();
			protocol.Tables["Steps"].Rows.Add(protocolStep);
            
			protocolStep = protocol.Tables["Steps"].NewRow();
			protocolStep["Injector"] = InjectorID.Right;
			protocolStep["Read"] = false;
			protocol.Tables["Steps"].Rows.Add(protocolStep);
            
		}

		#endregion

		public void AddStartTime(DateTime time)
		{
			startTimes.Add(time);
		}

		public ArrayList GetStartTimes
		{
			get { return startTimes; }
		}

		/// <summary>
		/// Result count and protocol index of the last nested append, used by AddDataPoint to
		/// decide when to open a new per-run list.
		/// </summary>
		int prevDataCount = 0;
		int prevProtocolIdx = 0;
		/// <summary>
		/// Appends one reading in the layout the read methods expect. Kinetic and multi-read runs
		/// fill one float[] per well with element 0 as the fill count; repeated runs or
		/// multiplexing append to per-run ArrayLists; otherwise the reading goes straight into the
		/// flat list.
		/// </summary>
		public void AddDataPoint(float dataPoint, int multiplexing, int currentProtocolIdx)
		{
			if(Kinetics ||MultiReadsPerWell)
			{
				int count;

				// Values per well: the kinetic count, 9 for a 3-column plate, or 5 otherwise.
				if(Kinetics)
					count = this.KineticCount;
				else if(this.PlateColumns == 3)
					count = 9;
				else
					count = 5;//one extra for the well size.

				// The first array of an absorbance protocol, at its mapped start or one past it,
				// gets two extra slots for the reference on and off readings.
				if(this.Type == OperationType.Absorbance)
				{
					if(resultsList.Count == MapToResultsList(currentProtocolIdx) || 
						resultsList.Count == MapToResultsList(currentProtocolIdx) + 1)
						count+= 2;
				}
				
				// The first array is added empty so that the fill step below stores into it.
				if(resultsList.Count == 0)
				{
					float[] newResults = new float[count + 1];
					resultsList.Add(newResults);
				}
				
				if(resultsList[resultsList.Count-1].GetType().ToString() == "System.Single[]")
				{
					float[] results = (float[])resultsList[resultsList.Count - 1];
					int pos = (int)results[0];
				
					// Fills the next slot while the count is below capacity. Example: with count 5
					// the array has 6 elements; after five readings element 0 is 5, and the next
					// reading opens a new array with element 0 set to 1.
					if(pos < count && results.Length > count)
					{
						results[pos + 1] = dataPoint;
						results[0]++;
					}
					else
					{
						//if pos == 96 for absorbance then ref has already been filled
						if(this.Type == OperationType.Absorbance && resultsList.Count == MapToResultsList(currentProtocolIdx) + 1)
							count -= 2;

						float[] newResults = new float[count + 1];
						newResults[0] = 1;
						newResults[1] = dataPoint;
						resultsList.Add(newResults);
					}

				}
				else
				{
					float[] newResults = new float[count + 1];
					newResults[0] = 1;
					newResults[1] = dataPoint;
					resultsList.Add(newResults);
				}
			}
			else if(RunCount > 1 || multiplexing > 1)
			{
				// Expected entries per run: selected wells times values per well, plus the
				// reference pairs for absorbance; steps that do not read use the plate row count
				// instead.
				int resultCount = this.WellMapTotal(-1) * this.ValuesPerWell;
				if(this.Type == OperationType.Absorbance)
					resultCount += 2 * this.ValuesPerWell; //two ref values
				if(Type == OperationType.Shaking || Type == OperationType.Incubation || Type == OperationType.Dispense || Type == OperationType.UserPrompt)
					resultCount = this.PlateRows;

				if(resultsList.Count == 0)
				{
					ArrayList results = new ArrayList();
					resultsList.Add(results);
				}

				if(resultsList[resultsList.Count-1].GetType().ToString() != "System.Single[]")
				{
					// A new per-run list is opened when the protocol index changed, when the last
					// list already holds resultCount entries, or when the last recorded count is
					// non-zero and smaller than the current one.
					ArrayList results = (ArrayList)resultsList[resultsList.Count - 1];
					//if the protocols have changed, or protocol isn't complete
					if(results.Count < resultCount && prevProtocolIdx == currentProtocolIdx) //only add if the resultput has not been filled up
					{
						//if this isn't the first result add the new result on a differnet line. 
						if(prevDataCount != 0 && prevDataCount < resultCount) 
						{
							ArrayList newResults = new ArrayList();
							resultsList.Add(newResults);
							newResults.Add(dataPoint);
						}
						else
							results.Add(dataPoint);
						prevDataCount = resultCount;
					}
					else
					{
						ArrayList newResults = new ArrayList();
						resultsList.Add(newResults);
						newResults.Add(dataPoint);
						prevDataCount = resultCount;
						prevProtocolIdx = currentProtocolIdx;
					}
				}
				else
				{
					ArrayList newResults = new ArrayList();
					resultsList.Add(newResults);
					newResults.Add(dataPoint);
					prevDataCount = resultCount;
					prevProtocolIdx = currentProtocolIdx;
				}
					
			}
			else
				resultsList.Add(dataPoint);
		}

		/// <summary>
		/// Builds a display name for a result position: for absorbance the first two are the
		/// reference readings, and the rest map to a well through the values per well, or through
		/// the kinetic count for kinetic luminescence. Example: one value per well, the default map
		/// and position 13 give B2. The letter table covers 16 rows.
		/// </summary>
		private string Wellname(int resultIndex)
		{

			if(Type == OperationType.Absorbance)
			{
				if(resultIndex < 2)
				{
					string[] refNames = {"Ref(on)", "Ref(off)" };
					return refNames[resultIndex];
				}
				resultIndex -= 2;
			}
			int wellIndex;
			if(Type == OperationType.Luminescence && Kinetics)
				wellIndex = resultIndex / KineticCount;
			else
				wellIndex = resultIndex / ValuesPerWell;

			Point pt = WellMapLocation(wellIndex, this.WellMap);

			string[] alpha = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			return alpha[pt.Y] + (pt.X + 1).ToString();
		}

		private void CreateSchema(DataSet newProtocol)
		{
			DataTable headerDT = CreateProtocolHeaderTable();
			
			DataTable stepsDT = CreateStepsTable();

			newProtocol.Tables.Add(headerDT);
			newProtocol.Tables.Add(stepsDT);
		}

		 /// <summary>
		 /// Defines the header columns and their defaults; each accessor casts to the type given
		 /// here, so a column's type and its property's cast must change together.
		 /// </summary>
		 DataTable CreateProtocolHeaderTable()
		{

			DataTable protocolHeader = new DataTable("ProtocolHeader");

			DataColumn colVersion = new DataColumn("Version");
			colVersion.DataType = typeof(System.String);
			colVersion.DefaultValue = "1.0";

			DataColumn colLabel = new DataColumn("Label");
			colLabel.DataType = typeof(System.String);
			colLabel.DefaultValue = "Protocol";

			DataColumn colLocked = new DataColumn("Locked");
			colLocked.DataType = typeof(System.Boolean);
			colLocked.DefaultValue = false;

			DataColumn colCreator = new DataColumn("Creator");
			colCreator.DataType = typeof(System.String);
			colCreator.DefaultValue = "User";

			DataColumn colType = new DataColumn("ReaderType");
			colType.DataType = typeof(System.Int32);
			colType.DefaultValue = OperationType.Luminescence;

			DataColumn colCategory = new DataColumn("Category");
			colCategory.DataType = typeof(System.Int32);
			colCategory.DefaultValue = 0;

			DataColumn colFilter = new DataColumn("FluoroFilter");
			colFilter.DataType = typeof(System.Int32);
			colFilter.DefaultValue = FluorometerFP.Red;

			// No default, so new rows start with DBNull, which DateRead and HasDate handle.
			DataColumn colDate = new DataColumn("DateRead");
            colDate.DataType = typeof(System.DateTime);

			DataColumn colFilename = new DataColumn("Filename");
			colFilename.DataType = typeof(System.String);
			colFilename.DefaultValue = string.Empty;

			DataColumn instrumentSN = new DataColumn("InstrumentSN");
			instrumentSN.DataType = typeof(System.String);
			instrumentSN.DefaultValue = string.Empty;

			DataColumn OpticalKitID = new DataColumn("FluoOpticalKitID");
			OpticalKitID.DataType = typeof(System.String);
            OpticalKitID.DefaultValue = string.Empty;

			DataColumn colResult = new DataColumn("Result");
			colResult.DataType = typeof(System.Int32);
			colResult.DefaultValue = 0;

			DataColumn colPrefix = new DataColumn("Prefix");
			colPrefix.DataType = typeof(System.String);
			colPrefix.DefaultValue = "Results";

			// 24 F digits select all 96 wells of an 8 by 12 plate; the reference map default sets
			// no bits, so there are no reference wells.
			DataColumn colWellMap = new DataColumn("WellMap");
			colWellMap.DataType = typeof(System.String);
			colWellMap.DefaultValue = "FFFFFFFFFFFFFFFFFFFFFFFF";

			DataColumn colRefWellMap = new DataColumn("RefWellMap");
			colRefWellMap.DataType = typeof(System.String);
			colRefWellMap.DefaultValue = "000000000000000000000000";

			DataColumn colRunCount = new DataColumn("RunCount");
			colRunCount.DataType = typeof(System.Int32);
			colRunCount.DefaultValue = 1;

			DataColumn colRunPeriod = new DataColumn("RunPeriod");
			colRunPeriod.DataType = typeof(System.Int32);
			colRunPeriod.DefaultValue = 60;

			DataColumn colPreRunDelay = new DataColumn("PreRunDelay");
			colPreRunDelay.DataType = typeof(System.Int32);
			colPreRunDelay.DefaultValue = 0;

			DataColumn colKinetics = new DataColumn("Kinetics");
			colKinetics.DataType = typeof(System.Boolean);
			colKinetics.DefaultValue = false;

			DataColumn colKineticCount = new DataColumn("KineticCount");
			colKineticCount.DataType = typeof(System.Int32);
			colKineticCount.DefaultValue = 10;

			DataColumn colKineticIntTime = new DataColumn("KineticIntTime");
			colKineticIntTime.DataType = typeof(System.Single);
			colKineticIntTime.DefaultValue = (float)(1);

			DataColumn colMultiWells = new DataColumn("MultiReadsPerWell");
			colMultiWells.DataType = typeof(System.Boolean);
			colMultiWells.DefaultValue = false;

			DataColumn colIncubateTime = new DataColumn("IncubateTime");
			colIncubateTime.DataType = typeof(System.Int32);
			colIncubateTime.DefaultValue = 30;

			DataColumn colIsHeatedIncubation= new DataColumn("IsHeatedIncubation");
			colIsHeatedIncubation.DataType = typeof(System.Boolean);
			colIsHeatedIncubation.DefaultValue = false;

			DataColumn colIncubateTemp = new DataColumn("IncubateTemp");
			colIncubateTemp.DataType = typeof(System.Single);
			colIncubateTemp.DefaultValue = 25f;

			DataColumn colShakeTime = new DataColumn("ShakeTime");
			colShakeTime.DataType = typeof(System.Int32);
			colShakeTime.DefaultValue = 30;

			DataColumn colShakeType = new DataColumn("ShakeType");
			colShakeType.DataType = typeof(System.Int32);
			colShakeType.DefaultValue = 1;

			DataColumn colShakeIntensity = new DataColumn("ShakeIntensity");
			colShakeIntensity.DataType = typeof(System.Int32);
			colShakeIntensity.DefaultValue = 1;

			DataColumn colDispenseVolume = new DataColumn("DispenseVolume");
			colDispenseVolume.DataType = typeof(System.Int16);
			colDispenseVolume.DefaultValue = 100;

			DataColumn colPumpIndex = new DataColumn("PumpIndex");
			colPumpIndex.DataType = typeof(System.Int16);
			colPumpIndex.DefaultValue = 1;

			DataColumn colPromptText = new DataColumn("PromptText");
			colPromptText.DataType = typeof(System.String);
			colPromptText.DefaultValue = "Enter Message";

			protocolHeader.Columns.Add(colVersion);
			protocolHeader.Columns.Add(colLabel);
			protocolHeader.Columns.Add(colLocked);
			protocolHeader.Columns.Add(colCreator);
			protocolHeader.Columns.Add(colType);
			protocolHeader.Columns.Add(colCategory);
			protocolHeader.Columns.Add(colFilter);
			protocolHeader.Columns.Add(colDate);
			protocolHeader.Columns.Add(colFilename);
			protocolHeader.Columns.Add(instrumentSN);
			protocolHeader.Columns.Add(OpticalKitID);
			protocolHeader.Columns.Add(colResult);
			protocolHeader.Columns.Add(colPrefix);
			protocolHeader.Columns.Add(colWellMap);
			protocolHeader.Columns.Add(colRefWellMap);
			protocolHeader.Columns.Add(colRunCount);
			protocolHeader.Columns.Add(colRunPeriod);
			protocolHeader.Columns.Add(colPreRunDelay);
			protocolHeader.Columns.Add(colKinetics);
			protocolHeader.Columns.Add(colKineticCount);
			protocolHeader.Columns.Add(colKineticIntTime);
			protocolHeader.Columns.Add(colIncubateTemp);
			protocolHeader.Columns.Add(colIsHeatedIncubation);
			protocolHeader.Columns.Add(colIncubateTime);
			protocolHeader.Columns.Add(colShakeIntensity);
			protocolHeader.Columns.Add(colShakeTime);
			protocolHeader.Columns.Add(colShakeType);
			protocolHeader.Columns.Add(colDispenseVolume);
			protocolHeader.Columns.Add(colPumpIndex);
			protocolHeader.Columns.Add(colMultiWells);
			protocolHeader.Columns.Add(colPromptText);

			return protocolHeader;
		}

		/// <summary>
		/// Defines one row per injector; the Inject and Read columns drive SetInject and
		/// ValuesPerWell.
		/// </summary>
		DataTable CreateStepsTable()
		{
			DataTable steps = new DataTable("Steps");

			DataColumn colInjector = new DataColumn("Injector");
			colInjector.DataType = typeof(System.Int32);
			colInjector.DefaultValue = InjectorID.Left;

   			DataColumn colInject = new DataColumn("Inject");
			colInject.DataType = typeof(System.Boolean);
			colInject.DefaultValue = false;
			
			DataColumn colVolume = new DataColumn("Volume");
			colVolume.DataType = typeof(System.Int32);
			colVolume.DefaultValue = 100;

			DataColumn colDelay = new DataColumn("Delay");
			colDelay.DataType = typeof(System.Single);
			colDelay.DefaultValue = 3.0;
            
			// Read defaults to true, which is why MakeDefaultProtocol switches it off for the
			// right-injector row.
			DataColumn colRead = new DataColumn("Read");
			colRead.DataType = typeof(System.Boolean);
			colRead.DefaultValue = true;

			DataColumn colPostDelay = new DataColumn("PostDelay");
			colPostDelay.DataType = typeof(System.Single);
			colPostDelay.DefaultValue = 0.0;

			DataColumn colIntTime = new DataColumn("IntegrationTime");
			colIntTime.DataType = typeof(System.Single);
			colIntTime.DefaultValue = 0.5;

			DataColumn colWavelengthCount = new DataColumn("WavelengthCount");
			colWavelengthCount.DataType = typeof(System.Int32);
			colWavelengthCount.DefaultValue = 1;

			DataColumn colWavelength1 = new DataColumn("Wavelength1");
			colWavelength1.DataType = typeof(System.String);
			colWavelength1.DefaultValue = "450";
			
			DataColumn colWavelength2 = new DataColumn("Wavelength2");
			colWavelength2.DataType = typeof(System.String);
			colWavelength2.DefaultValue = "450";

			steps.Columns.Add(colInjector);
			steps.Columns.Add(colInject);
			steps.Columns.Add(colVolume);
			steps.Columns.Add(colDelay);
			steps.Columns.Add(colRead);
			steps.Columns.Add(colPostDelay);
			steps.Columns.Add(colIntTime);
			steps.Columns.Add(colWavelengthCount);
			steps.Columns.Add(colWavelength1);
			steps.Columns.Add(colWavelength2);
			return steps;
		}

	}
}
