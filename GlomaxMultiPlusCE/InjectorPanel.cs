#region File Description
//==============================================================================
// Implements a panel for injector volume and delay settings
//==============================================================================
#endregion

using System.Windows.Forms;
using System.Drawing;
using System.Security.Cryptography;

using UIControls;

namespace Modulus
{
    /// <summary>
    /// Panel for the volume and delay settings of one injector.
    /// </summary>
    public class InjectorPanel : System.Windows.Forms.Control
    {
        public const int controlGap = 5;        // Gap between injector panels
        public const int settingLeft = 130;      // Left position of setting

        private const int panelWidth = 230;
        private const int panelHeight = 105;

        private InjectorID injectorID;          // Left or right
        private Label injectorName;             // Label identifying the injector
        private NumberSettingControl cmdVolume; // Volume setting
        private NumberSettingControl cmdDelay;  // Delay setting

        //==========================================================================
        public InjectorPanel(Control parent,  int left, int top, InjectorID injectorID)
        {
            parent.Controls.Add(this);

            this.injectorID = injectorID;

            Top = top;
            Left = left;
            Size = new Size(panelWidth, panelHeight);

            // The ID and Size must be set before this call, because the label text, its width and
            // the settings' left position all come from them.
            CreateControls();


            MouseDown += new MouseEventHandler(InjectorPanel_MouseDown);
        }


        /// <summary>
        /// Enable this panel
        /// </summary>
        public bool InActive
        {
            // Set-only; it reaches both settings but leaves the label unchanged.
            set
            {
                cmdVolume.InActive = value;
                cmdDelay.InActive = value;
            }
        }

        /// <summary>
        /// Set or get the ID associated to this panel
        /// </summary>
        public InjectorID InjectorID
        {
            get
            {
                return injectorID;
            }

            // Changing the ID here does not rename the label or move the settings, which were laid
            // out once at construction.
            set
            {
                this.injectorID = value;
            }
        }

        /// <summary>
        ///  Create the panel controls.
        /// </summary>
        private void CreateControls()
        {
            injectorName = new Label();
            injectorName.Size = new Size(Width, 25);
            injectorName.Location = new Point(0, 0);
            injectorName.Font = new Font("Tahoma", 14, FontStyle.Regular);
            injectorName.TextAlign = ContentAlignment.TopCenter;
            // The enum value is zero-based, so an ID with value 0 shows "Injector 1".
            injectorName.Text = "Injector " + ((int)injectorID + 1).ToString();

            string postLabel = "µl";
            string preLabel = "Volume";
            UIManager ui = UIManager.Instance();
            Point location = new Point(settingLeft, injectorName.Bottom);

            // The right injector's settings start at x = 70 instead of settingLeft (130).
            if (injectorID == InjectorID.Right)
            {
                location = new Point(70, injectorName.Bottom);
            }

            cmdVolume = new NumberSettingControl(ui.NumPad, location, preLabel, postLabel);
            cmdVolume.EditedAction += new SettingControl.EditedEventHandler(cmdVolume_Action);
            // Volume runs from 25 to 200 µl in steps of 5.
            cmdVolume.MinValue = 25;
            cmdVolume.MaxValue = 200;
            cmdVolume.StepValue = 5;

            preLabel = "Delay";
            postLabel = "Secs";
            // The delay sits one control height plus the 5-pixel gap below the volume setting.
            location.Y = cmdVolume.SettingLocation.Y + cmdVolume.Height + controlGap;
            cmdDelay = new NumberSettingControl(ui.NumPad, location, preLabel, postLabel);
            cmdDelay.EditedAction += new SettingControl.EditedEventHandler(cmdDelay_Action);
            // Delay runs from 0.5 to 1000 seconds in steps of 0.1.
            cmdDelay.MinValue = 0.5F;
            cmdDelay.MaxValue = 1000;
            cmdDelay.StepValue = 0.1F;


            Controls.Add(injectorName);
            Controls.Add(cmdVolume);
            Controls.Add(cmdDelay);
        }


        /// <summary>
        /// Update with current protocol values.
        /// </summary>
        /// <param name="protocol">Current protocol</param>
        public void Update(Protocol protocol)
        {
            cmdVolume.CurrentValue = protocol.GetVolume(injectorID);
            cmdDelay.CurrentValue = protocol.GetDelay(injectorID);
        }

        /// <summary>
        /// Inject volume has been edited to update the protocol
        /// </summary>
        private void cmdVolume_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            UIManager uim = UIManager.Instance();
            Protocol protocol = uim.CurrentProtocol;

            // The volume is stored as a whole number, so any fractional part is dropped.
            protocol.SetVolume(injectorID, (int)cmdVolume.CurrentValue);

            // The limit message is raised only after the edited value has been stored.
            uim.VolumeLimitMessage(le);

            // Parent must be a ReadLumBody, or this cast throws InvalidCastException when the
            // value is edited.
            ReadLumBody panel = (ReadLumBody)Parent;
            panel.UpdateTotals();                       // Update total volume
        }

        /// <summary>
        /// Inject delay has been edited to update the protocol
        /// </summary>
        private void cmdDelay_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            UIManager uim = UIManager.Instance();
            Protocol protocol = uim.CurrentProtocol;

            protocol.SetDelay(injectorID, cmdDelay.CurrentValue);

            uim.DelayLimitMessage(le);

            ReadLumBody panel = (ReadLumBody)Parent;
            panel.UpdateTotals();                       // Update total volume

        }
        /// <summary>
        /// If the sleep mode was active get out of it.
        /// </summary>
        protected void InjectorPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // A false result from EndSleepMode plays the miss sound; a true result is silent.
            if (Sleep.EndSleepMode() == false)
            {
                Sounds sounds = new Sounds();
                sounds.Miss();
            }
        }


    }
}
