/*
 * Radio pad offering Linear and Orbital choices. It uses the filter pad art and sits 40 pixels
 * left of and 290 pixels below the base position.
 */
using System.Drawing;

namespace UIControls
{
  public class ShakingTypePad: RadioBtnPad
  {
    public ShakingTypePad():base()
    {
      Initialize("FilterPad.png", "", true);

      AddRadio("Linear");
      AddRadio("Orbital");
    }

    protected override void SetLocation(SettingControl setting)
    {
      base.SetLocation(setting);
      Point modifiedLocation = Location;
      modifiedLocation.X -= 40;
      modifiedLocation.Y += 290;
      Location = modifiedLocation;
    }
  }
}
