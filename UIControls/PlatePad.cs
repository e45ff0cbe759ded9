/*
 * Pop-up pad for choosing wells on a plate. It wraps a Plate object, swaps the art and size to
 * match the well count, and shows a label describing the selection. Setting WellMap or
 * ReferenceWellMap records the values so the close button can restore them, and Close saves the
 * plate's current maps as the new values to restore. Changing WellCount reloads the art through
 * UpdatePlate. The pad always opens at ScreenLocation rather than next to its setting control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	public class PlatePad : EditPad
	{
		private TouchLabel selectionLabel;
		private SkinPanel emptyIcon;

		/// <summary>
		/// The empty warning icon shows only for an empty selection. Any value not listed blanks
		/// the label and leaves the icon as it was.
		/// </summary>
		public void ShowSelection(PlateSelection selection) 
		{
			switch(selection) 
			{
				case PlateSelection.full:
					emptyIcon.Visible = false;
					selectionLabel.Text = "Full plate selected";
					break;
				case PlateSelection.partial:
					emptyIcon.Visible = false;
					selectionLabel.Text = "Partial plate selected";
					break;
				case PlateSelection.empty:
					emptyIcon.Visible = true;
					selectionLabel.Text = "No wells selected";
					break;
				default:
					selectionLabel.Text = "";
					break;
			}
		}
		private const int buttonWidth = 38;
		private const int btnLeftX = 0;
		private const int emptyIconLeft = 170;
		private const int emptyIconTop = 347;
		private const int closeTop = 6;

		private Point screenLocation = new Point(80,46);
		public Point ScreenLocation
		{
			get
			{
				return screenLocation;
			}
			set
			{
				screenLocation = value;
			}
		}

		private string normalArt = "PlatePadNormal.png";
		private string downArt = "PlatePadDown.png";
		/// <summary>
		/// Changed per format by UpdatePlate. On cancel it is compared against the recorded
		/// reference map.
		/// </summary>
		private string emptyMap = "000000000000000000000000";

    /// <summary>
    /// Each listed format sets the art, plate size, count and empty map. The panel art is then
    /// swapped and handed back to the Plate. Any other count throws InvalidOperationException.
    /// </summary>
    private void UpdatePlate(int pFormat)
    {
	    switch(pFormat)
	    {
	      case 6:
		      normalArt = "PlatePad6Normal.png";
		      downArt = "PlatePad6Down.png";	
          selectionPlate.Size = new System.Drawing.Size(492, 342);
          selectionPlate.WellCount = 6;
          emptyMap = "00";
		      break;
	      case 12:
		      normalArt = "PlatePad12Normal.png";
		      downArt = "PlatePad12Down.png";	
          selectionPlate.Size = new System.Drawing.Size(495, 340);
          selectionPlate.WellCount = 12;
          emptyMap = "000";
		      break;
	      case 24:
		      normalArt = "PlatePad24Normal.png";
		      downArt = "PlatePad24Down.png";	
          selectionPlate.Size = new System.Drawing.Size(490, 340);
          selectionPlate.WellCount = 24;
          emptyMap = "00000000";
		      break;
	      case 48:
		      normalArt = "PlatePad48Normal.png";
		      downArt = "PlatePad48Down.png";	
          selectionPlate.Size = new System.Drawing.Size(495, 343);
          selectionPlate.WellCount = 48;
          emptyMap = "000000000000";
		      break;
	      case 96:
		      normalArt = "PlatePadNormal.png";
		      downArt = "PlatePadDown.png";	
          selectionPlate.Size = new System.Drawing.Size(495, 343);
          selectionPlate.WellCount = 96;
          emptyMap = "000000000000000000000000";
		      break;
	      case 384:
		      normalArt = "PlatePad384Normal.png";
		      downArt = "PlatePad384Down.png";	
          selectionPlate.Size = new System.Drawing.Size(500, 340);
          selectionPlate.WellCount = 384;
          emptyMap = "000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
          break;
	      default:
          throw new System.InvalidOperationException("Invalid plate format");
	    }

      this.SkinPanel.ChangePanel(normalArt, downArt);
	    selectionPlate.Skin = this.SkinPanel;
    }

		public PlatePad():this(96)
		{
		}

		public PlatePad(int plateFormat)
		{
			// The Plate must exist before Initialize and before WellCount is set, because the skin
			// assignment and the count setter both use it.
			selectionPlate = new Plate(this);

			base.Initialize(normalArt, downArt, true);
			selectionPlate.Skin = this.SkinPanel;

			selectionLabel = new TouchLabel();
			selectionLabel.TextAlign = ContentAlignment.TopCenter;
			selectionLabel.Location = new Point(168,345);
			selectionLabel.Size = new System.Drawing.Size(196,23);
			selectionLabel.Font = new Font("Tahoma", 14, FontStyle.Regular);
			selectionLabel.ForeColor = Color.White;
			selectionLabel.BackColor = Color.FromArgb(125,148,166);
			this.Controls.Add(selectionLabel);
			selectionLabel.BringToFront();

			emptyIcon = new SkinPanel(this,
				"SmallWarning.png","");
			emptyIcon.Location = new Point(emptyIconLeft,emptyIconTop);
			emptyIcon.BringToFront();
			emptyIcon.Visible = false;

			// The close button sits 42 pixels in from the pad's right edge, so its place depends
			// on the width set by Initialize.
			cmdCancel = new PlainButton(new Point(this.Width-42,closeTop),
				"PlateCloseBtnNormal.png","PlateCloseBtnDown.png","",
				new EventHandler(cmdCancel_Action));
			this.Controls.Add(cmdCancel);
			cmdCancel.BringToFront();
			// The art only reloads when this count differs from what the Plate already reports.
			WellCount = plateFormat;
		}

		private PlainButton cmdCancel;

		private void cmdCancel_Action(object sender, EventArgs e)
		{
			// Cancel restores the maps recorded when they were last set or when the pad last
			// closed, then closes through the OK path.
			selectionPlate.WellMap = origWellMap;

			// The reference map is restored only if one was recorded. The empty map means none
			// was, as the WellMap setter leaves it.
			if(origRefWellMap != emptyMap)
				selectionPlate.ReferenceWellMap = origRefWellMap;

			this.cmdOK_Action(null, null);
		}

		public Bitmap PlateIcon()
		{
			return(selectionPlate.PlateIcon());
		}

	  private string origWellMap;
	  private string origRefWellMap;
	  private Plate selectionPlate;

		public string WellMap
		{
			get
			{
				return(selectionPlate.WellMap);
			}
			set
			{
				// Setting the well map clears the recorded reference map. ReferenceWellMap must
				// therefore be set after WellMap for cancel to restore it.
				origRefWellMap = emptyMap;
				origWellMap = value;
				selectionPlate.WellMap = value;
			}
		}

		public string ReferenceWellMap
		{
			get
			{
				return(selectionPlate.ReferenceWellMap);
			}
			set
			{
				origRefWellMap = value;
				selectionPlate.ReferenceWellMap = value;
			}
		}

	  public int WellCount 
    {
	    get
	    {
		    return(selectionPlate.WellCount);
	    }
	    set
	    {
        // An unchanged count is ignored, so the art is not reloaded.
        if(value != selectionPlate.WellCount) 
        {
          selectionPlate.WellCount = value;
          UpdatePlate(value);
        }
	    }
	  }

	  public bool Inactive
	  {
		  set
		  {
			  selectionPlate.InActive = value;
		  }
	  }

	  protected override void SetLocation(SettingControl setting) 
    {
      // Ignores the setting control and always uses ScreenLocation, which starts at (80,46).
      Location = ScreenLocation;
	  }

	  public override void Close() 
    {
      // Saves the current maps so that a later cancel returns to this state.
      origRefWellMap = selectionPlate.ReferenceWellMap;
      origWellMap = selectionPlate.WellMap;
      base.Close();
	  }
	}
}
