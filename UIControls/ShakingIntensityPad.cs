/*
 * Radio pad with Low, Medium and High choices. It uses the shared filter pad art and is shifted 40
 * pixels left of the base position.
 */
using System.Drawing;

namespace UIControls
{
  public class ShakingIntensityPad:RadioBtnPad
  {
    public ShakingIntensityPad():base()
    {
      Initialize("FilterPad.png", "", true);

      AddRadio("Low");
      AddRadio("Medium");
      AddRadio("High");
    }

    protected override void SetLocation(SettingControl setting)
    {
      base.SetLocation(setting);
      Point modifiedLocation = Location;
      modifiedLocation.X -= 40;
      Location = modifiedLocation;
    }
  }
}
