using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;
using log4net;
using log4net.Config;



namespace Modulus
{
	/// <summary>
	/// Summary description for ReadAbsBody.
	/// </summary>
	public class ReadAbsBody : Control
	{
        private const int wavelengthLeftX = 240;
        private const int wavelengthTopY = 100;
        private const int locOffset = 130;
        private const int panelWidth = 520;
        private const int panelHeight = 220;

        private const int plateSelectionBodyLextX = 0;
        private const int plateSelectionBodyTopY = 5;
        private const int labelTop = 5;

        private const int leftInjectorLeftX = 0;
        private const int injectorTopY = 10;

		private EnumSettingControl cmdLeftWavelength;
        private EnumSettingControl cmdRightWavelength;
		private PlainButton cmdWaves;

        /// <summary>
        /// Slots 0 to 3 are filled from the instrument filter list, and FilterIndex maps "A" and
        /// "B" to slots 4 and 5. Slots past the length of the instrument list stay empty strings.
        /// </summary>
        private string[] absorbanceFilters = new string[]{
            "",
            "",
            "",
            "",
            "A",
			"B"};

        private string[] waveCountArray = new string[]{"1", "2"};

        private PlateSelectionPanel plateSelectionPanel;
		
		public ReadAbsBody(Control parent, int left, int top)
		{
			// Connect this Control to the parent
			parent.Controls.Add(this);
			// Set top left variables
			Top = top;
			Left = left;
			// Set control size
			Size = new Size(panelWidth, panelHeight);

			// Index 0 is the left wavelength (Wavelength1) and index 1 the right (Wavelength2).
			// cmdWavelength_Action relies on this.
			cmdLeftWavelength = CreateWaveSetting(0);
			cmdRightWavelength = CreateWaveSetting(1);
    
			// touch the body of the control to provide
			// feedback for miss strikes
			MouseDown += new MouseEventHandler(ReadAbsBody_MouseDown);
            CreateFilters();
            CreateWavesButton();

            this.plateSelectionPanel = new PlateSelectionPanel(this, plateSelectionBodyLextX, plateSelectionBodyTopY);
        }

        /// <summary>
        /// Instantiate the wavelegnth buttons (2 waveling only)
        /// </summary>
        private void CreateWavesButton()
        {
            // x = 240 + 65 + 5 = 310, which places the toggle between the left setting at 240 and
            // the right setting at 370.
            System.Drawing.Point waveslocation = new Point(wavelengthLeftX + (locOffset / 2) + 5, 50);
            cmdWaves = new PlainButton(waveslocation, "Wave1.png", "Wave2.png", "", new System.EventHandler(cmdWaves_Action));
            cmdWaves.Momentary = false;
            cmdWaves.Notify = true;
            this.Controls.Add(cmdWaves);
            cmdWaves.BringToFront();
        }

        /// <summary>
        /// Turns the second wavelength on or off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdWaves_Action(object sender, System.EventArgs e)
        {
            UIManager ui = UIManager.Instance();
            Protocol protocol = ui.CurrentProtocol;

            // A pressed toggle means two wavelengths. The parent must be a ReadTabPanel, or the
            // cast below throws.
            if (((TouchButton)sender).State)
            {
                protocol.SetWavelengthCount(InjectorID.Left, 2);
            }
            else
            {
                protocol.SetWavelengthCount(InjectorID.Left, 1);
            }

            ((ReadTabPanel)Parent).DisplayProtocol(protocol);
        }

        /// <summary>
        /// copy the filter array to pass to the body
        /// this way the Instrument class is private
        /// </summary>
		private void CreateFilters()
		{
			string[] wavelengths = Instrument.GetFilterList();
	
			// Copies at most four filters, so extra instrument filters are never offered.
			for(int i=0; i < System.Math.Min(4, wavelengths.Length); i++)
			{
				absorbanceFilters[i] = wavelengths[i];
			}
		}

        /// <summary>
        /// when the plate is in the reader make the body inactive, a protocol cannot
        /// be changed while it is in the reader
        /// </summary>
        public bool InActive
        {
            set
            {
                // With multiple reads per well, the wavelength toggle stays inactive whatever
                // value is set.
                cmdLeftWavelength.InActive = value;
                cmdRightWavelength.InActive = value;
                // if the MultiReadsPerWell, then wavelength 2 cannot be changed
                if (!UIManager.Instance().CurrentProtocol.MultiReadsPerWell)
                {
                    cmdWaves.InActive = value;
                }
                else
                {
                    cmdWaves.InActive = true;
                }

                this.plateSelectionPanel.InActive = value;
            }
        }
        
        public void ProtocolInActive(bool state)
        {
            cmdWaves.InActive = state;
        }

