using System.Collections;
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ReadLumiAction.
	/// </summary>
	internal class ReadLumiAction : LLCReadAction
	{
		private int headIndex;
		private BitArray plateMap;
		private Beltetro.LLC.Structures.PROT_LUMI lumiProtocol;
		private bool multiReadsPerWell;
        private InstrumentCallback readCallback;

		/// <summary>
		/// Reads luminescence for one head, either well by well with several scan points per well
		/// or over the whole plate map in one operation.
		/// </summary>
		public ReadLumiAction(int headIndex, BitArray plateMap, Beltetro.LLC.Structures.PROT_LUMI lumiProtocol, bool multiReadsPerWell, Beltetro.LLC.Client.InstrumentCallback readCallback)
		{
			this.headIndex = headIndex;
			// Copies the map, so changes the caller makes after starting do not alter the wells
			// this action reads.
			this.plateMap = new BitArray(plateMap);
			this.lumiProtocol = lumiProtocol;
			this.multiReadsPerWell = multiReadsPerWell;
            this.readCallback = readCallback;
		}

		protected override void Execute()
		{
			totalReadResult = 0;

			CheckStatus(presentationClient.Command(this.lumiProtocol, "vj1", "td1", "ti1", "ra1", "rj1", "vj2", "td2", "ti2", "ra2", "rj2", "tik", "nk", "im"));
            
			// Per-well multi-reads run only for maps of at most 48 wells. Larger maps take the
			// whole-plate path even when multiReadsPerWell is set.
			if (multiReadsPerWell && (plateMap.Length <= 48))				// 96 well * 25 is too much
			{
				Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();

				// Get the plate rows and columns and create a plate mask with all of the wells
				GetPlateRowsColumns(plateMap);

				// Read each well individually using the multi-read points from the protocol
				for (int row = 0; row < plateRowCount; row++)
				{
					for (int col = 0; col < plateColumnCount; col++)
					{
						// Skips positions past the end of the map. For example, with 8 columns,
						// row 6 column 0 is index 48, which falls outside a 48-well map.
						if (row * this.plateColumnCount + col < plateMap.Length && plateMap[row * this.plateColumnCount + col])
						{
							// Only move to well if it is part of the plateMap
							opmode.pmap = pmap;
							CheckStatus(presentationClient.Command(opmode, "pmap"));

							MoveToPos(PlateTargets.LPMT, row, col);

							// Get the actual steps location
							PLATE_COORD centerCoord = new PLATE_COORD();
							CheckStatus(presentationClient.Query(centerCoord, "col", "row"));

							// Get the multi-reads points from the protocol
							ArrayList scanPoints = GetScanPoints(centerCoord, plateMap);
							foreach (PLATE_COORD pt in scanPoints)
							{
								// Move x inches on x and y axis to perform a multi-read on each well
								MoveToPos(PlateTargets.Steps, pt.row, pt.col);

								// Always perform 1 well read by specifying a 1 well PLATE_MASK...
								bool[] singleWellOn = new bool[1];
								BitArray singleWellPlateMask = new BitArray(singleWellOn);

								int readResults = StartOperation(singleWellPlateMask, this.lumiProtocol);

								// A zero count from StartOperation is still taken as one expected
								// result.
								if (readResults == 0)
								{
									readResults = 1;
								}
								if ((lumiProtocol.ti1 > 0) && (lumiProtocol.ti2 > 0))
								{
									// we have Flash 1 and 2
									readResults = readResults*2;		// 2 results to expect per run
								}

								// Counts scan points read, not results. With two flashes each
								// point adds 1 here but 2 to readResults.
								totalReadResult++;

								ReadResults(readResults, true, readCallback);
							}
						}
					}
				}
			}
			else
			{
				int readResults = StartOperation(plateMap, this.lumiProtocol);
				if (readResults == 0)
				{
					readResults = 1;
				}

				// - readResults has value for Nk - lum_scan_times which should only be applied
				// to located scans result, not a normal scan. See case #5250 for more info.
				if (lumiProtocol.nk > 1)
				{
					readResults *= lumiProtocol.nk;
				}

				if ((lumiProtocol.ti1 > 0) && (lumiProtocol.ti2 > 0))
				{
					// we have Flash 1 and 2
					readResults = readResults*2;		// 2 results to expect per run
				}
				ReadResults(readResults, false, readCallback);
			}
		}
	}
}
