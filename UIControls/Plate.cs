/*
 * Draws a microplate as a grid of wells with row, column and corner labels, and lets the user
 * select wells by pressing and dragging. Plate is the control: it handles mouse events, scaling
 * and the hex well-map strings, and hands geometry, hit-testing, highlighting and drawing to
 * Wells, which owns the well and label arrays. A press picks a region and the state to apply, each
 * move re-highlights a rectangle in that state's colour, and the release commits the highlighted
 * wells and reports the plate's selection to the parent PlatePad. Highlight changes are drawn at
 * once through CreateGraphics, while Paint redraws everything.
 */
namespace UIControls { 
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The parent must be a PlatePad, because mouse-up and both well-map setters cast it to
    /// PlatePad to report the selection.
    /// </summary>
    public class Plate : System.Windows.Forms.Control {
        System.Windows.Forms.Control parent;
        Wells plateWells;
        /// <summary>
        /// Anchor cell of the current gesture, set at mouse down; in single mode it follows the
        /// pointer.
        /// </summary>
        int startCol, startRow;
        bool single;
        /// <summary>
        /// State the wells highlighted in the current gesture will get on release, chosen once at
        /// mouse down.
        /// </summary>
        SelectState selectState;
        /// <summary>
        /// allowReference comes from whichever well-map setter ran last: true after
        /// ReferenceWellMap, false after WellMap. Only when it is true can a click step a selected
        /// well to reference.
        /// </summary>
        bool inActive, allowReference;
        /// <summary>
        /// Region type of the current gesture; Off means no drag is in progress, so moves and
        /// releases do nothing.
        /// </summary>
        Hiliting hilitingState;

        /// <summary>
        /// Display scale in percent of the 495x340 base size; ChangeSize moves it in steps of 5.
        /// </summary>
        int ratio = 100;	// percentage
        int cPlateWidth = 495;
        int cPlateHeight = 340;
           
        /// <summary>
        /// Size is set before Wells is created because Wells lays out its cells from this control's
        /// size. At 100% with the default 8x12 layout, cells are 495/13 = 38 by 340/9 = 37 pixels,
        /// so well (0,0) starts at (38,37), after one label column and one label row.
        /// </summary>
        public Plate(System.Windows.Forms.Control parent) {
            this.parent = parent;
            this.parent.Controls.Add(this);
            this.Paint += new PaintEventHandler(Plate_Paint);
            this.MouseDown += new MouseEventHandler(Plate_MouseDown);
            this.MouseMove += new MouseEventHandler(Plate_MouseMove);
            this.MouseUp += new MouseEventHandler(Plate_MouseUp);
            this.Location = new Point(0, 0);
            this.Size = new Size(cPlateWidth, cPlateHeight);
            plateWells = new Wells(this);
        }

        public int Ratio { 
            get { return ratio; }
        }
       
        /// <summary>
        /// Ratio has a floor of 5 but no ceiling. Example: from 100 one increase gives 105, width
        /// 495*105/100 = 519 and height 340*105/100 = 357 after integer division; the wells are
        /// then relaid with label strips and the control repainted.
        /// </summary>
        public void ChangeSize(bool increase) {
           if (increase) {
              ratio += 5;
           } else {
              ratio -= 5;
           }
           if (ratio <= 5) {
              ratio = 5;
           }
           this.Height = cPlateHeight * ratio / 100;  /* Change Height */
           this.Width = cPlateWidth * ratio / 100;    /* Change Width */
           plateWells.ChangePlateSize(this.Size, true);
           Invalidate();
       }

        /// <summary>
        /// Renders the current selection to a small bitmap; CreateIcon relays the wells for that
        /// and restores them afterwards.
        /// </summary>
        public Bitmap PlateIcon() {
            return plateWells.CreateIcon();
        }

