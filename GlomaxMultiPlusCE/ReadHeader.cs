#region File Description
//==============================================================================
// User interface
// Header with menu buttons
//==============================================================================
#endregion

#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

#endregion

namespace Modulus
{
    /// <summary>
    /// Creates a header bar with the protocol selection button.
    /// </summary>
    public class ReadHeader
    {
        private const int typeBtnWidth = 223;     // Protocol button width
        private const int typeBtnLeftX = 37;      // Left switch button left margin
        private const int protocolBtnLeft = 0;     // Protocol button left margin

        #region Data Members

        private SkinPanel skinPanel;
        private Control parent;     // Typically cosmetic panel control

        private ProtocolSettingControl cmdProtocol;
        #endregion Data Members

        #region Construction
        /// <summary>
        /// Class that displays the operation tabs
        /// </summary>
        public ReadHeader(Control parent, int left, int top)
        {
            this.parent = parent;

            // Buttons added to this panel get its background tiled behind them.
            skinPanel = new SkinPanel(parent, "ReadHeaderNormal.png",
                "ReadHeaderDown.png");      // Create a skin panel

            skinPanel.Location = new Point(left, top);

            CreateProtocolButton();
        }

        /// <summary>
        /// Create the protocol button on the forth of the header and add
        /// it to the skin panel so that the background image is automatically
        /// tiled with the control.
        /// </summary>
        private void CreateProtocolButton()
        {
            // The protocol button opens the shared FilePad. Its edited event fires once a protocol
            // has been chosen there.
            UIManager uim = UIManager.Instance();

            Point location = new Point(protocolBtnLeft, 0);
            cmdProtocol = new ProtocolSettingControl(uim.FilePad, location, "", "", 
                "ProtocolBtnNormal.png", "ProtocolBtnDown.png");
            cmdProtocol.EditedAction += new SettingControl.EditedEventHandler(cmdProtocol_Action);

            skinPanel.Controls.Add(cmdProtocol);
            cmdProtocol.BringToFront();
        }

        /// <summary>
        /// The protocol has been selected from the file page
        /// select the protocol and the operation mode from it
        /// </summary>
        private void cmdProtocol_Action(object sender, SettingControl.LimitsEventArgs le)
        {
            // Opens the protocol picked in the file pad and switches the operation mode to match
            // it.
            UIManager uim = UIManager.Instance();

            ProtocolInfo pi = new ProtocolInfo();

            // Load the selected item from  the file page
            pi.Name = uim.FilePad.SelectedProtocol;

            // The category must be set before OpenProtocol, because it selects whether the factory
            // folder or the user folder is read.
            if (uim.FilePad.Factory == true)
            {
                pi.Category = ProtocolCat.Factory;
            }
            else
            {
                pi.Category = ProtocolCat.User;
            }

            uim.OpenProtocol(pi);

            // Runs after the open so the type comes from the newly loaded protocol.
            uim.ProtocolChanged(uim.CurrentProtocol.Type);
        }

        /// <summary>
        /// Create a header button to add to the skin panel
        /// </summary>
        private TouchButton CreateButton(string label, int width)
        {
            TouchButton button = new TouchButton();

            button.Activation = TouchButton.ActivationState.OnPress;
            button.Size = new Size(width, skinPanel.Height);
            button.Text = label;
            button.Draw += new EventHandler(skinPanel.TouchButton_Draw);
            // add to the header's skinPanel (easier tiling)
            skinPanel.Controls.Add(button);

            return button;
        }
        
        #endregion Construction

        #region Properties

        /// <summary>
        /// Show or show enabled 
        /// </summary>
        public bool InActive
        {
            set
            {
                cmdProtocol.InActive = value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Update header for the specified operation type
        /// </summary>
        public void Update(Protocol protocol, bool listOpen)
        {
            cmdProtocol.Text = protocol.Label;
            // Pressed state mirrors whether the file list is open.
            cmdProtocol.State = listOpen;
        }


        #endregion Methods
    }
}
