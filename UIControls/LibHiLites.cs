/*
 * Hiliting and selection enumerations, plus a Well struct pairing a rectangle with selection,
 * reference, hilite and redraw flags.
 */
using System.Drawing;

namespace UIControls
{
  public enum Hiliting {Off, Wells, Columns, Rows, All}
  public enum SelectState {unselected, selected, reference};
  public enum PlateSelection {full, partial, empty};

  public struct Well
  {
    public  Rectangle  rect;
    public  bool       isSelected;
    public  bool       isReference;
    public  bool       isHilited;
    public  bool       redraw;
  }
}