        /// <summary>
        /// Decides from where the press lands what the whole gesture will do, then highlights the
        /// starting target. A well cycles unselected, selected, reference when references are
        /// allowed, then unselected. The corner, a row label or a column label toggles: if the
        /// whole plate, that row or that column is already fully selected the gesture deselects,
        /// otherwise it selects.
        /// </summary>
        private void Plate_MouseDown(Object sender, MouseEventArgs e) {
           // A press that ends sleep mode is consumed and starts no gesture.
           if (Sleep.EndSleepMode()) {
               return;
           }
           Sounds sound = new Sounds();
           // An inactive plate only plays the miss sound and leaves hilitingState as it was.
           if (inActive) {
              sound.Miss();
              return;
           }
           sound.Hit();
           // HitWell also stores the anchor in startCol and startRow. A row-label press is left of
           // column 0, so the column found is 0 and the span below covers the whole row;
           // column-label and corner presses likewise start at row 0 or at (0,0).
           switch (hilitingState = plateWells.HitWell(e.X, e.Y, ref startCol, ref startRow)) {
           case Hiliting.Wells: 
              switch(plateWells.SelectionState(startCol, startRow)) {
              case SelectState.unselected: 
                 selectState = SelectState.selected; 
                 break;
              case SelectState.selected: 
                 if (allowReference) {
                    selectState = SelectState.reference;
                 } else {
                    selectState = SelectState.unselected; 
                 }
                 break;
              case SelectState.reference: 
                 selectState = SelectState.unselected; 
                 break;
              }
              plateWells.HiliteWell(startCol, startRow, selectState, hilitingState);
              break;
           case Hiliting.All: 
              if (plateWells.GetPlateSelection() == PlateSelection.full) {
                 selectState = SelectState.unselected; 
              } else {
                 selectState = SelectState.selected; 
              }
              plateWells.HiliteWellRect(startCol, startRow, plateWells.LastCol, plateWells.LastRow, selectState, hilitingState);
              break;
           case Hiliting.Rows: 
              if (plateWells.IsRowSelected(startRow)) {
                 selectState = SelectState.unselected; 
              } else {
                 selectState = SelectState.selected; 
              }
              plateWells.HiliteWellRect(startCol, startRow, plateWells.LastCol, startRow, selectState, hilitingState);
              break;
           case Hiliting.Columns: 
              if (plateWells.IsColSelected(startCol)) {
                 selectState = SelectState.unselected; 
              } else {
                 selectState = SelectState.selected; 
              }
              plateWells.HiliteWellRect(startCol, startRow, startCol, plateWells.LastRow, selectState, hilitingState);
              break;
           }
        }

        /// <summary>
        /// While a gesture is active, stretches the highlight from the anchor to the cell under the
        /// pointer. Row and column gestures always cover full rows or full columns.
        /// </summary>
        private void Plate_MouseMove(Object sender, MouseEventArgs e) {
           int curX, curY, curCol, curRow;
           Hiliting currHilitingState = Hiliting.All;

           curCol = curRow = 0;
           if (hilitingState != Hiliting.Off) {
              currHilitingState = plateWells.HitWell(e.X, e.Y, ref curCol, ref curRow);
              // kludge to make single selection stick as you move the mouse
              if (single) {
                 // In single mode the anchor moves to the target under the pointer, so the
                 // rectangle below shrinks to that one well, row or column, while a corner gesture
                 // keeps the whole plate. The gesture's state is switched to unselected whenever
                 // the target is already selected, and nothing here switches it back.
                 switch (hilitingState) {
                 case Hiliting.All:
                    currHilitingState = Hiliting.All;
                    break;
                 case Hiliting.Wells:
                    startCol = curCol;
                    startRow = curRow;
                    if (plateWells.IsSelected(startCol, startRow)) {
                       selectState = SelectState.unselected;
                    }
                    break;
                 case Hiliting.Columns: 
                    startCol = curCol;
                    startRow = 0;
                    if (plateWells.IsColSelected(startCol)) {
                       selectState = SelectState.unselected;
                    }
                    break;
                 case Hiliting.Rows: 
                    startCol = 0;
                    startRow = curRow;
                    if (plateWells.IsRowSelected(startRow)) {
                       selectState = SelectState.unselected;
                    }
                    break;
                 }
              }
           }
           // Example for a corner gesture without single mode: dragging onto well (3,2) highlights
           // columns 0 to 3 of rows 0 to 2; back over the corner it covers the whole plate; over a
           // label strip the highlight stays as it was.
           switch(hilitingState) {
              case Hiliting.All: 
                 if (currHilitingState == Hiliting.Wells) {
                    curX = curCol;
                    curY = curRow;
                 } else if (currHilitingState == Hiliting.All) {
                    curX = plateWells.LastCol;
                    curY = plateWells.LastRow;
                 } else {
                     break;
                 }
                 plateWells.HiliteWellRect(startCol, startRow, curX, curY, selectState, hilitingState);
                 break;
              case Hiliting.Wells: 
                 curX = curCol;
                 curY = curRow;
                 plateWells.HiliteWellRect(startCol, startRow, curX, curY, selectState, hilitingState);
                 break;
              // Spans from the anchor column at row 0 to the pointer's column at the last row, so
              // every row of the covered columns is included wherever the pointer is vertically.
              case Hiliting.Columns: 
                 curX = curCol;
                 curY = plateWells.LastRow;
                 plateWells.HiliteWellRect(startCol, startRow, curX, curY, selectState, hilitingState);
                 break;
              // Spans from the anchor row at column 0 to the pointer's row at the last column,
              // covering whole rows.
              case Hiliting.Rows: 
                 curX = plateWells.LastCol;
                 curY = curRow;
                 plateWells.HiliteWellRect(startCol, startRow, curX, curY, selectState, hilitingState);
                 break;
           }
        }

        // selected state while mouse down is unselected or selected,
        // otherwise should be the reference state
      private void Plate_MouseUp(Object sender, MouseEventArgs e) {
            // Commits the highlighted wells with the state chosen at mouse down, ends the gesture
            // and reports the resulting empty, partial or full selection to the parent.
            if (hilitingState != Hiliting.Off) {
                Sounds sound = new Sounds();
                sound.Action();
                plateWells.SelectHilitedWells(selectState);
                hilitingState = Hiliting.Off;     /* Off */
                ((PlatePad)parent).ShowSelection(plateWells.GetPlateSelection());
            }
        }

