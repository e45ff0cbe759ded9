/*
 * Drives the touch-screen pads, setting controls, dialogs and sound queue end to end through
 * UiHelper. Each test builds controls on the shared UI thread inside Run, opens a pad by touching
 * its setting control, then presses keys or buttons with simulated mouse down and up at computed
 * points. Private parts, such as a pad's skin panel, a dialog's key pad or a pad's radio buttons,
 * are reached by reflection through UiHelper.Call and UiHelper.Field. A pad's OK button is found
 * as the PlainButton with empty text in its skin. The assertions then read the values the setting
 * controls and pads hold once the pad has closed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class UIControlsTests
    {
        /// <summary>
        /// Reads the SkinPanel property by calling its getter through reflection on the UI thread.
        /// A pad's keys are located by coordinates relative to this panel, and its OK button is
        /// searched for among the panel's children.
        /// </summary>
        private static Control SkinOf(EditPad pad)
        {
            return (Control)UiHelper.Run(delegate { return UiHelper.Call(pad, "get_SkinPanel"); });
        }

        private static void TouchKey(Control skin, int column, int line, int width, int height, int left, int top)
        {
            UiHelper.Touch(skin, left + column * width + width / 2, top + line * height + height / 2);
        }

        [Fact]
        public void NumPadAndKeyPadTypeIntoSettings()
        {
            // These are declared outside the delegates so that the controls built on the UI thread
            // can be used by the touches that follow.
            NumPad numPad = null;
            NumberSettingControl number = null;
            SettingControl.LimitsEventArgs limits = null;
            UiHelper.Run(delegate
            {
                numPad = new NumPad();
                numPad.SetParent(UiHelper.Host);
                number = new NumberSettingControl(numPad, new Point(10, 10), "Integ.", "sec");
                // The limits are 0.1 to 10 with a 0.1 step; MaxValue and StepValue are changed
                // again before the third edit.
                number.MinValue = 0.1f;
                number.MaxValue = 10;
                number.StepValue = 0.1f;
                // The handler keeps the last event arguments, so each assertion on limits sees the
                // edit that has just finished.
                number.EditedAction += delegate(object s, SettingControl.LimitsEventArgs le) { limits = le; };
                UiHelper.Host.Controls.Add(number);
            });
            // Touching the setting control opens the number pad, and the next assertion checks
            // that the pad is visible before any key is pressed.
            UiHelper.Touch(number);
            Assert.True(UiHelper.Run(delegate { return numPad.Visible; }));
            Control skin = SkinOf(numPad);
            TouchKey(skin, 0, 2, 55, 49, 7, 11);    // 1
            TouchKey(skin, 1, 3, 55, 49, 7, 11);    // .
            TouchKey(skin, 1, 1, 55, 49, 7, 11);    // 5
            // Pressing the empty-text OK button commits the typed 1.5, which lies inside 0.1 to
            // 10, so the edit is not out of limits.
            UiHelper.Touch(UiHelper.Find<PlainButton>(skin, ""));      // OK
            Assert.Equal(1.5f, number.CurrentValue);
            Assert.False(limits.OutOfLimits);

            UiHelper.Touch(number);
            TouchKey(skin, 1, 2, 55, 49, 7, 11);    // 2
            TouchKey(skin, 1, 0, 55, 49, 7, 11);    // 8
            UiHelper.Touch(UiHelper.Find<PlainButton>(skin, ""));
            // Typing 28 exceeds MaxValue 10. The event reports the raw 28 as out of limits, while
            // the control keeps 10, the maximum.
            Assert.True(limits.OutOfLimits);
            Assert.Equal(28f, limits.EditValue);
            Assert.Equal(10f, number.CurrentValue);

            // With the maximum at 5 and a 0.25 step, typing .25 is expected to give exactly 0.25.
            UiHelper.Run(delegate { number.MaxValue = 5; number.StepValue = 0.25f; });     // one digit, two decimals
            UiHelper.Touch(number);
            TouchKey(skin, 1, 3, 55, 49, 7, 11);    // .
            TouchKey(skin, 1, 2, 55, 49, 7, 11);    // 2
            TouchKey(skin, 1, 1, 55, 49, 7, 11);    // 5
            UiHelper.Touch(UiHelper.Find<PlainButton>(skin, ""));
            Assert.Equal(0.25f, number.CurrentValue);

            EditDialog dialog = null;
            KeyPad keyPad = null;
            UiHelper.Run(delegate
            {
                // The dialog starts with the text Old. The expected result below holds none of it,
                // so the typing replaces the starting text rather than appending to it.
                dialog = new EditDialog();
                dialog.SetParent(UiHelper.Host);
                dialog.EditText = "Old";
                dialog.Show("Rename Protocol", "", DialogButtons.OKCancel, null);
                dialog.Editing = true;
                // The key pad is a private field of the dialog; after Show and Editing = true it
                // is expected to be visible.
                keyPad = (KeyPad)UiHelper.Field(dialog, "keyPad");
            });
            Assert.True(UiHelper.Run(delegate { return keyPad.Visible; }));
            skin = SkinOf(keyPad);
            // Caps works as a toggle. Only the A typed between its two touches is upper case, so
            // the b after it stays lower case.
            TouchKey(skin, 0, 3, 50, 48, 7, 11);    // caps
            TouchKey(skin, 0, 2, 50, 48, 7, 11);    // A
            TouchKey(skin, 0, 3, 50, 48, 7, 11);    // caps off
            TouchKey(skin, 5, 3, 50, 48, 7, 11);    // b
            TouchKey(skin, 10, 1, 50, 48, 7, 11);   // -
            TouchKey(skin, 0, 0, 50, 48, 7, 11);    // 1
            TouchKey(skin, 8, 3, 50, 48, 7, 11);    // .
            TouchKey(skin, 9, 2, 50, 48, 7, 11);    // ,
            TouchKey(skin, 9, 3, 50, 48, 7, 11);    // space
            TouchKey(skin, 2, 1, 50, 48, 7, 11);    // e
            // Back removes the e that was just typed, which leaves the seven characters Ab-1.,
            // followed by a space.
            TouchKey(skin, 10, 0, 50, 48, 7, 11);   // back
            Assert.Equal("Ab-1., ", dialog.EditText);
            TouchKey(skin, 10, 2, 50, 48, 7, 11);   // return closes the pad
            Assert.False(UiHelper.Run(delegate { return keyPad.Visible; }));
        }

        [Fact]
        public void DialogReportsThePressedButton()
        {
            // Each pair names a DialogButtons layout and the text of the button to press, and
            // expected holds the DialogResult for the same index. Close and the Single layout's
            // Cancel button both report Cancel, and in YesNoCancel the Yes button is pressed.
            string[][] layouts = {
                new string[] { "OK", "OK" }, new string[] { "OKCancel", "Cancel" }, new string[] { "Cancel", "Cancel" },
                new string[] { "YesNo", "No" }, new string[] { "YesNoCancel", "Yes" },
                new string[] { "Close", "Close" }, new string[] { "Single", "Cancel" } };
            DialogResult[] expected = { DialogResult.OK, DialogResult.Cancel, DialogResult.Cancel, DialogResult.No,
                DialogResult.Yes, DialogResult.Cancel, DialogResult.Cancel };
            for (int i = 0; i < layouts.Length; i++)
            {
                // Each layout gets a new dialog and counter, so the callback passed to Show must
                // run exactly once when the touched button closes the dialog.
                Dialog dialog = null;
                int closed = 0;
                // Enum.Parse turns the layout name into its DialogButtons value; a name that is
                // not in the enum would throw.
                DialogButtons buttons = (DialogButtons)Enum.Parse(typeof(DialogButtons), layouts[i][0]);
                UiHelper.Run(delegate
                {
                    dialog = new Dialog("DialogLarge.png");
                    dialog.SetParent(UiHelper.Host);
                    dialog.Show("Title", "Message", buttons, delegate { closed++; });
                });
                UiHelper.Touch(UiHelper.Find<PlainButton>(dialog, layouts[i][1]));
                Assert.Equal(expected[i], dialog.DialogResult);
                Assert.Equal(1, closed);
                Assert.False(dialog.Visible);
            }

            Dialog shown = null;
            UiHelper.Run(delegate
            {
                shown = new Dialog("DialogLarge.png");
                shown.SetParent(UiHelper.Host);
                shown.Show("Title", "Message", DialogButtons.OK, null);
                // The second Show changes the layout from OK to YesNo while the dialog is still
                // open.
                shown.Show("Title", "Message", DialogButtons.YesNo, null);
                // OnKeyPress is called directly through reflection on the UI thread, so no real
                // key event is needed.
                UiHelper.Call(shown, "OnKeyPress", new KeyPressEventArgs((char)Keys.Enter));
            });
            Assert.Equal(DialogResult.Yes, shown.DialogResult);     // Enter takes the buttons now shown
        }

        /// <summary>
        /// Opens a radio pad through a new SettingControl, touches the radio button at the given
        /// index in the pad's private radioBtns list, then presses OK. It asserts that the setting
        /// reported one edit and that the pad closed, and returns the pad's ActiveIndex so the
        /// caller can compare it with the index it touched.
        /// </summary>
        private static int ChooseRadio(RadioBtnPad pad, int index)
        {
            int edited = 0;
            SettingControl setting = UiHelper.Run(delegate
            {
                pad.SetParent(UiHelper.Host);
                SettingControl s = new SettingControl(pad, new Point(200, 10), "", "", "MediumEnumNormal.png", "MediumEnumDown.png");
                s.EditedAction += delegate { edited++; };
                UiHelper.Host.Controls.Add(s);
                return s;
            });
            UiHelper.Touch(setting);
            ArrayList radios = (ArrayList)UiHelper.Field(pad, "radioBtns");
            // The point (10, 10) is relative to the radio button, near its top-left corner.
            UiHelper.Touch((Control)radios[index], 10, 10);
            UiHelper.Touch(UiHelper.Find<PlainButton>(SkinOf(pad), ""));
            Assert.Equal(1, edited);
            Assert.False(pad.Visible);
            return pad.ActiveIndex;
        }

        [Fact]
        public void PadsReturnTheChosenValue()
        {
            EnumPad enumPad = null;
            EnumSettingControl wavelength = null;
            UiHelper.Run(delegate
            {
                enumPad = new EnumPad();
                enumPad.SetParent(UiHelper.Host);
                wavelength = new EnumSettingControl(enumPad, new Point(240, 100), "Wavelength", "nm");
                wavelength.ValueArray = new string[] { "450", "560", "600", "750" };
                wavelength.CurrentValueIndex = 0;
                UiHelper.Host.Controls.Add(wavelength);
            });
            UiHelper.Touch(wavelength);
            // An enum pad has no OK step: touching the TouchButton labelled 600 sets the value and
            // closes the pad.
            UiHelper.Touch(UiHelper.Find<TouchButton>(SkinOf(enumPad), "600"));
            Assert.Equal("600", wavelength.CurrentValue);
            Assert.False(enumPad.Visible);

            FilterPad filterPad = UiHelper.Run(delegate { return new FilterPad(); });
            // Index 2 of the filter pad is expected to be the green filter, whose full label
            // SelectedText returns.
            Assert.Equal(2, ChooseRadio(filterPad, 2));
            Assert.Equal("Green  (525 / 580-640)", filterPad.SelectedText());

            PlatePad platePad = null;
            SettingControl plateSetting = null;
            UiHelper.Run(delegate
            {
                platePad = new PlatePad();
                platePad.SetParent(UiHelper.Host);
                // The 24 hex digits hold 96 bits. The expected maps below read as one row of 12
                // wells per three digits, from row A down, with the first bit as column 1.
                platePad.WellMap = "000000000000000000000000";
                plateSetting = new SettingControl(platePad, new Point(10, 2), "", "", "PlateBtnNormal.png", "PlateBtnDown.png");
                UiHelper.Host.Controls.Add(plateSetting);
            });
            UiHelper.Touch(plateSetting);
            Control plate = (Control)UiHelper.Field(platePad, "selectionPlate");
            UiHelper.Touch(plate, 38 + 19, 37 + 18);          // well A1
            UiHelper.Touch(plate, 19, 2 * 37 + 18);           // row B
            UiHelper.Touch(plate, 12 * 38 + 19, 18);          // column 12
            // Reading the map: 801 is A1 plus A12 from the column touch, FFF is the whole of row
            // B, and each 001 is column 12 of rows C to H.
            Assert.Equal("801FFF001001001001001001", platePad.WellMap);
            UiHelper.Touch(plate, 19, 18);                    // the corner: all wells
            Assert.Equal("FFFFFFFFFFFFFFFFFFFFFFFF", platePad.WellMap);
            UiHelper.Touch(plate, 19, 18);                    // the corner again clears the full plate
            Assert.Equal("000000000000000000000000", platePad.WellMap);
            // A third corner touch on the empty plate fills it again, so the corner switches
            // between full and empty and returns a partly set plate to full.
            UiHelper.Touch(plate, 19, 18);
            Assert.Equal("FFFFFFFFFFFFFFFFFFFFFFFF", platePad.WellMap);
            // OK is again the empty-text PlainButton of the pad's skin; pressing it closes the
            // plate pad.
            UiHelper.Touch(UiHelper.Find<PlainButton>(SkinOf(platePad), ""));
            Assert.False(platePad.Visible);
        }

        [Fact]
        public void SoundsPlayAndSoundsOffSilences()
        {
            // soundQueue is a private static field, so GetValue takes null. The test reads it only
            // for its element count.
            ICollection queue = (ICollection)typeof(Sounds).GetField("soundQueue", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Sounds sounds = new Sounds();
            // With SoundsOff set, one Action call is expected to leave three entries queued after
            // a 300 ms pause.
            Sounds.SoundsOff = true;
            sounds.Action();
            Thread.Sleep(300);
            Assert.Equal(3, queue.Count);
            // Once sounds are on again, three more calls are made. The loop then polls up to 50
            // times at 100 ms, about 5 seconds, and stops as soon as the queue is empty.
            Sounds.SoundsOff = false;
            sounds.Hit();
            sounds.Miss();
            sounds.Warning();
            for (int i = 0; i < 50 && queue.Count > 0; i++)
                Thread.Sleep(100);
            Assert.Empty(queue);
        }
    }
}
