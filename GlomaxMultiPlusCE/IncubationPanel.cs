/*
 * Shows and edits a protocol's incubation settings: a time setting in minutes, a heating on/off
 * toggle and a temperature setting, stacked in one column. Update copies values from a protocol
 * into the controls. Each edit handler writes the changed value back into whichever protocol
 * UIManager holds as current at edit time. The temperature box's Enabled state follows the heat
 * toggle both on load and on toggle. UpdateDisplay hides both heating controls when the instrument
 * reports no heating support.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Beltetro.LLC;
namespace Modulus
{
	public class IncubationPanel : Control
	{	
        private UIControls.NumberSettingControl cmdIncubateTime;
        private UIControls.NumberSettingControl cmdIncubateTemp;
        private UIControls.TouchButton cmdIsHeated;

	    #region static constants
		private const int  settingsLeft			= 200;
        private const int  incubateTimeTop			= 35;	// top of incubation time setting
        private const int  isHeatedBtnTop            = 90;   // top of remote control switch                       
        private const int  incubateTempTop           = 145;      // Top of incubation temp setting
        //
		//	dimension of panel
		private const int panelWidth		= 520;
		private const int panelHeight		= 220;
		private const int controlGap		= 5;

        #endregion

        #region Construction & destruction


        /// <summary>
        /// Constructor, for use in Injector setup & injector diagnostics windows.
        /// </summary>
        public IncubationPanel(Control parent, int left, int top)
        {	
            // The panel adds itself to the parent before sizing and building its children, so the
            // caller does not add it.
            parent.Controls.Add(this);
            Top			= top;
            Left		= left;   
            Size		= new Size(panelWidth, panelHeight);
            //
            CreateControls();
            MouseDown += new MouseEventHandler(IncubatePanel_MouseDown);
        }
        #endregion

        #region Public Methods & properties
        /// <summary>
        /// Gets/sets the active state of the command buttons on all parameter fields.
        /// </summary>
        /// <value></value>
        public bool InActive
        {
            // Write-only: the same value is pushed to all three child settings, and there is no
            // getter.
            set
            {
                cmdIncubateTime.InActive = value ; 
                cmdIncubateTemp.InActive = value ;
                cmdIsHeated.InActive = value ;
            }
        }

        #endregion

        #region Private and Internal methods

        private void CreateControls ()
	     {

            // **** Incubation time
            string incubationTime	= "Time";
            string timeUnit			= "min."	;
            UIManager UI = UIManager.Instance();
            // Limits are in minutes, from 0.1 to 120 in 0.1 steps; the default 60 / 2 is 30
            // minutes, which Update replaces with the protocol's value.
            cmdIncubateTime = new UIControls.NumberSettingControl( UI.NumPad, new Point ( settingsLeft, incubateTimeTop), incubationTime, timeUnit );
            cmdIncubateTime.EditedAction    += new UIControls.SettingControl.EditedEventHandler(cmdIncubateTime_Action);
	        cmdIncubateTime.MinValue		= 0.1F;
            cmdIncubateTime.MaxValue		= 120F; 
	        cmdIncubateTime.StepValue		= 0.1F;
            cmdIncubateTime.CurrentValue	= 60.0F / 2;
 	        Controls.Add( cmdIncubateTime );
	        cmdIncubateTime.BringToFront();
            // ****  Incubation temperature
			string temp			= "Temperature(°C)";
			string tempUnit			= "" ;
            cmdIncubateTemp = new UIControls.NumberSettingControl(UI.NumPad, new Point(settingsLeft, incubateTempTop), temp, tempUnit);
            cmdIncubateTemp.EditedAction += new UIControls.SettingControl.EditedEventHandler(cmdIncubateTemp_Action);
			// The 5 to 45 range with 0.1 steps matches the text shown by cmdIncubateTemp_Action
			// for out-of-range entries, so the two must change together.
			cmdIncubateTemp.MinValue		= 5;
			cmdIncubateTemp.MaxValue		= 45;
			cmdIncubateTemp.StepValue		= 0.1F;
			cmdIncubateTemp.CurrentValue	= 25.50F; 
 			Controls.Add(cmdIncubateTemp);
	        cmdIncubateTemp.BringToFront();
            // **** Incubation Heating (ON/OFF)
            cmdIsHeated = new UIControls.PlainButton(new Point(settingsLeft, isHeatedBtnTop),
                "HeatNormal.png",
                "HeatDown.png", "", new EventHandler(cmdIsHeated_Action));
            // Non-momentary, so each press toggles State and leaves it latched; cmdIsHeated_Action
            // reads that State.
            cmdIsHeated.Momentary = false;
            cmdIsHeated.Notify = true;
            cmdIsHeated.PreLabel = "Temperature Control";
            cmdIsHeated.UseBackColor = true;                // Makes button groove transparent 
            Controls.Add(cmdIsHeated);                  
            cmdIsHeated.BringToFront();
	     }
        #endregion

        #region Reflect and Collect methods 
        // Final method for design of this Panel:
        // 
		public void Update (Protocol protocol)
		{
			Visible					        = true;
			// The protocol keeps time in seconds and the control shows minutes, so 1800 is shown
			// as 30.
			cmdIncubateTime.CurrentValue	= protocol.IncubateTime / 60F;
            cmdIncubateTemp.CurrentValue	= (float)protocol.IncubateTemp;
            // Activate heating btn:
            cmdIsHeated.State      = protocol.IsHeatedIncubation; ;
            // The temperature box is editable only while heating is on, the same rule
            // cmdIsHeated_Action applies on toggle.
            cmdIncubateTemp.Enabled = cmdIsHeated.State;
			// Runs last, so heating support decides visibility even though Visible was just set.
			UpdateDisplay();
		}

		public void UpdateDisplay ( )
		{
            // Setup possible futurer remote heating
            cmdIncubateTime.Visible = true;
            if (Instrument.IsHeatingSupported ())
            {
                cmdIncubateTemp.Visible = true;
                cmdIsHeated.Visible        = true;
            }
            else
            {
                cmdIncubateTemp.Visible = false;
                cmdIsHeated.Visible        = false;
            }
		}

        #endregion

        #region Event Handling

        private void cmdIncubateTime_Action( object sender, UIControls.SettingControl.LimitsEventArgs le )
		{
			UIManager UI = UIManager.Instance ();   
			//
            Protocol pr = UI.CurrentProtocol;
            // Converts minutes back to seconds: 30.0 becomes 1800. The 120-minute maximum gives
            // 7200, inside Int16 range. Convert.ToInt16 rounds to the nearest whole number, so 0.1
            // * 60 stores 6.
            pr.IncubateTime = System.Convert.ToInt16(cmdIncubateTime.CurrentValue * 60);
			// Unlike temperature, any range message for time is left to
			// UIManager.TimeLimitMessage.
			UI.TimeLimitMessage ( le );
		}
        private void cmdIsHeated_Action(object sender, System.EventArgs e)
        {
            UIManager UI = UIManager.Instance();
            Protocol pr = UI.CurrentProtocol;
            // Stores the latched toggle state in the current protocol, then gates the temperature
            // box the same way Update does.
            pr.IsHeatedIncubation = cmdIsHeated.State;
            // Activate or de-activate heating value box:
            cmdIncubateTemp.Enabled = cmdIsHeated.State;
        }	
		private void cmdIncubateTemp_Action( object sender, UIControls.SettingControl.LimitsEventArgs le ) 
		{
			UIManager UI = UIManager.Instance ();  
			Protocol pr = UI.CurrentProtocol ;
			// The value is stored first; when the edit was out of limits, the dialog shows both
			// the entered value and the one that replaced it.
			pr.IncubateTemp = cmdIncubateTemp.CurrentValue ;
            if (le.OutOfLimits)
                UI.MessageDialog("Temperature Error", string.Format("Changed {0} to {1} \r\n\r\nRange 5-45 °C, in steps of 0.1 °C", le.EditValue, le.ReplaceValue), System.Windows.Forms.MessageBoxIcon.Exclamation );   
		}
        #endregion

        #region System methods
       
        protected void IncubatePanel_MouseDown(object sender, MouseEventArgs e)
		{
			// The miss sound plays only when EndSleepMode returns false; a true result skips it.
			if(!UIControls.Sleep.EndSleepMode())
			{
				UIControls.Sounds sound = new UIControls.Sounds();
				sound.Miss(); // No sound for MouseDown when screen was Sleeping?
			}
		}

        #endregion
    }
}