        /// <summary>
        /// Paint always redraws every well and label; the partial redraws during a drag happen
        /// outside Paint.
        /// </summary>
        private void Plate_Paint(Object sender, PaintEventArgs e) {
            plateWells.DrawPlate(e.Graphics, true);
        }

        /// <summary>
        /// Unsupported counts fall back to the 8x12 layout. Relaying out resets only rectangles, so
        /// selection and reference flags already stored in the array are kept.
        /// </summary>
        public Int32 WellCount {
           set {
              plateWells.WellCount = value;
              Invalidate();
           }
           get {
              return plateWells.WellCount;
           }
        }

       /// <summary>
       /// Returns the internal array itself, indexed [column, row] and sized 49x33, so only the
       /// first Cols columns and Rows rows belong to the current plate.
       /// </summary>
       public Well[,]AllWells () {
           return plateWells.AllWells;
       }

       /// <summary>
       /// When true, a drag affects only the one well, row or column under the pointer instead of a
       /// rectangle.
       /// </summary>
       public bool Single {
          set {
             single = value;
          }
          get {
             return single;
          }
       }

       /// <summary>
       /// Reading encodes the selection flags. Writing replaces the selection, clears every
       /// reference flag in the active layout and disables reference clicks.
       /// </summary>
       public string WellMap {
          set {
             SetWellMap(value, false);
             allowReference = false;
          }
          get {
             return CreateWellMap(false);
          }
       }

       /// <summary>
       /// Writing sets only the reference flags, leaving the selection unchanged, and enables
       /// reference clicks. A reference flag is shown only on a selected well.
       /// </summary>
       public string ReferenceWellMap {
          set {
             SetWellMap(value, true);
             allowReference = true;
          }
          get {
             return CreateWellMap(true);
          }
       }

        /// <summary>
        /// Labels are drawn through this panel, so it has to be assigned before the plate is first
        /// painted.
        /// </summary>
        public SkinPanel Skin {
           set {
              plateWells.Skin = value;
           }
        }

      /// <summary>
      /// When true, presses play the miss sound and start no gesture.
      /// </summary>
      public bool InActive {
         set {
            inActive = value;
         }
      }

      /// <summary>
      /// Encodes each row as a fixed-width run of uppercase, zero-padded hex digits and joins the
      /// rows top to bottom. The mask starts at the bit for column 0 and moves right one bit per
      /// column. Example, 96 wells: the mask starts at 0x800, so a row with only columns 0 and 11
      /// set gives 0x801, written "801"; eight rows make 24 characters.
      /// </summary>
      private string CreateWellMap(bool reference) {
         string s = "";
         ulong number;
         UInt64 colMap = 1;
         int colRatio = 0;

         for (int i=0; i<plateWells.Rows; i++) {
            number = 0;
            colMap = GetRowMask(plateWells.Cols);
            for (int j=0; j<plateWells.Cols; j++) {
               bool wellState;
               if (reference) {
                  wellState = plateWells.IsReference(j, i);
               } else {
                  wellState = plateWells.IsSelected(j, i);
               }
               if (wellState) {
                  number |= colMap;
               }
               colMap >>= 1;
            }
            colRatio = 0;
            colRatio = GetNumCharsPerRow(plateWells.Cols);
            string format = "X"+colRatio;
            s += number.ToString(format);
         }
         return s;
      }

      /// <summary>
      /// Layouts of 6 and 3 columns do not fill whole hex digits, so their bits are packed from the
      /// top of 2 digits and of 1 digit: 0x80 down to 0x04 for 6 columns (all set is "FC"), 0x08
      /// down to 0x02 for 3 (all set is "E"). Other layouts start at the top bit of cols bits, such
      /// as 1&lt;&lt;11 for 12 columns.
      /// </summary>
      private UInt64 GetRowMask(int cols) {
         UInt64 colMap;

         if (cols == 6) {	// 4 x 6 plate
            colMap = 0x0080;
         } else if (cols == 3) {	// 2 x 3 plate
            colMap = 0x0008;
         } else {
            colMap = ((UInt64)1) << cols-1;
         }
         return colMap;
      }

      /// <summary>
      /// Hex digits per row are cols/4, rounded up to 2 for 6 columns and to 1 for 3. So 4 columns
      /// give 1, 8 give 2, 12 give 3, 24 give 6 and 48 give 12, which is 48 bits and fits a ulong.
      /// </summary>
      private int GetNumCharsPerRow(int cols) {
         int colRatio = 0;

         if (cols == 6 || cols == 3) {
           colRatio = (cols >> 2) + 1;
         } else {
            colRatio = cols >> 2;
         }
         return colRatio;
      }

