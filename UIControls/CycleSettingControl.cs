/*
 * A setting control that cycles through a list of strings each time it is pressed, wrapping from
 * the last entry back to the first and showing the chosen string as its text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
  public class CycleSettingControl : SettingControl
  {
    string[] valueArray;
    int currentValueIndex;

    public CycleSettingControl(    
      EditPad       editPad, 
      Point         location,
      string        preLabel,
      string        postLabel )
      : base(editPad, location, preLabel, postLabel, "CycleNormal.png", "CycleNormal.png")
    {
      this.Momentary = true;
      this.CenterLabelVert = true;
    }

    public string[] ValueArray
    {
      set 
      {
        valueArray = value;
        // Reports an edit complete as soon as a list is given; the current index is kept, so it
        // must still fit the new list.
        base.EditComplete();
      }
    }

    public int CurrentValueIndex
    {
      get {return currentValueIndex;}
      set
      {
        currentValueIndex = value;
        // ValueArray must be set first and the index must lie within it.
        Text = valueArray[currentValueIndex];
      }
    }

    protected override void SetActionHandler()
    {
      Action += new EventHandler(CycleSettingControl_Action);
    }

    void CycleSettingControl_Action(object sender, EventArgs e)
    {
      int index = currentValueIndex + 1;
      // Example: with three values at index 2, the next index 3 reaches the length and wraps to 0.
      if (index >= valueArray.GetLength(0))
        index = 0;
      CurrentValueIndex = index;
      base.EditComplete();
    }
  }
}
