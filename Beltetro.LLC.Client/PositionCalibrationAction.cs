/*
 * Calibrates the plate reference position for one read mode. It scans a square grid of deck
 * positions around a target well, takes a reading at each, and shifts the stored reference by how
 * far the centre of the bright region lies from the scan centre. Execute picks the mode from the
 * protocol object's ToString(): "PROT_ABSB", "PROT_FLUO" or "PROT_LUMI". A PLATE_REF protocol
 * instead writes its non-zero fields over the instrument's current references, with no scan. In a
 * scan, GetScanPoints builds the grid, each point's reading fills dict, GetOptimumValue finds the
 * centre of the points at or above median × coefficient, and UpdateInstrumReference sends the
 * shifted reference, which is also kept in PlateReference.
 */
using System;
using Beltetro.LLC.Structures;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using Beltetro.LLC.Client;

namespace Beltetro.LLC.Client
{
    /// <summary>
    /// PositionCalibrationAction class
    /// Implements a class to calibrate the plate deck's position using an optical measurement
    /// </summary>
    internal class PositionCalibrationAction : LLCAction
    {
        #region Private Members

        /// <summary>
        /// Both defaults are overwritten by the constructor.
        /// </summary>
        private int gridCount = 11;
        private int stepsBetweenSamples = 5;
        private PlateTargets target = PlateTargets.None;
        int targetRow;
        int targetColumn;
        private object readProtocol;
        /// <summary>
        /// Keys are (row, col) deck positions and values are the reading taken there; a position
        /// already present keeps its first reading.
        /// </summary>
        private Dictionary<Point, float> dict = new Dictionary<Point, float>();
       
        private PLATE_REF plateReference;
        /// <summary>
        /// Passed to every read action created during the scan.
        /// </summary>
        InstrumentCallback measurementCallback;
 
        #endregion

        /// <summary>
        /// Returns the corrected plate reference after detecting the optimum measurement.
        /// </summary>
        public PLATE_REF PlateReference
        {
            get { return plateReference; }
            set { plateReference = value; }
        }