      /// <summary>
      /// Reads the layout CreateWellMap writes, one row's digits at a time. A string shorter than
      /// Rows times the digits per row throws ArgumentException on the first row, before any flag
      /// changes; extra characters are ignored. A chunk that is not hex makes ulong.Parse throw
      /// after earlier rows were already written.
      /// </summary>
      private void SetWellMap(string wellMap, bool reference) {
         string parm;
         UInt64 number, colMap;
         int colRatio = 0;

         for (int i=0; i<plateWells.Rows; i++) {
            colMap = GetRowMask(plateWells.Cols);
            colRatio = GetNumCharsPerRow(plateWells.Cols);

            if (wellMap.Length < (plateWells.Rows * colRatio)) {
               throw new System.ArgumentException("wellMap");
            }

            parm = wellMap.Substring(i*colRatio, colRatio);
            number = ulong.Parse(parm, System.Globalization.NumberStyles.AllowHexSpecifier);
            for (int j=0; j<plateWells.Cols; j++) {
               bool state = ((number & colMap) == 0x0000)?false:true;
               if (reference) {
                  plateWells.SetReference(j, i, state);
               } else {
                  plateWells.SetSelected(j, i, state);
                  plateWells.SetReference(j, i, false);
               }
               colMap >>= 1;
            }
         }
         ((PlatePad)parent).ShowSelection(plateWells.GetPlateSelection());
      }
    }
    /// <summary>
    /// Holds the rectangles and flags of every well and label, indexed [column, row], and does
    /// hit-testing, highlighting and drawing for its parent control. The arrays are allocated once
    /// at the maximum size and reused when the layout changes.
    /// </summary>
    class Wells {
        System.Windows.Forms.Control parent;
        Well[,] wells;
        Well[] rowLabels;
        Well[] colLabels;
        Well cornerLabel;
        /// <summary>
        /// One more than the largest layout, 48x32, which keeps lookups of the neighbour at x+1 or
        /// y+1 inside the array for the last column or row; the same values set the icon bitmap
        /// size.
        /// </summary>
        const int cMaxRows = 33;
        const int cMaxCols = 49;

        int rows = 8, cols = 12;
        SkinPanel skinPanel;

        /// <summary>
        /// Bevel colours: black outlines, white shine on edges facing selected or unselected
        /// neighbours, grey shadow strips.
        /// </summary>
        Pen lines = new Pen(ColorTranslator.FromOle(0x000000));
        Pen shine = new Pen(ColorTranslator.FromOle(0xFFFFFF));
        Brush shadow = new SolidBrush(Color.FromArgb(115, 115, 115));
        Brush unselected = new SolidBrush(Color.LightGray);
        Brush hilited = new SolidBrush(Color.SkyBlue);
        Brush selected = new SolidBrush(Color.FromArgb(121, 238, 121));
        Brush reference = new SolidBrush(Color.FromArgb(222, 129, 235));
        Font refFont = new Font("Tahoma", 14, FontStyle.Regular);
      Font ref384Font = new Font("Tahoma", 8, FontStyle.Regular);

        /// <summary>
        /// Target state of the current highlight, copied by HiliteWellRect; DrawGrid fills
        /// highlighted wells in its colour.
        /// </summary>
        SelectState selectState;

        public Wells(System.Windows.Forms.Control parent) {
            this.parent = parent;
            wells = new Well[cMaxCols, cMaxRows];
            rowLabels = new Well[cMaxRows];
            colLabels = new Well[cMaxCols];
           // The parent here is the Plate, whose Size must already be set.
           CreatePlate(parent.Size);
        }

        public SkinPanel Skin { 
            set { skinPanel = value; }
        }

        public Well[,] AllWells { 
            get { return wells; }
        }

        public int LastCol {
            get { return cols - 1; }
        }

        public int LastRow {
            get { return rows - 1; }
        }

        public int Rows {
            get { return rows; }
        }

        public int Cols {
            get { return cols; }
        }

        /// <summary>
        /// Derived from the row count alone; a row count outside the table reads as 96.
        /// </summary>
        public int WellCount {
           get {
              switch(rows) {
              case 2: return 6;
              case 3: return 12;
              case 4: return 24;
              case 6: return 48;
              case 8: return 96;
              case 16: return 384;
              case 32: return 1536;
              default: return 96;
              }
           }
           set {
              switch(value) {
              case 6: 
                 rows = 2; 
                 cols = 3; 
                 break;
              case 12: 
                 rows = 3; 
                 cols = 4; 
                 break;
              case 24: 
                 rows = 4; 
                 cols = 6; 
                 break;
              case 48: 
                 rows = 6; 
                 cols = 8; 
                 break;
              case 96: 
                 rows = 8; 
                 cols = 12; 
                 break;
              case 384: 
                 rows = 16; 
                 cols = 24; 
                 break;
              case 1536: 
                 rows = 32; 
                 cols = 48; 
                 break;
              default:
                 rows = 8;
                 cols = 12;
                 break;
              }       
              CreatePlate(parent.Size);
            }
        }

