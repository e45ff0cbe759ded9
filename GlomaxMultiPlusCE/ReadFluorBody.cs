/*
 * Fluorescence read panel that combines a plate selection panel with an optical kit setting backed
 * by a FilterPad. Update loads the plate settings, selects the protocol's filter on the pad and
 * shows its name. Picking on the pad fires filterSetting_Action, which maps the pad index back to
 * a FluorometerFP and writes it to UIManager's current protocol. The index order 0 to 4 (UV, Blue,
 * Green, Red, AFC) must stay the same in both mapping methods.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Modulus
{
	public class ReadFluorBody : Control 
	{  
        private UIControls.SettingControl filterSetting;
        private UIControls.FilterPad filterPad = new UIControls.FilterPad();

        public bool SelectingFilter
		{
            get { return filterPad.Visible; }
		}
		private PlateSelectionPanel plateSelectionPanel;
		//
		private const int plateSelectionBodyTopY	= 5;
		private const int plateSelectionBodyLextX	= 0;
		//
		private const int filterLeftX		= 230;
		private const int filterTopY		= 60;
		
		private const int panelWidth		= 520;
		private const int panelHeight		= 220;

        #region Construction & Destruction

		public ReadFluorBody(  Control parent, int left, int top)
		{
            // Added to the parent first because CreateFilterSetting reads Parent.Parent, so a
            // grandparent control must exist.
            parent.Controls.Add ( this );
		    Top		= top;
		    Left	= left;
            Size	= new Size(panelWidth, panelHeight);
			//
			CreateFilterSetting ()	;
            plateSelectionPanel = new PlateSelectionPanel(this, plateSelectionBodyLextX, plateSelectionBodyTopY);
            MouseDown += new MouseEventHandler(ReadFluorBody_MouseDown);
		}	
		private void CreateFilterSetting () 
        {
            // The pad is attached to the grandparent rather than to this panel.
            filterPad.SetParent(Parent.Parent) ;
            filterSetting = new UIControls.SettingControl(filterPad, new Point(filterLeftX, filterTopY), "Optical Kit", "", "MediumEnumNormal.png", "MediumEnumDown.png");
            filterSetting.EditedAction    += new UIControls.SettingControl.EditedEventHandler(filterSetting_Action);            
            Controls.Add(filterSetting);
            filterSetting.BringToFront();		
		}
 
        private void filterSetting_Action(object sender, UIControls.SettingControl.LimitsEventArgs le)
		{
            UIManager UI = UIManager.Instance();
			Protocol pr = UI.CurrentProtocol ;
            // An index outside 0 to 4 leaves both the label and the protocol unchanged.
            switch ( filterPad.ActiveIndex)
			{
                case 0: filterSetting.Text	= "UV"	;
					pr.FluoroFilter = FluorometerFP.UV ;
					break;
				case 1: filterSetting.Text	= "Blue";
					pr.FluoroFilter = FluorometerFP.Blue ;
					break;
				case 2: filterSetting.Text	= "Green"	;
					pr.FluoroFilter = FluorometerFP.Green ;
					break;
				case 3: filterSetting.Text	= "Red"	;
					pr.FluoroFilter = FluorometerFP.Red ;
					break;
				case 4: filterSetting.Text	= "AFC"	;
					pr.FluoroFilter = FluorometerFP.AFC ;
					break ;
				default:
					break;
			}
		}

        #endregion

        #region properties        

	    public bool InActive
		{
			set
			{
                    // Write-only; the filter setting and the plate selection panel are locked or
                    // unlocked together.
                    filterSetting.InActive			= value;
                    plateSelectionPanel.InActive	= value;
			}
		}

        #endregion
        #region methods


		public void Update ( Protocol protocol)
		{
            plateSelectionPanel.UpdatePlateBtn ( protocol);
            plateSelectionPanel.UpdatepFormatSelectionButton ();
            plateSelectionPanel.UpdateScanningSettings (protocol) ;
            Visible					= true;
			SetFilterPadSelection ( protocol.FluoroFilter ) ;
			// The label uses the enum member name, which matches the texts set in
			// filterSetting_Action, for example Green.
			filterSetting.Text = protocol.FluoroFilter.ToString () ;
			Invalidate () ;
		}

        private void SetFilterPadSelection( FluorometerFP filterEnum )
		{
			int index = 0 ;
			// A value with no case keeps index 0, which selects UV on the pad.
			switch (filterEnum)
			{
				case FluorometerFP.UV:
					index = 0 ;
					break;
				case FluorometerFP.Blue:
					index = 1 ;
					break;
				case FluorometerFP.Green:
					index = 2 ;
					break;
				case FluorometerFP.Red:
					index = 3 ;
					break;
				case FluorometerFP.AFC:
					index = 4 ;
					break;
			}
            filterPad.ActivateRadio ( index );
		}

		private void ReadFluorBody_MouseDown(object sender, MouseEventArgs e)
		{
			// The miss sound plays only when EndSleepMode returns false.
			if(!UIControls.Sleep.EndSleepMode())
			{
				UIControls.Sounds sound = new UIControls.Sounds();
				sound.Miss(); // No sound for MouseDown when screen was Sleeping?
			}
		}

        #endregion
	}
}
