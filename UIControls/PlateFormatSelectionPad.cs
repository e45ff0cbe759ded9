/*
 * Radio pad offering six well-plate formats, with the fifth entry (96 Well) chosen by default and
 * placed relative to its setting control.
 */
using System.Drawing;

namespace UIControls
{
  public class PlateFormatSelectionPad : RadioBtnPad
  {
    public PlateFormatSelectionPad():base()
    {
      Initialize("FilterPad.png", "", true);

      RadioHeight = 34;

      AddRadio("6 Well");
      AddRadio("12 Well");
      AddRadio("24 Well");
      AddRadio("48 Well");
      AddRadio("96 Well");
      AddRadio("384 Well");

      ActiveIndex = 4;  // default to 96 well
    }

    protected override void SetLocation(SettingControl setting)
    {
      base.SetLocation(setting);
      Point modifiedLocation = Location;
      // Shifts the base position 216 pixels right and 40 pixels up.
      modifiedLocation.X += 216;
      modifiedLocation.Y -= 40;
      Location = modifiedLocation;
    }
  }
}