        /// <summary>
        /// Resets the rectangles of the active cells and labels, then lays them out for the given
        /// size with label strips; no flags are touched.
        /// </summary>
        private void CreatePlate(Size plateSize) {
            for (int i = 0; i < cols; i++) {
                for (int j = 0; j < rows; j++) {
                    wells[i, j].rect = new Rectangle();
                    rowLabels[j].rect = new Rectangle();
                    colLabels[i].rect = new Rectangle();
                }
            }
            cornerLabel.rect = new Rectangle();
            ChangePlateSize(plateSize, true);
        }

        /// <summary>
        /// Divides the size evenly among the cells, giving one extra row and column of cells to
        /// labels when labels is true; integer division leaves the remainder unused at right and
        /// bottom. Example: 495x340 with 8x12 and labels gives 38x37 cells, 13*38 = 494 wide; the
        /// 49x33 icon without labels gives 4x4.
        /// </summary>
        public void ChangePlateSize(Size plateSize, bool labels) {
           int offset;
           if (labels) {
              offset = 1;
           } else {
              offset = 0;
           }
           int rectY = plateSize.Height / (rows + offset);
           int rectX = plateSize.Width / (cols + offset);
            for (int i = 0; i < cols; i++) {
                for (int j = 0; j < rows; j++) {
                    wells[i, j].rect.Location = new Point((i + offset) * rectX, (j + offset) * rectY);
                    wells[i, j].rect.Width = rectX;
                    wells[i, j].rect.Height = rectY;
                }
            }
            if (labels) {
                for (int j = 0; j < cols; j++) {
                    colLabels[j].rect.Location = new Point((j + 1) * rectX, 0);
                    colLabels[j].rect.Width = rectX;
                    colLabels[j].rect.Height = rectY;
                }
                for (int j = 0; j < rows; j++) {
                    rowLabels[j].rect.Location = new Point(0, (j + 1) * rectY);
                    rowLabels[j].rect.Width = rectX;
                    rowLabels[j].rect.Height = rectY;
                }
                colLabels[cols - 1].rect.Width = rectX + 1;
                rowLabels[rows - 1].rect.Height = rectY + 1;

                cornerLabel.rect.Location = new Point(0, 0);
                cornerLabel.rect.Width = rectX;
                cornerLabel.rect.Height = rectY;
            }
        }

        /// <summary>
        /// Relays the wells onto a 49x33 bitmap without labels, draws them there, then restores the
        /// layout to the parent's size with labels; without that restore, hit-testing and painting
        /// would use icon-sized cells.
        /// </summary>
        public Bitmap CreateIcon() {
            Bitmap iconPlateMap = new Bitmap(cMaxCols, cMaxRows);
            Graphics g = Graphics.FromImage(iconPlateMap);
            ChangePlateSize(iconPlateMap.Size, false);
            DrawIconGrid(g, true);
            g.Dispose();
            ChangePlateSize(parent.Size, true);
            return iconPlateMap;
        }

        /// <summary>
        /// Labels are drawn after the grid; with drawAll false only cells marked for redraw are
        /// drawn.
        /// </summary>
        public void DrawPlate(Graphics g, bool drawAll) {
            DrawGrid(g, drawAll);
            DrawLabels(g, drawAll);
        }

        /// <summary>
        /// Label appearance comes from the skin panel, which gets each label's highlight flag;
        /// drawn labels have their redraw flag cleared.
        /// </summary>
        public void DrawLabels(Graphics g, bool drawAll) {

            if (drawAll || cornerLabel.redraw) {
                skinPanel.RectangleDraw(g, cornerLabel.rect, cornerLabel.isHilited);
                cornerLabel.redraw = false;
            }
            for (int i = 0; i < rows; i++) {
                if (drawAll || rowLabels[i].redraw) {
                     skinPanel.RectangleDraw(g, rowLabels[i].rect, rowLabels[i].isHilited);
                    rowLabels[i].redraw = false;
                }
            }
            for (int i = 0; i < cols; i++) {
                if (drawAll || colLabels[i].redraw) {
                     skinPanel.RectangleDraw(g, colLabels[i].rect, colLabels[i].isHilited);
                    colLabels[i].redraw = false;
                }
            }
        }

        /// <summary>
        /// Highlighted wells preview the gesture result in the colour of selectState, so a
        /// deselecting drag shows light grey and a reference click shows the reference colour with
        /// its label. Other wells get the raised selected or sunken unselected bevel.
        /// </summary>
        public void DrawGrid(Graphics g, bool drawAll) {
            for (int i = 0; i < cols; i++) {
                for (int j = 0; j < rows; j++) {
                    if (drawAll || wells[i, j].redraw) {
                        if (wells[i, j].isHilited) {
                            switch (selectState) {
                            case SelectState.unselected: 
                                g.FillRectangle(unselected, wells[i, j].rect);
                                break;
                            case SelectState.selected: 
                                g.FillRectangle(selected, wells[i, j].rect);
                                break;
                            case SelectState.reference: 
                                g.FillRectangle(reference, wells[i, j].rect);
                              DrawRefWellLabel(g, i, j);
                              break;
                            }
                            g.DrawRectangle(lines, wells[i, j].rect);
                        } else if (wells[i, j].isSelected) {
                            DrawSelected(g, i, j);
                        } else {
                            DrawUnselected(g, i, j);
                        }
                        wells[i, j].redraw = false;
                    }
                }
            }
        }

