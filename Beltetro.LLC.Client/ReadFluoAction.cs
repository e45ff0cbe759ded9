using System.Collections;
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ReadFluoAction.
	/// </summary>
	internal class ReadFluoAction : LLCReadAction
	{
		private int headIndex;
		private BitArray plateMap;
		private Beltetro.LLC.Structures.PROT_FLUO fluoProtocol;
		private bool multiReadsPerWell;
        private InstrumentCallback readCallback;

		public ReadFluoAction(int headIndex, BitArray plateMap, Beltetro.LLC.Structures.PROT_FLUO fluoProtocol, bool multiReadsPerWell, Beltetro.LLC.Client.InstrumentCallback readCallback)
		{
			this.headIndex = headIndex;
			this.plateMap = new BitArray(plateMap);
			this.fluoProtocol = fluoProtocol;
			this.multiReadsPerWell = multiReadsPerWell;
            this.readCallback = readCallback;
		}

		protected override void Execute()
		{
			totalReadResult = 0;
			// nlc below 1 is raised to 1 on the action's protocol field before the protocol is
			// written to the instrument.
			if (fluoProtocol.nlc <= 0)
			{
				fluoProtocol.nlc = 1;
			}

			CheckStatus(presentationClient.Command(this.fluoProtocol, "ti", "vj1", "td1", "vj2", "td2", "nlc", "nk", "em"));

			// Per-well scanning applies only to maps of 48 bits or fewer. Larger maps take the
			// whole-map read.
			if (multiReadsPerWell && (plateMap.Length <= 48))
			{
				GetPlateRowsColumns(plateMap);

				Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();

				// Read each well individually using the multi-read points from the protocol
				for (int row = 0; row < plateRowCount; row++)
				{
					for (int col = 0; col < plateColumnCount; col++)
					{
						// Map bits are row-major. Cells past the end of the map are skipped.
						if (row * this.plateColumnCount + col < plateMap.Length && plateMap[row * this.plateColumnCount + col])
						{
							// Only move to well if it is part of the plateMap
							opmode.pmap = pmap;
							CheckStatus(presentationClient.Command(opmode, "pmap"));

							MoveToPos(PlateTargets.Fluo, row, col);

							// Get the actual steps location
							PLATE_COORD centerCoord = new PLATE_COORD();
							CheckStatus(presentationClient.Query(centerCoord, "col", "row"));

							// Get the multi-reads points from the protocol
							ArrayList scanPoints = GetScanPoints(centerCoord, plateMap);
							foreach (PLATE_COORD pt in scanPoints)
							{
								MoveToPos(PlateTargets.Steps, pt.row, pt.col);

								// Always perform 1 well read by specifying a 1 well PLATE_MASK...
								bool[] singleWellOn = new bool[1];
								BitArray singleWellPlateMask = new BitArray(singleWellOn);

								int readResults = StartOperation(singleWellPlateMask, this.fluoProtocol);

								// Zero is treated as one result. When both vj1 and vj2 are
								// positive, 1 becomes 2.
								if (readResults == 0)
								{
									readResults = 1;
								}
								if ((fluoProtocol.vj1 > 0) && (fluoProtocol.vj2 > 0))
								{
									// we have Flash 1 and 2
									readResults = readResults * 2;		// 2 results to expect per run
								}
									
								totalReadResult++;

								ReadResults(readResults, true, readCallback);
							}
						}
					}
				}
			}
			else
			{
				// Normal read

				int readResults = StartOperation(plateMap, this.fluoProtocol);
				
				// Unlike the ABS whole-map read, this path never expects zero results.
				if (readResults == 0)
				{
					readResults = 1;
				}

				if ((fluoProtocol.vj1 > 0) && (fluoProtocol.vj2 > 0))
				{
					// we have Flash 1 and 2
					readResults = readResults*2;		// 2 results to expect per run
				}

				ReadResults(readResults, false, readCallback);
			}
		}
	}
}
