/*
 * Builds a momentary touch button for guide menus that shows one main label plus two smaller
 * sub-lines beside it. The constructor fixes the layout and artwork, makes the button fire on
 * release, and attaches the caller's handler to Action. OnPaint lets the base class draw the
 * button and main text, then draws the two sub-lines on top.
 */
using UIControls;

namespace Modulus {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class GuideSelector : TouchButton {
        private const int mainLabelTop = 15;
        private const int subLabelTop = 5;
        private const int subLabelLeft = 230;
        private string subText1;
        private string subText2;
        private Font smallFont = new Font("Tahoma", 12, FontStyle.Regular);
        private Brush black = new SolidBrush(Color.Black);

        public GuideSelector(string mainLabel, string subText1, string subText2, Point location,
                             EventHandler action) {
            this.subText1 = subText1;
            this.subText2 = subText2;

            CenterLabelHoriz = false;
            CenterLabelVert = true;
            LabelLocation = new Point(20, 0);
            PreLabel = "";
            PostLabel = "";
            Text = mainLabel;
            SettingLocation = location;
            Activation = ActivationState.OnRelease;
            Momentary = true;
            Notify = false;
            Art = new UIControls.TouchButtonArt("WizMainNormal.png", "WizMainDown.png");

            Action += new EventHandler(action);
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            // Add sub label.
            if (Pressed) {
                // The sub-lines use the base class's pressed or unpressed label brush, so they
                // change color with the main label. The second line sits 18 pixels below the
                // first, at y 5 and 23.
                e.Graphics.DrawString(subText1, smallFont, mLabelDown, subLabelLeft, subLabelTop);
                e.Graphics.DrawString(subText2, smallFont, mLabelDown, subLabelLeft, subLabelTop + 18);
            } else {
                e.Graphics.DrawString(subText1, smallFont, mLabelUp, subLabelLeft, subLabelTop);
                e.Graphics.DrawString(subText2, smallFont, mLabelUp, subLabelLeft, subLabelTop + 18);
            }
        }
    }
}