      // Draw 1536 well map icon
        public void DrawIconGrid(Graphics g, bool drawAll) {
            // Flat cells with no bevel: selected wells in the selected or reference colour, others
            // white, all with a grey outline; redraw flags are cleared too.
            Pen outLine = new Pen(ColorTranslator.FromOle(0x6D6D6D));
            Brush white = Brushes.White;

            for (int i = 0; i < cols; i++) {
                for (int j = 0; j < rows; j++) {
                    if (wells[i, j].isSelected) {
                        if (wells[i, j].isReference) {
                            g.FillRectangle(reference, wells[i, j].rect);
                        } else {
                            g.FillRectangle(selected, wells[i, j].rect);
                        }
                        g.DrawRectangle(outLine, wells[i, j].rect);
                    } else {
                        g.FillRectangle(white, wells[i, j].rect);
                        g.DrawRectangle(outLine, wells[i, j].rect);
                    }
                    wells[i, j].redraw = false;
                }
            }
            outLine.Dispose();
        }

        /// <summary>
        /// Draws an unselected well sunken: a shadow strip on its left edge at column 0 or right of
        /// a selected well. When the right neighbour is also unselected, that neighbour's left
        /// strip is repainted in the unselected colour to wipe an old shadow. DrawUnselectedTop
        /// applies the same rule to top edges, and white shine goes on right and bottom edges
        /// facing selected neighbours.
        /// </summary>
        void DrawUnselected(Graphics g, int x, int y) {
            g.FillRectangle(unselected, wells[x, y].rect);
            
            if (x == 0 || wells[x-1, y].isSelected) {
                DrawLeftShadow(g, true, x, y);
            }
            if (x < cols && !wells[x+1, y].isSelected) {
                DrawLeftShadow(g, false, x + 1, y);
            }
            
            DrawUnselectedTop(g, x, y);

            g.DrawRectangle(lines, wells[x, y].rect);
            
            DrawUnselectedShine(g, x, y);
        }

        void DrawUnselectedTop(Graphics g, int x, int y) {
            if (y == 0 || wells[x, y-1].isSelected) {
                DrawTopShadow(g, true, x, y);
            }
            if (y < rows && !wells[x, y+1].isSelected) {
                DrawTopShadow(g, false, x, y + 1);
            }
        }

        void DrawUnselectedShine(Graphics g, int x, int y) {
            if (x < cols && wells[x+1, y].isSelected) {
                g.DrawLine(shine, wells[x, y].rect.Right, wells[x, y].rect.Top, wells[x, y].rect.Right, wells[x, y].rect.Bottom-1);
            }
            if (y < rows && wells[x, y+1].isSelected) {
                g.DrawLine(shine, wells[x, y].rect.Left, wells[x, y].rect.Bottom, wells[x, y].rect.Right-1, wells[x, y].rect.Bottom);
            }
        }

        /// <summary>
        /// Draws a selected well raised: it casts shadow onto the left strip of an unselected right
        /// neighbour and onto the top strip of an unselected lower neighbour, and gets white shine
        /// on its left and top edges where that neighbour is unselected; edge wells get no shine on
        /// the plate-edge side.
        /// </summary>
        void DrawSelected(Graphics g, int x, int y) {
            if (wells[x, y].isReference) {
                g.FillRectangle(reference, wells[x, y].rect);
                DrawRefWellLabel(g, x, y);
            } else {
                g.FillRectangle(selected, wells[x, y].rect);
            }

            if (x < cols && !wells[x+1, y].isSelected) {
                DrawLeftShadow(g, true, x + 1, y);
            }
            
            DrawSelectedTop(g, x, y);

            g.DrawRectangle(lines, wells[x, y].rect);
            
            DrawSelectedShine(g, x, y);
        }

      /// <summary>
      /// 384-well cells are small, so the label uses the 8-point font and tighter offsets; every
      /// other layout uses 14-point.
      /// </summary>
      private void DrawRefWellLabel(Graphics g, int x, int y) {
         if (WellCount == 384) {
            g.DrawString("Ref", ref384Font, Brushes.White, wells[x, y].rect.X+1, wells[x, y].rect.Y+4);
         } else {
            g.DrawString("Ref", refFont, Brushes.White, wells[x, y].rect.X+4, wells[x, y].rect.Y+9);
         }
      }

