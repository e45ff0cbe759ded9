namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Client action that reads absorbance samples.
	/// </summary>
	internal class ReadAbsAction : LLCReadAction
	{
        /// <summary>
        /// Fixed step position that is read once before the per-well scan. The whole-map path never
        /// uses it.
        /// </summary>
        private const int AbsorbanceReferencePositionRow = 4660;
        private const int AbsorbanceReferencePositionCol = 6028;

        private int headIndex;
        private System.Collections.BitArray plateMap;
        private Beltetro.LLC.Structures.PROT_ABSB absProtocol;
        private bool multiReadsPerWell;
        private InstrumentCallback readCallback;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="headIndex">Indicates which optical head to use. First head = 0, second head = 1</param>
        /// <param name="plateMap">Use to indicate regions to read</param>
        /// <param name="absProtocol">Defines the read parameters</param>
        /// <param name="multiReadsPerWell">If true, perform a read for every plateMap bit, otherwise perform the read operation for the whole plateMap</param>
        /// <param name="readCallback">Called after each read is completed</param>
        public ReadAbsAction(int headIndex, System.Collections.BitArray plateMap, Beltetro.LLC.Structures.PROT_ABSB absProtocol, bool multiReadsPerWell, InstrumentCallback readCallback)
        {
            this.headIndex = headIndex;
            // Copies the map so that changes the caller makes after construction don't affect the
            // read.
            this.plateMap = new System.Collections.BitArray(plateMap);
            this.absProtocol = absProtocol;
            this.multiReadsPerWell = multiReadsPerWell;
            this.readCallback = readCallback;
        }

        /// <summary>
        /// Start client action.
        /// </summary>
        protected override void Execute()
        {
            // Counts the scan points read in per-well mode. It is reset on every Execute.
            totalReadResult = 0;
            CheckStatus(presentationClient.Command(absProtocol, "ti", "flt1", "flt2")); //Write abs protocol

            // If there are multiReads for each region use countMode for the LLC read command
            if (multiReadsPerWell && plateMap.Length <= 48)
            {
                Beltetro.LLC.Structures.OPMODE opmode = new Beltetro.LLC.Structures.OPMODE();

                GetPlateRowsColumns(plateMap);
                opmode.pmap = pmap;
                CheckStatus(presentationClient.Command(opmode, "pmap"));

                MoveToPos(Beltetro.LLC.Structures.PlateTargets.Steps, AbsorbanceReferencePositionRow, AbsorbanceReferencePositionCol);
                StartOperation(new System.Collections.BitArray(new bool[] { false }), absProtocol);
                ReadResults(2, true, readCallback);

                for (int i = 0; i < plateRowCount; ++i)
                {
                    for (int j = 0; j < plateColumnCount; ++j)
                    {
                        // Map bits are row-major, at row * plateColumnCount + col. Cells past the
                        // end of the map are skipped.
                        if ((i * plateColumnCount) + j < plateMap.Length && plateMap[(i * plateColumnCount) + j])
                        {
                            opmode.pmap = pmap;
                            CheckStatus(presentationClient.Command(opmode, "pmap"));

                            MoveToPos(Beltetro.LLC.Structures.PlateTargets.Abs, i, j);

                            Beltetro.LLC.Structures.PLATE_COORD platePosition = new Beltetro.LLC.Structures.PLATE_COORD();
                            CheckStatus(presentationClient.Query(platePosition, "col", "row"));
                            System.Collections.ArrayList scanPoints = GetScanPoints(platePosition, plateMap);

                            foreach (Beltetro.LLC.Structures.PLATE_COORD scanPoint in scanPoints)
                            {
                                MoveToPos(Beltetro.LLC.Structures.PlateTargets.Steps, scanPoint.row, scanPoint.col);
                                int readCount = StartOperation(new System.Collections.BitArray(new bool[] { false }), absProtocol);

                                if (readCount == 0)
                                {
                                    // A reported count of zero is treated as one read.
                                    readCount = 1;
                                }
                                // If ABS Protocol is in dual clear mode with 2 exposures the total read count must be adjusted
                                if (absProtocol.flt1 > 0 && absProtocol.flt2 > 0)
                                {
                                    readCount *= 2;
                                }
                                totalReadResult++;

                                ReadResults(readCount, true, readCallback);
                            }
                        }
                    }
                }
            }
            else
            {
                int readCount = StartOperation(plateMap, absProtocol);
                // The whole-map read expects two extra results when anything is read or ti > 0,
                // and twice that in dual-filter mode. For example, 96 reported with both filters
                // set gives (96 + 2) * 2 = 196. Zero reported with ti 0 stays at 0.
                if (readCount > 0 || absProtocol.ti > 0)
                {
                    readCount += 2;
                }
                // If ABS Protocol is in dual clear mode with 2 exposures the total read count must be adjusted
                if (absProtocol.flt1 > 0 && absProtocol.flt2 > 0)
                {
                    readCount *= 2;
                }
                ReadResults(readCount, false, readCallback);
            }
        }

    }
}
