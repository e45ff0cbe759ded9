/*
 * Shared base for the plate-read actions. It turns a well selection into the pmap string that
 * OPMODE takes, starts a protocol with it, then moves the expected RESULT records into the
 * client's result queue. Subclasses call GetPlateRowsColumns and GetScanPoints to visit single
 * wells at several offset points, StartOperation to launch each read and ReadResults to drain it.
 * The protected fields carry plate geometry and a running scan-point count between those calls, so
 * GetPlateRowsColumns must run before the geometry fields are read.
 */
using System;
using System.Threading;
using System.Collections;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for LLCReadAction.
	/// </summary>
	internal class LLCReadAction : LLCAction
	{
		protected int plateRowCount;
		protected int plateColumnCount;
		/// <summary>
		/// Subclasses reset this at the start of Execute and add one for each scan point; in
		/// multi-read runs ReadResults stamps it into each result's si.
		/// </summary>
		protected int totalReadResult;
		protected string pmap;

		/// <summary>
		/// Returns the number of selected wells, which is how many results one run should yield.
		/// Bits are packed most significant first. On 6-well plates wells 0-2 land in bits 7-5 and
		/// wells 3-5 in bits 3-1, so all six set gives EE. On 24-well plates each byte holds six
		/// wells, giving FC per full byte.
		/// </summary>
		protected int PreparePlateMap(Beltetro.LLC.Structures.OPMODE opmode, BitArray plateMap)
		{
			int readResults = 0;

			// 1 well readings is a special case since it never uses a plate mask
			if (plateMap.Length == 1 && !plateMap[0])
			{
				opmode.pmap = "0";
				return 0;
			}

			// get plate mask
			byte[] plateMask;

			if (plateMap.Length == 24)
			{
				plateMask = new byte[4];
			}
			else
			{
				plateMask = new byte[(plateMap.Length + 7)/8];
			}

			for (int i = 0; i < plateMap.Length; i++)
			{
				if (plateMap[i])
				{
					if (plateMap.Length == 6)
					{
						plateMask[i/8] = (byte)(plateMask[i/8] | (0x80 >> ((i + (i+1)/4)%8)));
					}
					else if (plateMap.Length == 24)
					{
						plateMask[i/6] = (byte)(plateMask[i/6] | (0x80 >> (i%6)));
					}
					else
					{
						plateMask[i/8] = (byte)(plateMask[i/8] | (0x80 >> (i%8)));
					}

					readResults++;
				}
			}

			opmode.pmap = BitConverter.ToString(plateMask).Replace("-", "");

			// Twelve wells fill 2 bytes, which read FFF0 when all are set; removing the fourth hex
			// digit leaves the 12 significant bits, FFF.
			if (plateMap.Length == 12)
			{
				opmode.pmap = opmode.pmap.Remove(3,1);
			}

			return readResults;
		}

		protected int PrepareOpmode(Beltetro.LLC.Structures.OPMODE opmode, BitArray plateMap, object protocol)
		{
			opmode.prot = presentationClient.GetObjectName(protocol);
			opmode.go = 1;
			return PreparePlateMap(opmode, plateMap);
		}

		protected int StartOperation(BitArray plateMap, object protocol)
		{
			Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
			int readResults = PrepareOpmode(opmode, plateMap, protocol);

			CheckStatus(presentationClient.Command(opmode, "pmap", "prot", "go"));

			return readResults;
		}

		/// <summary>
		/// Polls every 100 ms for each of resultCount results while CheckStatus returns a positive
		/// value. Each result is queued under the queue's SyncRoot lock and the callback is fired.
		/// The method then waits the same way for go to drop. On abort, go is set to -1 and any
		/// error from that is ignored, so the abort exception still reaches the caller.
		/// </summary>
		protected void ReadResults(int resultCount, bool isMultiReadsPerWell, InstrumentCallback readCallback)
		{
			try
			{
				while (resultCount-- > 0)
				{
					Beltetro.LLC.Structures.RESULT result = new Beltetro.LLC.Structures.RESULT();

					while (CheckStatus(presentationClient.Query(result, "si", "r")) > 0)
					{
						System.Threading.Thread.Sleep(100);
					}

					if (isMultiReadsPerWell)
					{
						result.si = totalReadResult;
					}

					lock (llcClient.ResultQueue.SyncRoot)
					{
						llcClient.ResultQueue.Enqueue(result);
					}

					if (readCallback != null)
					{
						readCallback(this.llcClient);
					}
				}

				Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();

				while (CheckStatus(presentationClient.Query(opmode, "go")) > 0)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
			catch (InstrumentAbortException)
			{
				Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();
				opmode.go = -1;

				try
				{
					CheckError(presentationClient.Command(opmode, "go"));
				}
				catch {}

				throw;
			}
		}

		/// <summary>
		/// The pmap set here is the mask sent before each single-well move; plate sizes not listed
		/// fall back to the 96-well geometry.
		/// </summary>
		protected void GetPlateRowsColumns(BitArray plateMap)
		{
			switch (plateMap.Length)
			{
				case 6:
					plateRowCount =	2;
					plateColumnCount = 3;
					pmap = "EE";
					break;

				case 12:
					plateRowCount = 3;
					plateColumnCount = 4;
					pmap = "FFF";
					break;

				case 24:
					plateRowCount = 4;
					plateColumnCount = 6;
					pmap = "FCFCFCFC";
					break;

				case 48:
					plateRowCount = 6;
					plateColumnCount = 8;
					pmap = "FFFFFFFFFFFF";
					break;

				case 96:
					plateRowCount = 8;
					plateColumnCount = 12;
					pmap = "FFFFFFFFFFFFFFFFFFFFFFFF";
					break;

				case 384:
					plateRowCount = 16;
					plateColumnCount = 24;
					pmap = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
					break;
                
				default:
					plateRowCount = 8;
					plateColumnCount = 12;
					pmap = "FFFFFFFFFFFFFFFFFFFFFFFF";
					break;
			}
		}
		/// <summary>
		/// The offset is the well radius divided by the Scanning/scanDivisor setting, truncated: a
		/// 24-well plate with default settings gives 246 / 3.87 ≈ 63.6, so 63 steps.
		/// </summary>
		protected ArrayList GetScanPoints(Beltetro.LLC.Structures.PLATE_COORD centerCoord, BitArray plateMap)
		{
			ArrayList retPoints = new ArrayList();
			
			float scanDivisor = (float) ConfigSettings.Application.GetValue("Scanning", "scanDivisor", 3.87f);
			int radius = GetWellRadius(plateMap); 

			int distance = (int)(radius/scanDivisor);

			// Six-well plates get a 3 by 3 grid that starts at row-d, col+d and steps rows up and
			// columns down by d. Other plates get the four diagonal corners plus the center
			// coordinate itself.
			if (plateMap.Length == 6)
			{
				Beltetro.LLC.Structures.PLATE_COORD startPoint = new Beltetro.LLC.Structures.PLATE_COORD();
				startPoint.row = centerCoord.row - distance;
				startPoint.col = centerCoord.col + distance;
				for (int i=0; i<3; i++)
				{
					for(int j=0; j<3; j++)
					{
						Beltetro.LLC.Structures.PLATE_COORD point = new Beltetro.LLC.Structures.PLATE_COORD();
						point.row += startPoint.row + (i*distance);
						point.col += startPoint.col - (j*distance);
						retPoints.Add(point);
					}
				}			
			}
			else
			{
				Beltetro.LLC.Structures.PLATE_COORD point;

				// top right
				point = new Beltetro.LLC.Structures.PLATE_COORD(); 
				point.row = centerCoord.row - distance;
				point.col = centerCoord.col + distance;
				retPoints.Add(point);

				// top left
				point = new Beltetro.LLC.Structures.PLATE_COORD(); 
				point.row = centerCoord.row - distance;
				point.col = centerCoord.col - distance;
				retPoints.Add(point);

				// center
				retPoints.Add(centerCoord);

				// bottom right
				point = new Beltetro.LLC.Structures.PLATE_COORD(); 
				point.row = centerCoord.row + distance;
				point.col = centerCoord.col + distance;
				retPoints.Add(point);

				// bottom left
				point = new Beltetro.LLC.Structures.PLATE_COORD(); 
				point.row = centerCoord.row + distance;
				point.col = centerCoord.col - distance;
				retPoints.Add(point);
			}
			return retPoints;
		}
		/// <summary>
		/// Every call reads all four settings; any plate size other than 6, 12 or 24 uses the
		/// 48-well radius.
		/// </summary>
		private int GetWellRadius(BitArray plateMap)
		{
			int ret6Radius = (int) ConfigSettings.Application.GetValue("Scanning", "well6Radius", 548); 
			int ret12Radius = (int) ConfigSettings.Application.GetValue("Scanning", "well12Radius", 348); 
			int ret24Radius = (int) ConfigSettings.Application.GetValue("Scanning", "well24Radius", 246);
			int ret48Radius = (int) ConfigSettings.Application.GetValue("Scanning", "well48Radius", 174);

			if (plateMap.Length == 6)
			{
				return ret6Radius;
			}
			else if (plateMap.Length == 12)
			{
				return ret12Radius;
			}
			else if (plateMap.Length == 24)
			{
				return ret24Radius;
			}
			else
			{
				return ret48Radius;
			}
		}		
	}
}
