/*
 * Shows a fixed-size panel that paints instructions for adding and removing protocols in the
 * composer, and plays a miss sound when a touch on it does not end sleep mode.
 */
using System.Drawing;
using System.Windows.Forms;
using UIControls;
using log4net;
using log4net.Config;

namespace Modulus
{
    /// <summary>
    /// Panel to display the empty panel...
    /// </summary>
    public class EmptyPanel : Control
    {
        private const int panelWidth = 520;
        private const int panelHeight = 220;
        /// <summary>
        /// Created once per panel and reused on every paint.
        /// </summary>
        private Font messageFont = new Font("Tahoma", 10.0f, FontStyle.Bold);

        /// <summary>
        /// left and top place the panel within parent; its size is fixed at 520 by 220.
        /// </summary>
        public EmptyPanel(Control parent, int left, int top)
        {
            // Connect this Control to the parent
            parent.Controls.Add(this);
            // Set top left variables
            Top = top;
            Left = left;
            Size = new Size(panelWidth, panelHeight);
            this.Paint += new System.Windows.Forms.PaintEventHandler(EmptyPanel_Paint);
            MouseDown += new MouseEventHandler(EmptyPanel_MouseDown);
        }

        private void EmptyPanel_Paint(object sender, PaintEventArgs e)
        {
            // The embedded \n characters split the message into three lines, drawn from point (80,
            // 110) inside the panel.
            e.Graphics.DrawString("Drag and drop protocols from Protocol Options \nin the Protocol Composer. To remove protocols,\ndrag them outside the Protocol Composer.",
                messageFont,
                Brushes.Black,
                80,
                110);
        }

        private void EmptyPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (!Sleep.EndSleepMode())
            {
                Sounds sounds = new Sounds();
                sounds.Miss();
            }
        }
    }
}