		private EnumSettingControl CreateWaveSetting(int readIndex)
		{
			string topString = "Wavelength";
			string bottomString = "nm";
			// Index 0 is at x 240 and index 1 at x 370, 130 apart.
			Point loc = new Point(wavelengthLeftX + ((readIndex) * locOffset), wavelengthTopY);

			// Only the left setting shows the "Wavelength" caption above it.
			if(readIndex == 1)
			{
				topString = "";
			}

			UIManager ui = UIManager.Instance();
			EnumSettingControl esc = new EnumSettingControl(ui.EnumPad, loc, topString, bottomString);
			esc.ValueArray = absorbanceFilters;
			esc.ButtonIndex = readIndex;
			esc.EditedAction += new SettingControl.EditedEventHandler(cmdWavelength_Action);
			Controls.Add(esc);

			return esc;
		}

		private void cmdWavelength_Action(object sender, SettingControl.LimitsEventArgs le)
		{
			UIManager ui = UIManager.Instance();
			Protocol protocol = ui.CurrentProtocol;
			int index = ((SettingControl)sender).ButtonIndex;
			string wavelength = ((EnumSettingControl)sender).CurrentValue;

			if(index == 0)
			{
				protocol.SetWavelength1(InjectorID.Left, wavelength);
			}
			else
			{
				protocol.SetWavelength2(InjectorID.Left, wavelength);
			}

			//Update the display
			((ReadTabPanel)Parent).UpdateTotals();
		}

		/// <summary>
		/// update the chosen wavelength
		/// </summary>
		/// <param name="protocol"></param>
		public void Update(Protocol protocol)
		{
            this.plateSelectionPanel.UpdatePlateBtn(protocol);
            this.plateSelectionPanel.UpdatepFormatSelectionButton();
            this.plateSelectionPanel.UpdateScanningSettings(protocol);

            // The second wavelength is shown only when the protocol uses more than one wavelength.
            cmdWaves.State = protocol.GetWavelengthCount(InjectorID.Left) > 1 ? true : false;
            this.Visible = true;

            //Show the second wavelenght only if wavelentgh count is 2
            if (protocol.GetWavelengthCount(InjectorID.Left) > 1)
            {
                cmdRightWavelength.Visible = true;
            }
            else
            {
                cmdRightWavelength.Visible = false;
            }

            cmdLeftWavelength.CurrentValueIndex = FilterIndex(protocol, protocol.GetWavelength1(InjectorID.Left));
            cmdRightWavelength.CurrentValueIndex = FilterIndex(protocol, protocol.GetWavelength2(InjectorID.Left));

            // The wavelength count cannot be toggled during multiple reads per well or while the
            // instrument is busy.
            this.DisableWaveLengthSelection(protocol.MultiReadsPerWell || Instrument.Busy);
			//Refresh the area after change because of A and B filter selection
			Invalidate();
		}

        private void DisableWaveLengthSelection(bool state)
        {
            cmdWaves.InActive = state;
        }

		/// <summary>
		/// Maps a wavelength to its slot. "A" maps to 4 and "B" to 5. Anything else must parse as
		/// an integer or int.Parse throws.
		/// </summary>
		public int FilterIndex(Protocol protocol, string wavelength)
		{
			// if it is an echo filter, return the echo position
			if (wavelength == "A")
			{
				return 4;
			}
			if (wavelength == "B")
			{
				return 5;
			}

			// set ourselves up
			int delta = int.MaxValue;
			// For filters 450, 560, 600, 750 and a request of 590, the distances are 140, 30, 10,
			// 160. Distance grows at slot 3, so slot 2 (600) is returned. A request above every
			// filter returns 3.
			int reqInt = int.Parse(wavelength);

			// loop thru the protocol and check the wavelength
			// return as soon as a found value is found (as it's the closest match)
			for (int i = 0; i < 4; i++)
			{
				// get the wavelength at the index
				int tempInt = int.Parse(absorbanceFilters[i]);

				// exact value is found?
				if (tempInt == reqInt)
				{
					return i;
				}

				// calculate difference and return as soon as we have an upward difference
				int newDelta = System.Math.Abs(tempInt - reqInt);
				// Equal distances do not stop the scan, so a tie resolves to the later filter.
				if (newDelta > delta)
				{
					return i - 1;
				}

				delta = newDelta;
			}

			// found is the max
			return 3;
		}

		/// <summary>
		/// return to guide tab if touch is wasted...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReadAbsBody_MouseDown(object sender,  MouseEventArgs e)
		{
			// Plays the miss sound for a touch on an empty part of the panel, unless EndSleepMode
			// returns true.
			if(!Sleep.EndSleepMode())
			{
				Sounds sounds = new Sounds();
				sounds.Miss();
			}
		}
	}
}
