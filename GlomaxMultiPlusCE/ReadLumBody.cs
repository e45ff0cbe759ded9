/*
 * A panel control that edits the luminescence read settings of the current protocol: kinetics, the
 * left and right injectors, their integration times and plate selection. Each toggle or number
 * edit writes straight into UIManager's current protocol and then asks the parent ReadTabPanel to
 * redisplay or retotal. Update(protocol) rebuilds the whole layout from a protocol, deciding which
 * injector panels, integration settings and kinetics panel appear and which buttons are disabled.
 * InActive and ProtocolInActive gray out different sets of child controls.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Modulus
{
	public class ReadLumBody : Control
	{
		/// <summary>
		/// Layout offsets are in pixels relative to this control.
		/// </summary>
		const int integrationLeftX = 130;
		const int integrationTopY  = 60;

		const int panelWidth  = 520;
		const int panelHeight = 220;
		const int labelTop = 5;

		const int leftInjectorLeftX = 120;
		const int InjectorRightX    = 284;
		const int injectorTopY      = 0;

		const int kineticsLeft = 0;
		const int kineticsTop  = 210;

		const int setupBtnLeft = 5;
		const int setupBtnTop = 124;
		const int kineticBtnLeft =105;
		const int kineticBtnTop = 127;

		const int injectorLeftX    = 5;
		const int rightInjectorLeftX = 55;
		const int injectorsTopY    = 170;

		const int plateSelectionBodyLextX = 0;
		const int plateSelectionBodyTopY  = 5;

		UIControls.NumberSettingControl cmdLeftIntegration;
		UIControls.NumberSettingControl cmdRightIntegration;
		InjectorPanel leftInjectorPanel;
		InjectorPanel rightInjectorPanel;
		KineticsPanel kineticsPanel;
		UIControls.PlainButton cmdKinetics;
		UIControls.PlainButton cmdLeftInjector, cmdRightInjector;
		PlateSelectionPanel plateSelectionPanel;
		UIControls.PlainButton cmdSetupWizard;

		/// <summary>
		/// Read by UpdateSetupButton: the setup button shows only when this is true and the current
		/// protocol is Luminescence. A change takes effect at the next UpdateSetupButton or Update
		/// call.
		/// </summary>
		public bool setupEnabled;

		public KineticsPanel KineticsPanel 
		{ 
			get {return kineticsPanel;} 
		}


		/// <summary>
		/// The control adds itself to the parent before creating its children, so every child panel
		/// is placed in this control's coordinates.
		/// </summary>
		public ReadLumBody(Control parent, int left, int top)
		{
			parent.Controls.Add(this);
			Top = top;
			Left = left;
			Size = new Size(panelWidth, panelHeight);

			leftInjectorPanel  = new InjectorPanel(this, leftInjectorLeftX, injectorTopY, InjectorID.Left);
			rightInjectorPanel = new InjectorPanel(this, InjectorRightX,   injectorTopY, InjectorID.Right);
			kineticsPanel = new KineticsPanel(this, kineticsLeft, kineticsTop);

            cmdLeftIntegration = CreateIntegrationSetting(0);
            cmdRightIntegration = CreateIntegrationSetting(1);

			this.MouseDown += new MouseEventHandler(ReadLumBody_MouseDown);

			CreateKineticsButton();
			CreateSetupButton();
			CreateInjectorButtons();

			plateSelectionPanel = new PlateSelectionPanel(this, plateSelectionBodyLextX, plateSelectionBodyTopY);
		}

		private void CreateKineticsButton()
		{
			
			Point p = new Point(kineticBtnLeft, kineticBtnTop);
			cmdKinetics = new UIControls.PlainButton(p, "KineticsBtnNormal.png", "KineticsBtnDown.png", "", new EventHandler(cmdKinetics_Action));
			cmdKinetics.Momentary = false;
			cmdKinetics.Notify = true;
			Controls.Add(cmdKinetics);
			cmdKinetics.BringToFront();
		}

		/// <summary>
		/// The button is a latching toggle (Momentary false), so its State after the press is the
		/// new Kinetics setting. The parent must be a ReadTabPanel; otherwise the as cast yields
		/// null and the redisplay call throws.
		/// </summary>
		private void cmdKinetics_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			Protocol prot = ui.CurrentProtocol;
			prot.Kinetics = (sender as UIControls.TouchButton).State;
			(Parent as ReadTabPanel).DisplayProtocol(prot);
		}

		private void CreateSetupButton()
		{
			Point p = new Point(setupBtnLeft, setupBtnTop);
			cmdSetupWizard = new UIControls.PlainButton(p, "SetupBtnNormal.png", "SetupBtnDown.png", "Setup", new EventHandler(cmdSetupWizard_Action));
			cmdSetupWizard.Notify = true;
			cmdSetupWizard.DownTextColor = Color.Black;
			cmdSetupWizard.CenterLabelVert = true;
			cmdSetupWizard.CenterLabelHoriz = false;
			cmdSetupWizard.LabelLocation = new Point(28, 0);
			Controls.Add(cmdSetupWizard);
			cmdSetupWizard.BringToFront();
			// The button starts hidden; UpdateSetupButton decides its visibility.
			cmdSetupWizard.Visible = false;
		}

		private void cmdSetupWizard_Action(object sender, EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			ui.ShowSetupWizard(true);
		}


		private void CreateInjectorButtons()
		{
			Point p = new Point(injectorLeftX, injectorsTopY);
			cmdLeftInjector = new UIControls.PlainButton(p, "LeftInjectorNormal.png", "LeftInjectorDown.png", "", new EventHandler(cmdLeftInjector_Action));
			cmdLeftInjector.Momentary = false;
			cmdLeftInjector.Notify = true;
			Controls.Add(cmdLeftInjector);
			cmdLeftInjector.BringToFront();

			// The right button goes on the same row as the left one, moved right from x = 5 to x =
			// 55.
			p.X = rightInjectorLeftX;
			cmdRightInjector = new UIControls.PlainButton(p, "RightInjectorNormal.png", "RightInjectorDown.png", "", new EventHandler(cmdRightInjector_Action));
			cmdRightInjector.Momentary = false;
			cmdRightInjector.Notify = true;
			Controls.Add(cmdRightInjector);
			cmdRightInjector.BringToFront();
		}

		private void cmdLeftInjector_Action(object sender, EventArgs e)
		{
			SetInject(sender, InjectorID.Left);
		}

		private void cmdRightInjector_Action(object sender, EventArgs e)
		{
			SetInject(sender, InjectorID.Right);	
		}

		/// <summary>
		/// Shared by both injector buttons: the pressed button's latched State becomes that
		/// injector's on/off flag in the current protocol, then the parent redisplays the protocol.
		/// </summary>
		private void SetInject(object sender, InjectorID injector)
		{
			UIManager ui = UIManager.Instance();
			Protocol prot = ui.CurrentProtocol;
			prot.SetInject(injector, (sender as UIControls.TouchButton).State);
			(Parent as ReadTabPanel).DisplayProtocol(prot);
		}


        /// <summary>
        /// readIndex 0 gives the left setting at (130, 60) and 1 gives the right at (70, 60);
        /// Update later sets their SettingLocation. ButtonIndex keeps readIndex so the edit handler
        /// knows which read to store. The range is 0.1 to 10 seconds in steps of 0.1.
        /// </summary>
        private UIControls.NumberSettingControl CreateIntegrationSetting(int readIndex)
        {
            string label = "Integ.";
            string postLabel = "sec";

            Point p = new Point(integrationLeftX, integrationTopY);

            if (readIndex == 1)
            {
              p =  new Point(70, integrationTopY);
            }

            UIManager ui = UIManager.Instance();
            UIControls.NumberSettingControl cmdInt = new UIControls.NumberSettingControl(ui.NumPad, p, label, postLabel);
            cmdInt.EditedAction += new UIControls.SettingControl.EditedEventHandler(cmdIntegration_Action);
            this.Controls.Add(cmdInt);
            cmdInt.MinValue = 0.1f;
            cmdInt.MaxValue = 10;
            cmdInt.StepValue = 0.1f;
            cmdInt.ButtonIndex = readIndex;
            return cmdInt;
        }

        private void cmdIntegration_Action(object sender, UIControls.SettingControl.LimitsEventArgs le)
        {
            UIManager ui = UIManager.Instance();
            Protocol prot = ui.CurrentProtocol;
            // ButtonIndex is cast straight to InjectorID, so read indices 0 and 1 must match the
            // numeric values of the two injector IDs.
            int readIndex = ((UIControls.NumberSettingControl)sender).ButtonIndex;
            prot.SetIntegrationTime((InjectorID)readIndex, ((UIControls.NumberSettingControl)sender).CurrentValue);
            // The limit message receives the edit's limit arguments, and the parent recomputes
            // totals only after the value is stored.
            ui.IntegrationLimitMessage(le);
            (Parent as ReadTabPanel).UpdateTotals();
        }





		/// <summary>
		/// Grays out only the value controls and sub-panels; the kinetics and injector toggle
		/// buttons are handled by ProtocolInActive and the Disable methods.
		/// </summary>
		public bool InActive
		{ 
			set
			{
				cmdLeftIntegration.InActive  = value;
                cmdRightIntegration.InActive = value;
				leftInjectorPanel.InActive  = value;
				rightInjectorPanel.InActive = value;
				kineticsPanel.InActive = value;
				plateSelectionPanel.InActive = value;
			}
		}

        /// <summary>
        /// Order matters: the plate panel and the 24-column kinetics rule come first, then button
        /// states and disabling, then the per-injector layout, then kinetics, which can hide the
        /// integration settings just placed.
        /// </summary>
        public void Update(Protocol protocol)
        {
            plateSelectionPanel.UpdatePlateBtn(protocol);
            plateSelectionPanel.UpdatepFormatSelectionButton();
            plateSelectionPanel.UpdateScanningSettings(protocol);

            Visible = true;
            // A 24-column plate forces Kinetics off in the protocol itself, not only on screen.
            if (protocol.PlateColumns == 24)
                protocol.Kinetics = false;
            cmdKinetics.State = protocol.Kinetics;
            DisableKineticsSelection(protocol.MultiReadsPerWell || protocol.PlateColumns == 24 || Instrument.Busy);
            UpdateInjectorSettings(protocol);
            UIManager ui = UIManager.Instance();

            // Injector toggles are disabled for more than one run, a 384-well plate pad,
            // multi-read wells or a busy instrument.
            DisableInjectors(protocol.RunCount > 1 || ui.PlatePad.WellCount == 384 || protocol.MultiReadsPerWell || Instrument.Busy);

            bool leftActive, rightActive;
            if (protocol.GetInject(InjectorID.Left))
            {
                leftInjectorPanel.Update(protocol);
                leftInjectorPanel.Visible = true;
                cmdLeftIntegration.PostLabel = "sec"; 
                // The left integration setting goes under the left injector panel at x = panel
                // Left + 130 (for example, 120 + 130 = 250) and y five pixels below the panel.
                cmdLeftIntegration.SettingLocation = new Point(leftInjectorPanel.Left + integrationLeftX, leftInjectorPanel.Bottom + 5);
                cmdLeftIntegration.Visible = true;
                leftActive = true;
            }
            else
            {
                leftInjectorPanel.Visible = false;
                cmdLeftIntegration.Visible = false;
                leftActive = false;
            }

            if (protocol.GetInject(InjectorID.Right))
            {
                rightInjectorPanel.Update(protocol);
                rightInjectorPanel.Visible = true;

                if (!protocol.GetInject(InjectorID.Left))
                    cmdRightIntegration.PreLabel = "Integ.";     // Keep alignment same whether or not Left injector panel is visible.
                else
                    cmdRightIntegration.PreLabel = " ";

                // x = panel Left - 60 + 130, which is 70 pixels right of the right panel; with the
                // panel at 284, that gives 354.
                cmdRightIntegration.SettingLocation = new Point(rightInjectorPanel.Left - integrationTopY + integrationLeftX, rightInjectorPanel.Bottom + 5);
                cmdRightIntegration.Visible = true;
                rightActive = true;
            }
            else
            {
                rightInjectorPanel.Visible = false;
                cmdRightIntegration.Visible = false;
                rightActive = false;
            }

            // With no injector on, the left setting alone carries the single integration time and
            // moves to (280, 110).
            if (!leftActive && !rightActive)
            {
                cmdLeftIntegration.SettingLocation = new Point(280, 110);
                cmdLeftIntegration.Visible = true;
            }

            cmdLeftIntegration.CurrentValue = protocol.GetIntegrationTime(InjectorID.Left);
            cmdRightIntegration.CurrentValue = protocol.GetIntegrationTime(InjectorID.Right);

			// Kinetics replaces the integration settings with the kinetics panel and grows the
			// control to 210 + 90 = 300 pixels high; otherwise the height returns to 220.
			if (protocol.Kinetics == true)
			{
				cmdLeftIntegration.Visible = false;
				cmdRightIntegration.Visible = false;
				kineticsPanel.Update(protocol);
				kineticsPanel.Visible = true;
				Size = new Size(panelWidth, (kineticsTop + 90));
			}
			else
			{
				kineticsPanel.Visible = false;
				Size = new Size(panelWidth, panelHeight);
			}
            UpdateSetupButton();
			Invalidate();
		}

		public void UpdateTotals()
		{
			kineticsPanel.UpdateTotals();
		}

		private void DisableKineticsSelection(bool state)
		{
			cmdKinetics.InActive = state;
		}

		private void DisableInjectors(bool state)
		{
			cmdLeftInjector.InActive = state;
			cmdRightInjector.InActive = state;
		}

		/// <summary>
		/// Uses UIManager's current protocol rather than the one passed to Update.
		/// </summary>
		public void UpdateSetupButton()
		{
			UIManager uiMgr = UIManager.Instance();
			Protocol protocol = uiMgr.CurrentProtocol;

			if (setupEnabled && protocol.Type == OperationType.Luminescence)
				cmdSetupWizard.Visible = true;
			else
				cmdSetupWizard.Visible = false;

		}

		/// <summary>
		/// Keeps the latching toggle buttons in step with the protocol when it changes elsewhere.
		/// </summary>
		private void UpdateInjectorSettings(Protocol protocol)
		{
			cmdLeftInjector.State = protocol.GetInject(InjectorID.Left);
			cmdRightInjector.State = protocol.GetInject(InjectorID.Right);
		}

		/// <summary>
		/// Applies state to the toggle buttons and the plate panel, then forces the injector and
		/// kinetics buttons back to inactive for multi-read or 24-column protocols, even when state
		/// is false.
		/// </summary>
		public void ProtocolInActive(bool state)
		{
			cmdKinetics.InActive = state;
			cmdLeftInjector.InActive = state;
			cmdRightInjector.InActive = state;
			plateSelectionPanel.InActive = state;

			// Multi-read requires one injector but has separate panel for each read
			// Block later function that would active the injectors
			UIManager ui = UIManager.Instance();
			if (ui.CurrentProtocol.MultiReadsPerWell || ui.CurrentProtocol.PlateColumns == 24)
			{
				cmdLeftInjector.InActive = true;
				cmdRightInjector.InActive = true;
                cmdKinetics.InActive = true;
			}
		}

		/// <summary>
		/// Only taps on the body's own background reach this handler; when EndSleepMode returns
		/// false, a miss sound is played.
		/// </summary>
		private void ReadLumBody_MouseDown(object sender, MouseEventArgs e)
		{
			if (! UIControls.Sleep.EndSleepMode())
			{
				UIControls.Sounds sounds = new UIControls.Sounds();
				sounds.Miss();
			}
		}



	}
}