        void DrawSelectedShine(Graphics g, int x, int y) {
            if (x > 0 && !wells[x-1, y].isSelected) {
                g.DrawLine(shine, wells[x, y].rect.Left, wells[x, y].rect.Top, wells[x, y].rect.Left, wells[x, y].rect.Bottom-1);
            }
            if (y > 0 && !wells[x, y-1].isSelected) {
                g.DrawLine(shine, wells[x, y].rect.Left, wells[x, y].rect.Top, wells[x, y].rect.Right-1, wells[x, y].rect.Top);
            }
        }
        void DrawSelectedTop(Graphics g, int x, int y) {
            if (y < rows && !wells[x, y+1].isSelected) {
                DrawTopShadow(g, true, x, y + 1);
            }
        }

        /// <summary>
        /// With draw true fills a 2-pixel grey strip just inside the left edge. With draw false
        /// repaints that strip in the unselected colour, starting 2 pixels lower when the well
        /// above is selected so the shadow it casts on this well's top stays.
        /// </summary>
        void DrawLeftShadow(Graphics g, bool draw, int x, int y) {
            if (draw) {
                g.FillRectangle(shadow, wells[x, y].rect.X + 1, wells[x, y].rect.Y + 1, 2, wells[x, y].rect.Height - 1);
            } else {
                int verticalAdj = 0;
                if (y > 0 && wells[x, y-1].isSelected) {
                    verticalAdj = 2;
                }
                g.FillRectangle(unselected, wells[x,y].rect.X + 1, wells[x,y].rect.Y + 1 + verticalAdj, 2, wells[x,y].rect.Height - 1 - verticalAdj);
            }
        }

        /// <summary>
        /// Horizontal counterpart of DrawLeftShadow: erasing starts 2 pixels to the right when the
        /// left neighbour is selected, keeping the shadow it casts.
        /// </summary>
        void DrawTopShadow(Graphics g, bool draw, int x, int y) {
            if (draw) {
                g.FillRectangle(shadow, wells[x, y].rect.X + 1, wells[x, y].rect.Y + 1, wells[x, y].rect.Width - 1, 2);
            } else {
                int horizontalAdj = 0;
                if (x > 0 && wells[x-1, y].isSelected) {
                    horizontalAdj = 2;
                }
                g.FillRectangle(unselected, wells[x, y].rect.X + 1 + horizontalAdj, wells[x, y].rect.Y + 1, wells[x, y].rect.Width - 1 - horizontalAdj, 2);
            }
        }

        /// <summary>
        /// Finds the row by scanning column 0 for the first cell whose bottom is at or below the
        /// pointer, then the column along that row by right edges; a pointer past the last row or
        /// column is clamped to it. The region depends on the pointer against well (0,0): left and
        /// above is All, left only Rows, above only Columns. Example at 100%: (10,50) is left of x
        /// 38 and above row 0's bottom 74, giving Rows at row 0.
        /// </summary>
        public Hiliting HitWell(int mouseX, int mouseY, ref int hitCol, ref int hitRow) {
            int i = 0;

            hitRow = LastRow;
            hitCol = LastCol;
            for (int j = 0; j < rows; j++) {
                if (mouseY <= wells[i,j].rect.Bottom) {
                    hitRow = j;
                    break;
                }
            }
            i = 0;
            for (; i < cols; i++) {
                if (mouseX <= wells[i,hitRow].rect.Right) {
                    hitCol = i;
                    break;
                }
            }
            if (mouseX < wells[0,0].rect.Left && mouseY < wells[0,0].rect.Top) {
                return Hiliting.All;
            } 
            if (mouseX < wells[0,0].rect.Left) {
                return Hiliting.Rows;
            } 
            if (mouseY < wells[0,0].rect.Top) {
                return Hiliting.Columns;
            } 
            return Hiliting.Wells;
        }

        /// <summary>
        /// Takes the two corners in any order. Every active well and label is switched on or off,
        /// not only those inside, so a shrinking drag loses its old highlight. Column labels follow
        /// Wells and Columns gestures, row labels Wells and Rows gestures, set once on the left
        /// column's pass, and the corner only All gestures. Only cells whose flag changed are
        /// drawn, at once.
        /// </summary>
        public void HiliteWellRect(int side1, int vert1, int side2, int vert2, SelectState selectState, Hiliting hiliting) {
            int i, j, left, right, top, bottom;

            this.selectState = selectState;
            if (side1 < side2) {
                left = side1;
                right = side2;
            } else {
                left = side2;
                right = side1;
            }
            if (vert1 < vert2) {
                top = vert1;
                bottom = vert2;
            } else {
                top = vert2;
                bottom = vert1;
            }
            for (i = 0; i < cols; i++) {			/* for each col */
                if (i >= left && i <= right) {			/* if col is in range */
                    HiliteColLabel(i, hiliting, true);
                    for (j = 0; j < rows; j++) {		/* for each row */
                        if (j >= top && j <= bottom) {		/* if row is in range */
                            if (i == left) {
                                HiliteRowLabel(j, hiliting, true);
                            }
                            HiliteWell(ref wells[i, j], true);
                        } else {
                            if (i == left) {
                                HiliteRowLabel(j, hiliting, false);
                            }
                            HiliteWell(ref wells[i, j], false);
                        }
                    }
                } else {
                    HiliteColLabel(i, hiliting, false);
                    for (int k = 0; k < rows; k++) {
                        HiliteWell(ref wells[i, k], false);
                    }
                }
            }
            if (hiliting == Hiliting.All) {
                HiliteWell(ref cornerLabel, true);
            } else {
                HiliteWell(ref cornerLabel, false);
            }
            Graphics g = parent.CreateGraphics();
            DrawPlate(g, false);
            g.Dispose();
        }

