/*
 * Builds a touch button with a text label from normal, pressed and optional inactive artwork. Each
 * constructor funnels into Initialize, which sets the button to fire on release, makes it
 * momentary and picks the label font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls {
    public class PlainButton : TouchButton {
        private Font labelFont = new Font("Tahoma",    // name
                                         14.0F,        // size
                                         FontStyle.Regular  // style
        );

        public Font LabelFont {
           get {
              return labelFont;
           }
           set {
              labelFont = value;
           }
        }

        public PlainButton(Point location, String normalArt, String downArt, String label, EventHandler action) {
            // The constructors without a font argument use the 14-point Tahoma in labelFont,
            // already set when the constructor body runs, and these two-art forms pass an empty
            // inactive-art name.
            Initialize(location, labelFont, normalArt, downArt, "", label, action);
        }
        public PlainButton(Point location, String normalArt, String downArt, String inactiveArt, String label, EventHandler action) {
            Initialize(location, labelFont, normalArt, downArt, inactiveArt, label, action);
        }
        public PlainButton(Point location, Font labelFont, String normalArt, String downArt, String label, EventHandler action) {
            Initialize(location, labelFont, normalArt, downArt, "", label, action);
        }
        void Initialize(Point location, Font labelFont, String normalArt, String downArt, String inactiveArt, String label, EventHandler action) {
            SettingLocation = location;
            Art = new TouchButtonArt(normalArt, downArt, inactiveArt);
            Activation = ActivationState.OnRelease;
            Momentary = true;
            // Only a label exactly equal to " Multiplex", leading space included, gets 10-point
            // bold Tahoma; every other label uses the font argument.
            if (label == " Multiplex")
            {
                SetFont(new System.Drawing.Font("Tahoma", 10, FontStyle.Bold));
            }
            else
            {
                SetFont(labelFont);
            }
            DownTextColor = Color.Black;
            Text = label;
            Notify = false;
            // The handler is added with +=, so it joins any handlers already on Action.
            Action += action;
        }
    }
}