        #region Public Methods
        /// <summary>
        /// Constructs the PositioinCalibrationAction object.
        /// </summary>
        public PositionCalibrationAction(PlateTargets target, int row, int column, object protocol, int gridCount, int stepsBetweenSamples, InstrumentCallback readCallback)
        {
            this.target = target;
            this.targetRow = row;
            this.targetColumn = column;
            this.stepsBetweenSamples = stepsBetweenSamples;
            this.gridCount = gridCount;
            this.readProtocol = protocol;
            measurementCallback = readCallback;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds gridCount × gridCount points spaced stepsBetweenSamples apart. Rows increase with
        /// i and columns decrease with j, starting half a grid away from coord. Example: gridCount
        /// 11, step 5, coord row 100 col 200 gives half = 5 and an offset of 25, so rows run
        /// 75–125, columns run 225 down to 175, and there are 121 points. An even gridCount, such
        /// as 4, gives rows 90–105, which is off centre by one step.
        /// </summary>
        private ArrayList GetScanPoints(PLATE_COORD coord)
        {
            ArrayList points = new ArrayList();

            PLATE_COORD topLeft = new PLATE_COORD();
            topLeft.row = coord.row - (gridCount / 2) * stepsBetweenSamples;
            topLeft.col = coord.col + (gridCount / 2) * stepsBetweenSamples;

            for (int i = 0; i < gridCount; i++)
            {
                for (int j = 0; j < gridCount; j++)
                {
                    PLATE_COORD point = new PLATE_COORD();
                    point.row += topLeft.row + i * stepsBetweenSamples;
                    point.col += topLeft.col - j * stepsBetweenSamples;

                    points.Add(point);
                }
            }

            return points;
        }

        /// <summary>
        /// Perform a plate calibration with the callback given in the constructor.
        /// </summary>
        protected override void Execute()
        {
            // No scan and no moves are made for this protocol.
            if (readProtocol is PLATE_REF)
            {
                plateReference = UpdateInstrumReference(new Point(0, 0));
                return;
            }

            PLATE_REF refCoords = new PLATE_REF();
            Point refPoint = new Point();
            // Any other string throws before anything is sent to the instrument.
            String protocolName = readProtocol.ToString();
            switch (protocolName)
            {
                case "PROT_ABSB":
                    // Throughout this method a Point holds the row in X and the column in Y,
                    // matching the dict keys and UpdateInstrumReference.
                    refCoords.ca = (int)ConfigSettings.Application.GetValue("PlateCalibration", "AbsRefCol", 6662);
                    refCoords.ra = (int)ConfigSettings.Application.GetValue("PlateCalibration", "AbsRefRow", 3340);
                    refPoint.X = refCoords.ra;
                    refPoint.Y = refCoords.ca;
                    // The configured reference for this mode is sent before the move to the
                    // target.
                    CheckStatus(presentationClient.Command(refCoords, "ca", "ra"));
                    break;
                case "PROT_FLUO":
                    refCoords.cf = (int)ConfigSettings.Application.GetValue("PlateCalibration", "FluoRefCol", 6935);
                    refCoords.rf = (int)ConfigSettings.Application.GetValue("PlateCalibration", "FluoRefRow", 4797);
                    refPoint.X = refCoords.rf;
                    refPoint.Y = refCoords.cf;
                    CheckStatus(presentationClient.Command(refCoords, "cf", "rf"));
                    break;
                case "PROT_LUMI":
                    refCoords.cl = (int)ConfigSettings.Application.GetValue("PlateCalibration", "LumiRefCol", 4259);
                    refCoords.rl = (int)ConfigSettings.Application.GetValue("PlateCalibration", "LumiRefRow", 4847);
                    refPoint.X = refCoords.rl;
                    refPoint.Y = refCoords.cl;
                    CheckStatus(presentationClient.Command(refCoords, "cl", "rl"));
                    break;
                default:
                    throw new InvalidOperationException("Invalid protocol object used");
            }

            // Mask off all the wells to increase read time
            OPMODE opmode = new OPMODE();
            opmode.pmap = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            CheckStatus(presentationClient.Command(opmode, "pmap"));
            MoveToPos(target, targetRow, targetColumn);
            
            // Measure at each of the points
            PLATE_COORD topLeft = new PLATE_COORD();
            // Despite its name, topLeft holds the deck position after the move. It is used as the
            // grid centre and as the origin of the offset computed below.
            CheckStatus(presentationClient.Query(topLeft, "col", "row"));
            ArrayList points = GetScanPoints(topLeft);

            foreach (PLATE_COORD point in points)
            {
                MoveToPos(Beltetro.LLC.Structures.PlateTargets.Steps, point.row, point.col);

                switch (readProtocol.ToString())
                {
                    case "PROT_ABSB":
                        // Each read action gets a one-element BitArray and runs on this action's
                        // own clients; the first argument is 0, 1 or 2 depending on the mode.
                        ReadAbsAction ra = new ReadAbsAction(0, new BitArray(new bool[1]), (PROT_ABSB)readProtocol, false, measurementCallback);
                        ra.ExecuteDirect(presentationClient, (LLCClient)this.InstrumentClient);
                        break;
                    case "PROT_FLUO":
                        ReadFluoAction rf = new ReadFluoAction(1, new BitArray(new bool[1]), (PROT_FLUO)readProtocol, false, measurementCallback);
                        rf.ExecuteDirect(presentationClient, (LLCClient)this.InstrumentClient);
                        break;
                    case "PROT_LUMI":
                        ReadLumiAction rl = new ReadLumiAction(2, new BitArray(new bool[1]), (PROT_LUMI)readProtocol, false, measurementCallback);
                        rl.ExecuteDirect(presentationClient, (LLCClient)this.InstrumentClient);
                        break;
                    default:
                        throw new InvalidOperationException("Invalid protocol object used");
                }

                // Only the first result is used; for ABSB the second one is fetched and discarded.
                RESULT res = this.InstrumentClient.GetReadResult();
				// ABS plate calibration requires two reads per well
				if (readProtocol.ToString() == "PROT_ABSB")
				{
					this.InstrumentClient.GetReadResult();			
				}
                // A null result leaves the point out of dict.
                if (res != null)
                {
                    try
                    {
                        // Add throws ArgumentException for a key already present; the empty catch
                        // keeps the earlier reading.
                        dict.Add(new Point(point.row, point.col), res.r);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            // Throws through GetMedianValue when no reading was collected.
            Point opticalMax = GetOptimumValue(dict);
            // Example: centre (1000, 2000) and optimum (1010, 1995) give an offset of (10, -5).
            // Added to the FLUO defaults of row 4797 and column 6935, this makes a new reference
            // of row 4807 and column 6930.
            Point diffPoint = new Point(opticalMax.X - topLeft.row, opticalMax.Y - topLeft.col);

            opticalMax.X = refPoint.X + diffPoint.X;
            opticalMax.Y = refPoint.Y + diffPoint.Y;

            // Sends only the row and column fields for this mode.
            plateReference = UpdateInstrumReference(opticalMax);
			
			// Unmask off all the wells
            opmode = new OPMODE();
            opmode.pmap = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            CheckStatus(presentationClient.Command(opmode, "pmap"));
        }

        /// <summary>
        /// Gets a rectangle that fits all the given points.
        /// </summary>
        private Rectangle GetSurroundingRect(ArrayList points)
        {
            // Left and right come from X, which is the row, and top and bottom come from Y, which
            // is the column. FromLTRB makes Right and Bottom equal to the largest coordinates
            // found.
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            foreach (Point p in points)
            {
                left = Math.Min(left, p.X);
                right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y);
                bottom = Math.Max(bottom, p.Y);
            }

            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Gets the optimum value from a dictionary using the average of a range of values
        /// </summary>
        private Point GetOptimumValue(Dictionary<Point, float> dict)
        {
            // Returns the centre of the bounding box of every point whose reading is at least
            // median × CalibrationCoefficient. Example: with a median of 50 and a coefficient of
            // 1.0, points reading 50 or more that span rows 90–110 and columns 190–200 give (100,
            // 195).
            Point point = new Point();

            // Get the median of the all the measurements
            ArrayList arr = new ArrayList(dict.Values);
            float median = GetMedianValue(arr);

            // Get the surrounding rectangle of the points
            Rectangle rect = GetSurroundingRect(new ArrayList(dict.Keys));

            // Get all the points within the reference threshold
            ArrayList list = new ArrayList();
            float calCoeff = (float)ConfigSettings.Application.GetValue( "PlateCalibration", "CalibrationCoefficient", 1.0f);
            float maxValue = float.MinValue;
            Point maxPoint = new Point();
            foreach (KeyValuePair<Point, float> kvPair in dict)
            {
                // A strict comparison keeps the first maximum in enumeration order when readings
                // tie.
                if (kvPair.Value > maxValue)
                {
                    maxValue = kvPair.Value;
                    maxPoint = kvPair.Key;
                }
                if (kvPair.Value >= median * calCoeff)
                {
                    list.Add(kvPair.Key);
                }
            }

            bool edgeError = (bool)ConfigSettings.Application.GetValue("PlateCalibration", "CheckForMaximumAtTheEdge", false);
            // Skipped when the setting is missing, since the default is false; otherwise, a
            // maximum on any side of the scanned area fails the calibration.
            if (edgeError && (maxPoint.X == rect.Left || maxPoint.X == rect.Right || maxPoint.Y == rect.Top || maxPoint.Y == rect.Bottom))
            {
                throw new InvalidOperationException("Calibration failed. Please replace filter.");
            }

            Rectangle reference = GetSurroundingRect(list);
            // Integer division truncates; for example, rows 91 and 100 give 95.
            point.X = (reference.Left + reference.Right) / 2;
            point.Y = (reference.Top + reference.Bottom) / 2;

            return point;
        }

        /// <summary>
        /// Gets the median value from a collection.
        /// </summary>
        private float GetMedianValue(ArrayList arr)
        {
            if (arr.Count == 0)
            {
                throw new ArgumentException("Dictionalry is empty", "arr");
            }

            // Sorts the boxed floats in place. Example: an odd count [2, 5, 9] gives 5, and an
            // even count [1, 3, 4, 8] gives (4 + 3) / 2 = 3.5.
            arr.Sort();
            if (arr.Count % 2 != 0)
            {
                return Convert.ToSingle(arr[arr.Count / 2]);
            }

            return (Convert.ToSingle(arr[arr.Count / 2]) + Convert.ToSingle(arr[arr.Count / 2 - 1])) / 2;
        }

        /// <summary>
        /// Updates the reference position from the given calibration
        /// </summary>
        private PLATE_REF UpdateInstrumReference(Point opticalMax)
        {
            // Only the fields of the selected mode are set and sent; the other fields of the
            // returned object keep their defaults.
            PLATE_REF plateRef = new PLATE_REF();

            PLATE_REF currRef;
            // Here the mode is chosen by type checks rather than by ToString().
            if (this.readProtocol is PROT_ABSB)
            {
                plateRef.ra = opticalMax.X;
                plateRef.ca = opticalMax.Y;
                CheckStatus(presentationClient.Command(plateRef, "ra", "ca"));
            }
            else if (this.readProtocol is PROT_FLUO)
            {
                plateRef.rf = opticalMax.X;
                plateRef.cf = opticalMax.Y;
                CheckStatus(presentationClient.Command(plateRef, "rf", "cf"));
            }
            else if (this.readProtocol is PROT_LUMI)
            {
                plateRef.rl = opticalMax.X;
                plateRef.cl = opticalMax.Y;
                CheckStatus(presentationClient.Command(plateRef, "rl", "cl"));
            }
            else if (this.readProtocol is PLATE_REF)
            {
                // Reads all six current references, replaces each one whose value in the given
                // PLATE_REF is non-zero, and writes all six back. Example: if only ra is 3400,
                // only ra changes.
                currRef = (PLATE_REF)readProtocol;
                CheckStatus(presentationClient.Query(plateRef, "ra", "ca", "rf", "cf", "cl", "rl"));
                if (currRef.ca != 0) plateRef.ca = currRef.ca;
                if (currRef.ra != 0) plateRef.ra = currRef.ra;
                if (currRef.cf != 0) plateRef.cf = currRef.cf;
                if (currRef.rf != 0) plateRef.rf = currRef.rf;
                if (currRef.cl != 0) plateRef.cl = currRef.cl;
                if (currRef.rl != 0) plateRef.rl = currRef.rl;
                CheckStatus(presentationClient.Command(plateRef, "ra", "ca", "rf", "cf", "cl", "rl"));
            }
            else
            {
                throw new InvalidOperationException("Invalid protocol object used");
            }

            return plateRef;
        }
        #endregion
    }
}