        void HiliteColLabel(int col, Hiliting hiliting, bool hilite) {
           if (hiliting == Hiliting.Wells || hiliting == Hiliting.Columns) {
               HiliteWell(ref colLabels[col], hilite);
            }
        }

        void HiliteRowLabel(int row, Hiliting hiliting, bool hilite) {
            if (hiliting == Hiliting.Wells || hiliting == Hiliting.Rows) {
                HiliteWell(ref rowLabels[row], hilite);
            }
        }

        /// <summary>
        /// Marks redraw only on an actual change, so repeated moves over the same cell redraw
        /// nothing.
        /// </summary>
        void HiliteWell(ref Well well, bool hilite) {
            if (well.isHilited != hilite) {
                well.isHilited = hilite;
                well.redraw = true;
            }
        }

        void ClearHiliteFlags() {
            for (int i = 0; i < cols; i++) {
                colLabels[i].isHilited = false;
                for (int j = 0; j < rows; j++) {
                    wells[i,j].isHilited = false;
                    rowLabels[j].isHilited = false;
                }
            }
        }

        /// <summary>
        /// Turns the highlight into state: each highlighted well becomes selected unless the state
        /// is unselected, and is a reference only for the reference state, so a selecting drag also
        /// clears reference flags. All highlights are cleared and changed cells drawn.
        /// </summary>
        public void SelectHilitedWells(SelectState selectState) {
            int i, j;

            for (i = 0; i < cols; i++) {
                if (colLabels[i].isHilited) {
                    colLabels[i].isHilited = false;      
                    colLabels[i].redraw = true;
                }
                for (j = 0; j < rows; j++) {
                    if (i == 0 && rowLabels[j].isHilited) {
                        rowLabels[j].isHilited = false;      
                        rowLabels[j].redraw = true;
                    }
                    if (wells[i, j].isHilited) {
                        wells[i, j].isHilited = false;      
                        wells[i, j].redraw = true;
                        wells[i, j].isSelected = (selectState == SelectState.unselected)?false:true;
                        wells[i, j].isReference = (selectState == SelectState.reference)?true:false;
                    }
                }
            }
            if (cornerLabel.isHilited) {
                cornerLabel.isHilited = false;
                cornerLabel.redraw = true;
            }
            Graphics g = parent.CreateGraphics();
            DrawPlate(g, false);
            g.Dispose();
        }

        public void HiliteWell(int col, int row, SelectState selectState, Hiliting hiliting) {
            HiliteWellRect(col, row, col, row, selectState, hiliting);
        }

        /// <summary>
        /// The reference flag counts only on a selected well; an unselected well with that flag
        /// reads as unselected.
        /// </summary>
        public SelectState SelectionState(int col, int row) {
            Well well = wells[col, row];
            
            if (well.isSelected) {
                if (well.isReference) {
                    return SelectState.reference;
                } 
                return SelectState.selected;
            }
            return SelectState.unselected;
        }

        public bool IsSelected(int col, int row) {
            return wells[col, row].isSelected;
        }

        public bool IsReference(int col, int row) {
            return wells[col, row].isReference;
        }

        public void SetSelected(int col, int row, bool selected) {
            wells[col, row].isSelected = selected;
        }

        public void SetReference(int col, int row, bool state) {
            wells[col, row].isReference = state;
        }

        /// <summary>
        /// True only when every active row of the column is selected.
        /// </summary>
        public bool IsColSelected(int col) {
            bool state = true;
            for (int j=0; j<rows; j++) {
                state &= wells[col, j].isSelected;
            }
            return state;
        }

        public bool IsRowSelected(int row) {
            bool state = true;
            for (int j=0; j<cols; j++) {
                state &= wells[j, row].isSelected;
            }
            return state;
        }

        /// <summary>
        /// Compares every active well with well (0,0): any difference means partial, otherwise full
        /// or empty as that well is. The break leaves only the inner loop, which does not change
        /// the result.
        /// </summary>
        public PlateSelection GetPlateSelection() {
            bool partial = false;
            bool state = wells[0, 0].isSelected;

            for (int i=0; i<rows; i++) {
                for (int j=0; j<cols; j++) {
                    if (wells[j, i].isSelected != state) {
                        partial = true;
                        break;
                    }
                }
            }
            if (partial) {
                return PlateSelection.partial;
            } 
            if (state) {
                return PlateSelection.full;
            }
            return PlateSelection.empty;
        }
    }
}
