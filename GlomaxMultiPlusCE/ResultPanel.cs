/*
 * Draws a plate of wells for one run of a Protocol and fills it with the values read, two-value
 * ratios, kinetic graphs or a text line describing a non-measuring step. CalcGrid sizes the
 * control and its value slots from the plate dimensions and the zoom mode. CalcColumns then picks
 * how many plate columns and rows are visible and clamps the scroll origin to the plate. OnPaint
 * derives cell sizes from gridRect and draws the grid, labels and all data, while DataUpdate draws
 * only the values that arrived since the last call, tracked by lastDataIndex. Scrolling by column,
 * row or run comes from the Next/Prev methods or mouse drags, and the *Limit methods report when
 * each move would do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using UIControls;

namespace Modulus
{
	public class ResultPanel : Control
	{
		/// <summary>
		/// Pixel offset of the grid inside the control, leaving room for column numbers above it
		/// and row letters to its left.
		/// </summary>
		const int gridTop = 22;
		const int gridLeft = 22;
		
		/// <summary>
		/// Pixel size of one value slot, set by CalcGrid; in full view a slot is a whole well, in
		/// zoomed view a well may span several slots.
		/// </summary>
		int valueWidth;
		int valueHeight;
		int controlHeight;
		int controlWidth;
		/// <summary>
		/// Number of value slots across and rows down the visible grid, set by CalcGrid and read by
		/// CalcColumns.
		/// </summary>
		int numValues;
		int rowValues;
		/// <summary>
		/// Selects the run shown, and in multiplex protocols the MultiplexProtocolList entry whose
		/// well map and settings are used.
		/// </summary>
		int runIndex;
		/// <summary>
		/// Plate coordinates of the top-left visible cell, i.e. the scroll origin in zoomed view.
		/// </summary>
		int firstColumn;
		int firstRow;
		/// <summary>
		/// Hold the zoomed origin while full view forces the origin to 0, so CalcColumns can
		/// restore it on leaving full view.
		/// </summary>
		int savedFirstColumn;
		int savedFirstRow;
		/// <summary>
		/// Alternating row shades; also passed to each WellGraph as its background.
		/// </summary>
		static Color evenColor = Color.White;
		static Color oddColor = Color.FromArgb(210, 244, 251);
		Rectangle gridRect = new Rectangle();

		Pen blackPen	= new Pen(Color.Black);
		Pen whitePen	= new Pen(Color.White);
		Brush black		= new SolidBrush(Color.Black);
		/// <summary>
		/// "In" brushes fill wells inside the well map, "Out" greys fill wells outside it, and
		/// "Ref" fills absorbance reference wells.
		/// </summary>
		Brush evenIn	= new SolidBrush(evenColor);
		Brush evenOut	= new SolidBrush(Color.FromArgb(212, 212, 212));
		Brush oddIn		= new SolidBrush(oddColor);
		Brush oddOut	= new SolidBrush(Color.FromArgb(189, 189, 189));
		Brush evenRef   = new SolidBrush(Color.FromArgb(232, 209, 235));
		Brush oddRef    = new SolidBrush(Color.FromArgb(227, 172, 235));
		Brush dividerBrush = new SolidBrush(Color.FromArgb(230, 230, 230));
		Font labelFont = new Font("Tahoma", 14, FontStyle.Regular);
		Font smallFont = new Font("Tahoma", 10, FontStyle.Regular);
		/// <summary>
		/// Used for values and the reference mark when a 24-column plate is shown in full view.
		/// </summary>
		Font small384Font = new Font("Tahoma", 6, FontStyle.Regular);
		int numRows;
		/// <summary>
		/// Visible plate columns; it only holds 6 until CalcColumns first runs.
		/// </summary>
		int numColumns = 6;
		/// <summary>
		/// Cell size in pixels, recomputed from gridRect on every paint and then used by drawing
		/// and hit-testing.
		/// </summary>
		int colWidth;
		int rowHeight;
		/// <summary>
		/// Last pointer position that caused a drag scroll; shouldPaint is true only between mouse
		/// down and mouse up.
		/// </summary>
		int prevLocX;
		int prevLocY;
		bool shouldPaint;

		Protocol protocol;
		bool fullPlate;
		/// <summary>
		/// One flag per well for a protocol with no multiplex list, indexed row * plate columns +
		/// column.
		/// </summary>
		System.Collections.BitArray wellMapBits;
		/// <summary>
		/// Index of the next value (or graph) to draw in the incremental path; a forced redraw
		/// resets it to 0.
		/// </summary>
		int lastDataIndex;
		bool displayRatio;
		/// <summary>
		/// WellGraph per value index for kinetic luminescence plots, reused between updates so each
		/// graph keeps growing.
		/// </summary>
		ArrayList graphs = new ArrayList();
		ScannedValuesForm scannedValuesForm = new ScannedValuesForm();

		/// <summary>
		/// Setting this moves and resizes the control straight away through CalcGrid.
		/// </summary>
		public bool FullPlate
		{
			set
			{
				fullPlate = value;
				CalcGrid();
			}
			get
			{
				return fullPlate;
			}
		}

        /// <summary>
        /// The setter only stores the index; it neither recomputes the grid nor repaints.
        /// </summary>
        public int RunIndex
        {
            set
            {
                runIndex = value;
            }
            get
            {
                return runIndex;
            }
        }

		public int RunCount
		{
			get
			{
                return protocol.RunCount;
			}
		}

        public int NumberOfProtocols
        {
            get
            {
                return protocol.NumberOfProtocols;
            }
        }

        /// <summary>
        /// In a multiplex protocol the row count comes from the well map of the run at RunIndex;
        /// otherwise from the protocol's plate size.
        /// </summary>
        private int PlateRows(int runIndex)
        {
            if (protocol.MultiplexProtocolList.Count > 0)
            {
                return protocol.CalculateRowsCount((protocol.MultiplexProtocolList[RunIndex] as MultiplexProtocol).wellMap);
            }
            else
            {
                return protocol.PlateRows;
            }
        }

        public int PlateColumns(int runIndex)
        {
            if (protocol.MultiplexProtocolList.Count > 0)
            {
                return protocol.CalculateColsCount((protocol.MultiplexProtocolList[RunIndex] as MultiplexProtocol).wellMap);
            }
            else
            {
                return protocol.PlateColumns;
            }
        }

		/// <summary>
		/// In full view a fixed 600 x 216 pixel area is split across all wells, e.g. 12 columns and
		/// 8 rows give slots of 50 x 27. In zoomed view slots are fixed at 101 x 22 and half the
		/// plate columns are shown; a 16-row plate shows a quarter of its columns and half its
		/// rows, e.g. 24 x 16 gives 6 slots by 8 rows, a 604 x 176 grid and a 629 x 199 control.
		/// </summary>
		public void CalcGrid()
		{
			if(fullPlate)
			{
				valueWidth		= 600 / this.PlateColumns(RunIndex);
				valueHeight		= 216 / this.PlateRows(RunIndex);
				numValues		= this.PlateColumns(RunIndex);
				rowValues		= this.PlateRows(RunIndex);
				Location		= new Point(2, 50);
			}
			else
			{
				valueWidth		= 101;
				valueHeight		= 22;
				numValues		= this.PlateColumns(RunIndex) / 2;
				if (this.PlateRows(RunIndex)==16)
				{
					numValues = this.PlateColumns(RunIndex) / 4;
					rowValues = (this.PlateRows(RunIndex) / 2) ;
					valueHeight = 22;
				}
				else
				{
					rowValues = this.PlateRows(RunIndex);
				}
				Location		= new Point(2, 60);
			}

			// The grid is 2 px narrower than its slots; OnPaint adds those 2 px back so colWidth
			// comes out as the full slot width.
			gridRect			= new Rectangle(gridLeft, gridTop, numValues * valueWidth - 2, rowValues * valueHeight);
			controlHeight		= rowValues * valueHeight + 23;
			controlWidth		= numValues * valueWidth + 23;
			Size				= new Size(controlWidth, controlHeight);

			// Has to follow the size change, because the visible column and row counts depend on
			// numValues and rowValues.
			CalcColumns();
			Invalidate();
		}

		/// <summary>
		/// In ratio mode every slot is a visible column; otherwise slots are grouped by the number
		/// of values per well.
		/// </summary>
		public bool DisplayRatio
		{
			set
			{
				displayRatio = value;
				CalcColumns();
				Invalidate();
			}
		}

		/// <summary>
		/// Stored on the protocol itself; only a repaint is needed because DisplayValue reads the
		/// method while drawing.
		/// </summary>
		public AbsCalc AbsCalcMethod
		{
			set
			{
				protocol.AbsCalcMethod = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Swapping protocols keeps the absorbance calculation method of the previous one (AB when
		/// there was none), returns to run 0 and drops cached graphs so nothing from the old
		/// protocol is drawn.
		/// </summary>
		public Protocol Protocol
		{
			set
			{
				runIndex			= 0;
				AbsCalc prevCalc	= AbsCalc.AB;

				if(protocol != null)
				{
					prevCalc		= protocol.AbsCalcMethod;
				}

				protocol			= value;
				protocol.AbsCalcMethod = prevCalc;
				lastDataIndex		= 0;
				graphs.Clear();
				// Kinetic runs are forced into full view, since PlotData places graphs using the
				// full-view slot size.
				if (protocol.getMultiplexKinetics(RunIndex)==true)
				{
					FullPlate = true;
				}

				wellMapBits		= protocol.WellMapBits;

				CalcColumns();
				Invalidate();
			}
		}

		public bool getMultiplexKinetics()
		{
			return protocol.getMultiplexKinetics(runIndex);
		}

		/// <summary>
		/// Full view shows every column and row from origin 0 after saving the zoomed origin.
		/// Zoomed view restores that origin, shows one column per slot in ratio mode or slots
		/// divided by values per well otherwise (6 slots with 2 values give 3 wells), then pulls
		/// the origin back so the window ends at the plate edge, e.g. firstColumn 10 with 3 columns
		/// on a 12-column plate becomes 9.
		/// </summary>
		private void CalcColumns()
		{
			if(fullPlate)
			{
				numColumns		= numValues;
				numRows			= rowValues;
				savedFirstColumn = firstColumn;
				savedFirstRow	= firstRow;
				firstColumn		= 0;
				firstRow		= 0;
				return;
			}
			else
			{
				firstColumn		= savedFirstColumn;
				firstRow		= savedFirstRow;
			}

			if(displayRatio)
			{
				numColumns		= numValues;
			}
			else
			{
				numColumns		= numValues / getValuesPerWell();
			}
			numRows			= rowValues;

			if(firstColumn + numColumns > (this.PlateColumns(RunIndex)))
			{
				firstColumn		= (this.PlateColumns(RunIndex)) - numColumns;
			}

			if(firstRow + numRows > (this.PlateRows(RunIndex)))
			{
				firstRow		= (this.PlateRows(RunIndex)) - numRows;
			}
		}

		/// <summary>
		/// The control joins its parent before the protocol is assigned; the mouse handlers later
		/// cast Parent to ResultsTabPanel.
		/// </summary>
		public ResultPanel(Control parent, Protocol protocol)
		{
			this.MouseDown += new MouseEventHandler(ResultPanel_MouseDown);
			this.MouseUp += new MouseEventHandler(this.ResultPanel_MouseUp);
			this.MouseMove += new MouseEventHandler(this.ResultPanel_MouseMove);
			parent.Controls.Add( this );

			Protocol = protocol;
			CalcGrid();
		}

		/// <summary>
		/// Cell size follows the current grid, e.g. (604 + 2) / 6 columns = 101. Data is redrawn in
		/// full from index 0 through its own Graphics, not e.Graphics.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			colWidth = (gridRect.Width + 2) / numColumns;
			rowHeight = (gridRect.Height + 2) / numRows;
			DrawGrid(e.Graphics);
			DrawRowLabels(e.Graphics);
			DrawColLabels(e.Graphics);
			DrawData(true);
		}

		/// <summary>
		/// Fills each visible cell with a row-alternating shade, lighter inside the well map and
		/// grey outside it. It then draws the 2 px column dividers and the well-map outline, and
		/// finally black top and left edges with white right and bottom edges to frame the grid.
		/// </summary>
		private void DrawGrid(Graphics g)
		{
			Rectangle inner = new Rectangle(0, 0, colWidth, rowHeight);
			int	col;
            for (col = 0; col < numColumns; col++)
            {
                inner.X = gridLeft + col * colWidth;
                if (col == numColumns - 1)
                {
                    // Only the last column is narrowed, matching the 2 px trimmed from gridRect.
                    inner.Width -= 2;
                }
                for (int row = 0; row < numRows; row++)
                {
                    inner.Y = gridTop + row * rowHeight;
                    if (InWellMap(row + firstRow, col + firstColumn, runIndex))
                    {
                        if (row % 2 == 0)
                        {
                            g.FillRectangle(evenIn, inner);
                        }
                        else
                        {
                            g.FillRectangle(oddIn, inner);
                        }
                    }
                    else
                    {
                        if (row % 2 == 0)
                        {
                            g.FillRectangle(evenOut, inner);
                        }
                        else
                        {
                            g.FillRectangle(oddOut, inner);
                        }
                    }
                }
            }

			int	lineBorder = gridLeft - 2;
			// Each divider starts 2 px left of a column's start, so it covers the last 2 px of the
			// column before it.
			for (col = 1; col < numColumns; col++)
			{
				g.FillRectangle(dividerBrush, lineBorder + col * colWidth, gridTop, 2, gridRect.Height);
			}

			OutlineWellMap(g);

			g.DrawLine(blackPen, gridLeft - 1, gridTop - 1, gridLeft - 1, gridRect.Bottom-1);
			g.DrawLine(blackPen, gridLeft, gridTop - 1, gridRect.Right, gridTop - 1);
			g.DrawLine(whitePen, gridRect.Right, gridTop, gridRect.Right, gridRect.Bottom);
			g.DrawLine(whitePen, gridLeft, gridRect.Bottom, gridRect.Right, gridRect.Bottom);
		}

		/// <summary>
		/// Draws a 2 px black edge wherever a mapped well borders an unmapped one. Cells beyond the
		/// plate count as mapped, so no edge is drawn along the plate border. Horizontal edges
		/// reach 2 px into the neighbouring dividers, except at the first and last visible column.
		/// </summary>
		private void OutlineWellMap(Graphics g)
		{
			Rectangle inner = new Rectangle(0, 0, colWidth, valueHeight);
			int lineLengthLeft = 2;
			int lineLengthRight = 2;
			int lineStartLeft = 2;
			int lineStartRight = 2;

			for (int col = 0; col < numColumns; col++)
			{
				inner.X = gridLeft + col * colWidth;

				for (int row = 0; row < numRows; row++)
				{
					inner.Y = gridTop + row * valueHeight;

					if (InWellMap(row + firstRow, col + firstColumn, runIndex))
					{
						if (col==0)
						{
							lineLengthLeft = 0;
							lineStartLeft= 0;
						}
						else
						{
							lineLengthLeft = 2;
							lineStartLeft = 2;
						}

						if (col==numColumns-1)
						{
							lineLengthRight = 0;
							lineStartRight= 0;
						}
						else
						{
							lineLengthRight = 2;
							lineStartRight = 2;
						}

						if(!InWellMap(row + firstRow - 1, col + firstColumn, runIndex))
						{
							g.FillRectangle(black, inner.X - lineLengthLeft, inner.Y - 2, inner.Width - 2 + lineLengthRight + lineLengthLeft, 2);
						}

						if(!InWellMap(row + firstRow + 1, col + firstColumn, runIndex))
						{
							g.FillRectangle(black, inner.X - lineStartLeft, inner.Bottom, inner.Width - 2 + lineStartRight + lineStartLeft, 2);
						}

						if(col != 0 && !InWellMap(row + firstRow, col - 1 + firstColumn, runIndex))
						{
							g.FillRectangle(black, inner.X - 2, inner.Y, 2, inner.Height);
						}

						if(col != numColumns - 1 && !InWellMap(row + firstRow, col + 1 + firstColumn, runIndex))
						{
							g.FillRectangle(black, inner.Right - 2, inner.Y, 2, inner.Height);
						}
					}
				}
			}
		}


		/// <summary>
		/// Positions off the plate return true, which lets outline checks treat the plate edge as
		/// part of the map. Otherwise the bit is at row * columns + column, e.g. row 1, column 3 on
		/// a 12-column plate is bit 15; multiplex runs rebuild the bits from the run's well map
		/// string on each call.
		/// </summary>
		private bool InWellMap(int row, int col, int idx)
		{
			if (row<0 || row>=PlateRows(RunIndex) || col<0 || col>=PlateColumns(RunIndex))
			{
				return true;
			}

			if (this.protocol.MultiplexProtocolList.Count>0)
			{
				BitArray bits = this.protocol.CreateWellMapBits((this.protocol.MultiplexProtocolList[this.runIndex] as MultiplexProtocol).wellMap.ToString());
				return bits[row * PlateColumns(RunIndex) + col];
			}
			else
			{
				return wellMapBits[row * PlateColumns(RunIndex) + col];}
		}

		/// <summary>
		/// Letters start at firstRow and are centred vertically in each row; a 24-column plate in
		/// full view uses the small font indented 5 px.
		/// </summary>
		private void DrawRowLabels(Graphics g)
		{
			string[] rowLabels = new string[] {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P"};
			SizeF size;
			string labelString;

			for (int row = 0; row < numRows && firstRow + row >= 0; row++)
			{
				labelString = rowLabels[firstRow + row];
				if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
				{
					size = g.MeasureString(labelString, smallFont);
				}
				else
				{
					size = g.MeasureString(labelString, labelFont);
				}
				int yLoc = gridTop + row * rowHeight + (rowHeight - (int)size.Height) / 2;
				if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
				{
					g.DrawString(labelString, smallFont, black, 5, yLoc);
				}
				else
				{
					g.DrawString(labelString, labelFont, black, 0, yLoc);
				}
			}
		}

		/// <summary>
		/// Numbers are 1-based from firstColumn + 1 and centred horizontally in each column.
		/// </summary>
		private void DrawColLabels(Graphics g)
		{
			SizeF size;
			string labelString;

			for (int col = 0; col < numColumns; col++)
			{
				labelString = (firstColumn + col + 1).ToString();
				if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
				{
					size = g.MeasureString(labelString, smallFont);
				}
				else
				{
					size = g.MeasureString(labelString, labelFont);
				}
				int xLoc = gridLeft + col * colWidth + (colWidth - (int)size.Width) / 2;
				if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
				{
					g.DrawString(labelString, smallFont, black, xLoc, 5);
				}
				else
				{
					g.DrawString(labelString, labelFont, black, xLoc, 0);
				}
			}
		}

		/// <summary>
		/// Each scroll step moves one cell only while the window stays inside the plate, and
		/// repaints only when it moved.
		/// </summary>
		public void NextColumn()
		{
			if(firstColumn + numColumns < (this.PlateColumns(RunIndex)))
			{
				firstColumn++;
				Invalidate();
			}
		}

		public void PrevColumn()
		{
			if(firstColumn - 1 >= 0)
			{
				firstColumn--;
				Invalidate();
			}
		}

		public void PrevRow()
		{
			if(firstRow - 1 >= 0)
			{
				firstRow--;
				Invalidate();
			}
		}

		public void NextRow()
		{
			if(firstRow + numRows < (this.PlateRows(RunIndex)))
			{
				firstRow++;
				Invalidate();
			}
		}

		/// <summary>
		/// Changing runs repaints without recomputing the grid or resetting the scroll origin.
		/// </summary>
		public void PrevRun()
		{
			if(runIndex > 0)
			{
				runIndex--;
				Invalidate();
			}
		}

		public void NextRun()
		{
            // With several protocols the bound is TotalRunCount, otherwise the protocol's own run
            // count.
            if (protocol.NumberOfProtocols > 1)
            {
                if(runIndex+1 < TotalRunCount())
                {
                    runIndex++;
                    Invalidate();
                }
            }
            else
            {
                if(runIndex+1 < protocol.RunCount)
                {
                    runIndex++;
                    Invalidate();
                }
            }


		}

        /// <summary>
        /// Adds up each entry's runCount, and an entry with n runs (n at least 2) also skips the
        /// next n - 1 entries. For example, entries with run counts 3, 3, 3, 1 give 3 + 1 = 4.
        /// </summary>
        public int TotalRunCount()
        {
            int totalRunCount = 0;
            for (int j = 0; j < protocol.MultiplexProtocolList.Count; j++)
            {
                MultiplexProtocol mProto = (MultiplexProtocol)protocol.MultiplexProtocolList[j];
                totalRunCount = totalRunCount + mProto.runCount;
                if (mProto.runCount >= 2)
                {
                    j = j + (mProto.runCount - 1);
                }
            }
            return totalRunCount;
        }

		/// <summary>
		/// Draws one value of a well, or its reference mark, and skips wells outside the visible
		/// window. Font and line height start from the zoom mode, use the 6 pt font for a 24-column
		/// full plate, and revert to the large font for 3-, 4- and 6-column plates and for 8-column
		/// plates without two values per well.
		/// </summary>
		private void DisplayValue(Graphics g, Point wellLoc, int valIndex, float valueRead, bool absRefWell)
		{
			if(wellLoc.X < firstColumn || wellLoc.X >= firstColumn + numColumns ||
				wellLoc.Y < firstRow || wellLoc.Y >= firstRow + numRows)
				return;

			int offset = 10;
			Font font = labelFont;
			int cellHeight = 23;
			if(fullPlate)
			{
				offset = 7;
				font = smallFont;
				cellHeight = 17;
			}

            if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
            {
				font = small384Font;
				cellHeight = 10;
            }
            else if ((this.PlateColumns(RunIndex)== 3) || (this.PlateColumns(RunIndex)== 4) || (this.PlateColumns(RunIndex)== 6)
                     || ((this.PlateColumns(RunIndex)== 8) && (getValuesPerWell() != 2)))
            {
                font = labelFont;
                cellHeight = 23;
            }

			int xWell = wellLoc.X - firstColumn;
			int yWell = wellLoc.Y - firstRow;

			int x;
			int y;
			if(fullPlate)
			{
                if ((this.PlateColumns(RunIndex)== 24))
                {
                    x = 17 + xWell * colWidth;
                }
                else
                {
				    x = gridLeft + xWell * colWidth;
                }
				// In full view two values per well are stacked vertically, with a row spacing that
				// depends on the plate width.
				if(getValuesPerWell() == 2)
				{
                    if ((this.PlateColumns(RunIndex)== 3) || (this.PlateColumns(RunIndex)== 4) || (this.PlateColumns(RunIndex)== 6))
                    {
                        y = 20 + yWell * rowHeight + ((rowHeight / 2) - cellHeight) + (valIndex * (cellHeight + 8));
                    }
                    else if ((this.PlateColumns(RunIndex)== 12) || (this.PlateColumns(RunIndex)== 8))
                    {
                        y = 20 + yWell * rowHeight + (valIndex * 13);
                    }
                    else
                    {
                        y = 20 + yWell * rowHeight + (valIndex * 5);
                    }
				}
				else
				{
					y = gridTop + yWell * rowHeight + rowHeight / 2 - cellHeight / 2;
				}
			}
			else
			{
				// In zoomed view each value gets its own horizontal slot in the cell, e.g. slot 1
				// of 2 in a 101 px column starts 50 px in.
				x = gridLeft + xWell * colWidth + valIndex * colWidth / getValuesPerWell();
				y = gridTop + yWell * rowHeight;
			}

			if(protocol.getMultiplexOperationType(RunIndex) == OperationType.Absorbance)
			{
				if(absRefWell && protocol.AbsWellRef)
				{
					DrawReferenceWell(g, wellLoc);
				}
				else
				{
					if(fullPlate)
					{
						x += offset;
					}

					if(protocol.AbsCalcMethod == AbsCalc.AVG)
					{
						if(valueRead < 0)
						{
							x -= 5;
						}
						g.DrawString(valueRead.ToString("0.##0"), font, black, x, y);
					}
					else
					{
						if(valueRead < 0)
						{
							x -= 5;
						}
						// Values under 100 and again under 10 are moved right by offset so the
						// one-decimal text lines up on the right; adding .05 means 99.96, which
						// shows as 100.0, gets no shift.
						if(Math.Abs(valueRead) + .05 < 100)
						{
							x += offset;
						}
						if(Math.Abs(valueRead) + .05 < 10)
						{
							x += offset;
						}
						g.DrawString(valueRead.ToString("0.0"), font, black, x, y);
					}
				}
			}
			else
			{
				// Other operation types are shown in exponent notation, with fewer digits in full
				// view.
				if(fullPlate)
				{
					g.DrawString(valueRead.ToString("0.0e+0"), font, black, x+2, y);
				}
				else
				{
					g.DrawString(valueRead.ToString("0.##0 e-0"), font, black, x+2, y);
				}
			}
		}

		/// <summary>
		/// Fills the reference well's cell in the pink shade for its row parity and centres an "R"
		/// in it, with a smaller font and offset for a 24-column full plate.
		/// </summary>
		private void DrawReferenceWell(Graphics g, Point wellLoc)
		{
			Rectangle inner = new Rectangle(0, 0, colWidth - 2, valueHeight);
			inner.X = gridLeft + (wellLoc.X - firstColumn) * colWidth;
			if(wellLoc.X == numColumns - 1)
			{
				inner.Width -= 2;
			}
			inner.Y = gridTop + (wellLoc.Y - firstRow) * rowHeight;
			if(wellLoc.Y % 2 == 0)
			{
				g.FillRectangle(evenRef, inner);
			}
			else
			{
				g.FillRectangle(oddRef, inner);
			}

			int x = inner.X + (colWidth / 2 - 10);
			int y = inner.Y + (rowHeight / 2 - 10);

			if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
			{
				y = inner.Y + (rowHeight / 2 - 5);
			}

            if ((this.PlateColumns(RunIndex)== 24) && (this.FullPlate == true))
            {
                g.DrawString("R", small384Font, black, x+4, y);
            }
            else
            {
			    g.DrawString("R", labelFont, black, x, y);
            }
		}

		/// <summary>
		/// During a scanning run the grid is repainted first so old values are cleared before
		/// everything is drawn again; otherwise only values after lastDataIndex are added.
		/// </summary>
		public void DataUpdate()
		{
			if (protocol.GetMultiplexScanning(this.runIndex) && Instrument.CurrentStatus.RunState == RunState.Running)
			{
				using (Graphics g = this.CreateGraphics())
					DrawGrid(g);
				DrawData(true);
			}
			else
			{
				DrawData(false);
			}
		}

		/// <summary>
		/// Non-measuring steps show their parameters as text, kinetic luminescence draws graphs,
		/// and other runs draw whatever values exist beyond lastDataIndex; the ratio path is used
		/// only when ratio display is on and each well has two values.
		/// </summary>
		private void DrawData(bool force)
		{
			if(force)
			{
				lastDataIndex = 0;
			}

			if(protocol.getMultiplexOperationType(RunIndex) == OperationType.Shaking ||
				protocol.getMultiplexOperationType(RunIndex) == OperationType.Incubation||
				protocol.getMultiplexOperationType(RunIndex) == OperationType.Dispense||
				protocol.getMultiplexOperationType(RunIndex) == OperationType.UserPrompt)
			{
				DrawMessage();
			}
			else if(protocol.getMultiplexKinetics(RunIndex) && protocol.getMultiplexOperationType(RunIndex) == OperationType.Luminescence)
			{
				PlotData(force);
			}
			else if(lastDataIndex < protocol.GetValueCount(runIndex))
			{
				if(displayRatio && getValuesPerWell() == 2)
				{
					lastDataIndex = DrawRatioData(lastDataIndex);
				}
				else
				{
					lastDataIndex = DrawNonRatioData(lastDataIndex);
				}
			}
		}

		private void DrawMessage()
		{
			// The text goes at a fixed point in the control, whatever the grid size.
			string protocolParams = GetProtocolParams();
			using (Graphics g = this.CreateGraphics())
			using (Font font = new Font("Tahoma", 14, FontStyle.Bold))
				g.DrawString(protocolParams, font, black, 160, 90);
		}

		/// <summary>
		/// Times are stored in seconds and shown in minutes, e.g. 90 becomes "1.5 Min."; types not
		/// listed give an empty string.
		/// </summary>
		private string GetProtocolParams()
		{
			String rtnVal = "";
			if (protocol.MultiplexProtocolList.Count>0)
			{	    
				MultiplexProtocol multOp = (MultiplexProtocol)(protocol.MultiplexProtocolList[RunIndex]);
				OperationType opType = multOp.operationType;
				switch(opType)
				{
					case OperationType.Shaking:
						rtnVal = "Shaking: " + multOp.shakeTime / 60f + " Min. , " + multOp.shakeType + ", " + multOp.shakeIntensity;
						break;
					case OperationType.Incubation:
						rtnVal = "Incubation: " + multOp.incubateTime / 60f + " Min. , " + multOp.incubateTemp + "°C";
						break;
					case OperationType.Dispense:
						rtnVal = "Dispense: " + multOp.dispenseVolume.ToString() + " µL";
						break;
					case OperationType.UserPrompt:
						rtnVal = "User Prompt";
						break;
				}
				return rtnVal;
			}
			else
			{

				OperationType opType = protocol.Type;
				switch(opType)
				{
					case OperationType.Shaking:
						rtnVal = "Shaking: " + protocol.ShakeTime / 60f + " Min. , " + protocol.ShakeType + ", " + protocol.ShakeIntensity;
						break;
					case OperationType.Incubation:
						rtnVal = "Incubation: " + protocol.IncubateTime / 60f + " Min. , " + protocol.IncubateTemp + "°C";
						break;
					case OperationType.Dispense:
						rtnVal = "Dispense: " + protocol.DispenseVolume.ToString() + " µL";
						break;
					case OperationType.UserPrompt:
						rtnVal = "User Prompt";
						break;
				}
				return rtnVal;
			}
		}

		/// <summary>
		/// Walks value indexes from lastDataIndex, reusing or creating a WellGraph for each, and
		/// redraws a graph when UpdateImage reports a change or the draw is forced. lastDataIndex
		/// ends on the last graph redrawn, so the next call starts there again. Graphs are placed
		/// by valueWidth and valueHeight, i.e. full-view slots.
		/// </summary>
		private void PlotData(bool force)
		{
			if(force)
			{
				lastDataIndex = 0;
				graphs.Clear();
			}

			int startIndex = lastDataIndex;
			int endIndex = protocol.GetValueCount(runIndex);

			Graphics g = null;

			for(int i = startIndex;i < endIndex;i++)
			{
				Point p;
				if (this.protocol.MultiplexProtocolList.Count>0)
				{
					p = protocol.WellMapLocation(i, (protocol.MultiplexProtocolList[this.RunIndex] as MultiplexProtocol).wellMap);
				}
				else
				{
					p = protocol.WellMapLocation(i, protocol.WellMap);
				}

				Color c;
				if(p.Y % 2 == 0)
				{
					c = evenColor;
				}
				else
				{
					c = oddColor;
				}

				WellGraph graph = i < graphs.Count ? (WellGraph)graphs[i] : new WellGraph(protocol, i, c, runIndex);    // a well's graph grows with its data
				if (i == graphs.Count)
					graphs.Add(graph);
				if(graph.UpdateImage(RunIndex) || force)
				{
					lastDataIndex = i;
					if(g == null)
					{
						g = this.CreateGraphics();
					}
					Point pos;
					if (this.protocol.MultiplexProtocolList.Count>0)
					{
						pos = protocol.WellMapLocation(i, (protocol.MultiplexProtocolList[this.RunIndex] as MultiplexProtocol).wellMap);
					}
					else
					{
						pos = protocol.WellMapLocation(i, protocol.WellMap);
					}

					int x = gridLeft + pos.X * valueWidth;
					int y = gridTop + pos.Y * valueHeight;

					// Black is set as the colour key, so black pixels in the graph image are left
					// transparent over the cell shading.
					System.Drawing.Imaging.ImageAttributes renderFlags = new System.Drawing.Imaging.ImageAttributes();
					Bitmap b = graph.Image;
					System.Drawing.Color keyColor = System.Drawing.Color.Black;
					renderFlags.SetColorKey(keyColor, keyColor);
					g.DrawImage(b, new System.Drawing.Rectangle(x+1, y+1, b.Size.Width, b.Size.Height),
							0, 0, b.Size.Width, b.Size.Height,
							System.Drawing.GraphicsUnit.Pixel, renderFlags);
				}
			}

			if(g != null)
			{
				g.Dispose();
			}
		}

		/// <summary>
		/// Multiplex runs have their own values per well; otherwise the protocol's value is used.
		/// </summary>
		private int getValuesPerWell()
		{
			int valuesPerWell;

			if (protocol.MultiplexProtocolList.Count == 0)
			{
				valuesPerWell= protocol.ValuesPerWell;
			}
			else
			{
				MultiplexProtocol mProto = (MultiplexProtocol) protocol.MultiplexProtocolList[this.RunIndex];
				valuesPerWell = mProto.valuesPerWell;
			}
			return valuesPerWell;
		}


		/// <summary>
		/// Values come in pairs per well, so the start is rounded down to even (5 becomes 4) to
		/// keep pairs whole. For absorbance 2 values are cut from the end, then 2 more because this
		/// path always has two values per well. The loop stops one short so i + 1 always exists,
		/// and it returns the stop index, e.g. 9 for 10 values, which the next call rounds down to
		/// 8 and so redraws the last pair.
		/// </summary>
		private int DrawRatioData(int startIndex)
		{
			Graphics g = null;

			// Even out startIndex if necessary
			startIndex -= startIndex % 2;

			int endIndex = protocol.GetValueCount(runIndex);
			if(protocol.getMultiplexOperationType(this.RunIndex) == OperationType.Absorbance)
			{
				endIndex -= 2;
				if(getValuesPerWell() == 2)
				{
					endIndex -= 2;
				}
			}

			int i;
			for (i = startIndex; i < endIndex - 1; i++)
			{
				int valIdx = i % 2;
				if (valIdx == 0)
				{
					if(g == null)
					{
						g = this.CreateGraphics();
					}
					string wellMap;
                    if (protocol.MultiplexProtocolList.Count==0)
                    {
                        wellMap = protocol.WellMap;
                    }
                    else
                    {
                        wellMap = (protocol.MultiplexProtocolList[this.runIndex] as MultiplexProtocol).wellMap.ToString();
                    }

					Point pos = protocol.WellMapLocation(i / 2, wellMap);

    				float resultVal;
					if(protocol.getMultiplexOperationType(this.RunIndex) == OperationType.Absorbance)
					{
						// Absorbance ratios are the difference of the pair; other types divide the
						// first value by the second.
						resultVal= protocol.GetMapValueRead(runIndex, i) - protocol.GetMapValueRead(runIndex, i + 1);
					}
					else
					{
						resultVal = protocol.GetMapValueRead(runIndex, i) / protocol.GetMapValueRead(runIndex, i + 1);
					}

					if((protocol.getMultiplexOperationType(this.RunIndex) == OperationType.Absorbance) && protocol.AbsWellRef && protocol.AbsReferenceWell(i, RunIndex))
					{
						DisplayValue(g, pos, valIdx, 0, true);
					}
					else
					{
						DisplayValue(g, pos, valIdx, resultVal, false);
					}
				}
			}

			if(g != null)
			{
				g.Dispose();
			}

			return i;
		}

		/// <summary>
		/// Value i belongs to well i / values-per-well and slot i % values-per-well, e.g. with 2
		/// per well i = 5 is slot 1 of well 2. For non-scanning absorbance the last 2 values (4
		/// with two per well) are not drawn. The returned index becomes lastDataIndex.
		/// </summary>
		private int DrawNonRatioData(int startIndex)
		{
			Graphics g = null;
			int endIndex = protocol.GetValueCount(runIndex);

			if((protocol.getMultiplexOperationType(RunIndex) == OperationType.Absorbance) && !protocol.GetMultiplexScanning(runIndex))
			{
				endIndex -= 2;
				if(getValuesPerWell() == 2)
				{
					endIndex -= 2;
				}
			}


			int i;
			for(i = startIndex;i < endIndex;i++)
			{
				if(g == null)
				{
					g = this.CreateGraphics();
				}

				string wellMap;
                if (protocol.MultiplexProtocolList.Count==0)
                {
                    wellMap = protocol.WellMap;
                }
                else
                {
                    wellMap = (protocol.MultiplexProtocolList[this.runIndex] as MultiplexProtocol).wellMap.ToString();
                }

				Point pos = protocol.WellMapLocation(i / getValuesPerWell(), wellMap);
				int valIdx = i % getValuesPerWell();

				if((protocol.getMultiplexOperationType(RunIndex) == OperationType.Absorbance) && protocol.AbsWellRef && protocol.AbsReferenceWell(i, RunIndex))
				{
					DisplayValue(g, pos, valIdx, 0, true);
				}
				else
				{
					DisplayValue(g, pos, valIdx, protocol.GetMapValueRead(runIndex, i), false);
				}
			}

			if(g != null)
			{
				g.Dispose();
			}

			return i;
		}

		/// <summary>
		/// Each limit check is true exactly when the matching Prev/Next method would do nothing.
		/// </summary>
		internal bool PrevRunLimit()
		{
			if (runIndex==0)
				return true;
			return false;
		}

		internal bool NextRunLimit()
		{
            if (protocol.NumberOfProtocols > 1)
            {
                if (runIndex + 1 >= TotalRunCount())
                {
                    return true;
                }
            }
            else
            {
                if (runIndex + 1 >= protocol.RunCount)
                {
                    return true;
                }
            }
            return false;
		}

		internal bool RightLimit()
		{
			if(firstColumn + numColumns >= (this.PlateColumns(RunIndex)))
				return true;
			return false;
		}

		internal bool LeftLimit()
		{
			if(firstColumn - 1 < 0)
				return true;
			return false;
		}

		internal bool UpLimit()
		{
			if(firstRow - 1 < 0)
				return true;
			return false;
		}

		internal bool DownLimit()
		{
			if(firstRow + numRows >= (this.PlateRows(RunIndex)))
				return true;
			return false;
		}

		#region MOUSE HANDLERS
		/// <summary>
		/// Records where a drag starts. A tap on a 24-column plate in full view zooms in: the upper
		/// or lower 8 rows and a block of 3 columns chosen by where it landed. The thresholds use
		/// colWidth and rowHeight from the last full-view paint, since leaving full view does not
		/// recompute them until the next paint.
		/// </summary>
		protected void ResultPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			prevLocX = e.X;
			prevLocY = e.Y;
			shouldPaint = true;

			//make sure we only swith mode if in full screen mode
			//check if this is a 384 well
			if ((this.PlateColumns(RunIndex)== 24)&&(this.FullPlate == true))
			{
				this.FullPlate = false;
				if (e.Y < gridTop + 8 * rowHeight) 
				{
					firstRow = 0;
				}
				else
				{
					firstRow = 8;
				}

				if (e.X < gridLeft + 3 * colWidth) firstColumn = 0;
				else if (e.X < gridLeft + 6 * colWidth) firstColumn = 3;
				else if (e.X < gridLeft + 9 * colWidth) firstColumn = 6;
				else if (e.X < gridLeft + 12 * colWidth) firstColumn = 9;
				else if (e.X < gridLeft + 15 * colWidth) firstColumn = 12;
				else if (e.X < gridLeft + 18 * colWidth) firstColumn = 15;
				else if (e.X < gridLeft + 21 * colWidth) firstColumn = 18;
				else firstColumn=21;

				//turn off the full plate button
				((ResultsTabPanel)this.Parent).UpdateFullBtn();
				this.Invalidate();

				UIControls.Sounds sounds = new UIControls.Sounds();
				sounds.Action();
			}


			//Scan Values Utility
			if ((this.PlateColumns(RunIndex) <= 8)&&(this.protocol.GetMultiplexScanning(runIndex)))
			{
				int selectedColumn = (e.X - gridLeft) / colWidth;
				int selectedRow = (e.Y - gridTop) / rowHeight;

				if (!this.InWellMap(selectedRow, selectedColumn, this.runIndex))
				{
					return;
				}

				int wellIdx = -1;
				for (int r = 0; r <= selectedRow; r++) {
					for (int c = 0; c < this.PlateColumns(RunIndex); c++) {
						if (InWellMap(r, c, this.runIndex))
							wellIdx++;
						if ((r == selectedRow) && (c == selectedColumn))
							break;
					}
				}
				float[] vals = protocol.GetScannedValues(runIndex, wellIdx);

				// A closed form is replaced by a new one before showing the values.
				if (!this.scannedValuesForm.IsOpen)
					this.scannedValuesForm = new ScannedValuesForm();

				this.scannedValuesForm.Show();
				this.scannedValuesForm.UpdateValues(vals);
			}
			else
			{
				this.scannedValuesForm.Hide();
			}

			//wake up
			if (!UIControls.Sleep.EndSleepMode())
			{
				UIControls.Sounds sounds = new UIControls.Sounds();
				sounds.Miss();
			}
		}

		protected void ResultPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			shouldPaint = false;
		}

		/// <summary>
		/// Dragging more than 15 px scrolls one cell against the drag direction (dragging right
		/// shows earlier columns). Horizontal drags act only on 12- and 24-column plates and
		/// vertical drags only on 16-row plates, and the reference point resets after each step so
		/// a long drag keeps scrolling.
		/// </summary>
		protected void ResultPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(shouldPaint)
			{
				if ((this.PlateColumns(RunIndex)== 12) || (this.PlateColumns(RunIndex) == 24))
				{
					if(e.X - prevLocX > 15)
					{
						PrevColumn();
						prevLocX = e.X;
					}
					else if(prevLocX - e.X > 15)
					{
						NextColumn();
						prevLocX = e.X;
					}
				}

				if (this.PlateRows(RunIndex)== 16)
				{
					if(e.Y - prevLocY > 15)
					{
						PrevRow();
						prevLocY = e.Y;
					}
					else if(prevLocY - e.Y > 15)
					{
						NextRow();
						prevLocY = e.Y;
					}
				}
				((ResultsTabPanel)this.Parent).UpdateFullBtn();			
			}
		}
		#endregion
	}
}
