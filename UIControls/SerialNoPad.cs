/*
 * Builds a read-only pad that lists identification values for the instrument's parts. Each entry
 * is a grey name label on the left and a white value label on the right, stacked 24 pixels apart
 * starting at y = 26. Callers fill the public value labels and can blank them all with ClearAll.
 * Closing the pad raises ClosedAction first, so listeners can still read or update it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
    public class SerialNoPad : EditPad
    {
        //constant definitions
        private const int textTop = 26;
        private const int nameLeft = 20;
        private const int nameWidth = 140;
        private const int entryHeight = 21;
        private const int entryOffset = 24;
        private const int valueLeft = 165;
        private const int valueWidth = 290;

        /// <summary>
        /// The next free row's top, which is advanced only by AddValue.
        /// </summary>
        private int currentTextTop = textTop;

        public Label ModulusValue;
        public Label UIValue;
        public Label LLCValue;
        public Label FWValue;
        public Label FPGAValue;
        public Label NVRAMValue;
        public Label LumValue;
        public Label FluoValue;
        public Label FilterValue;
        public Label AbsValue;

        private Font nameFont = new Font("Tahoma", 9, FontStyle.Bold);
        private Font valueFont = new Font("Tahoma", 9, FontStyle.Regular);

        #region Constructors

        public SerialNoPad()
        {
            Initialize("SerialNoPadNormal.png", "", true);

            // Each AddLabel must come before its AddValue. The name label uses the current row,
            // and AddValue then moves down; for example, the first pair sits at y = 26, the second
            // at 50 and the tenth at 242.
            AddLabel("GloMax® Multi+", ContentAlignment.TopLeft);
            ModulusValue = AddValue();

            AddLabel("User Interface", ContentAlignment.TopLeft);
            UIValue = AddValue();

            AddLabel("Controller (LLC)", ContentAlignment.TopLeft);
            LLCValue = AddValue();

            AddLabel("Firmware", ContentAlignment.TopRight);
            FWValue = AddValue();

            AddLabel("FPGA", ContentAlignment.TopRight);
            FPGAValue = AddValue();

            AddLabel("NVRAM", ContentAlignment.TopRight);
            NVRAMValue = AddValue();

            AddLabel("PMT Luminometer", ContentAlignment.TopLeft);
            LumValue = AddValue();

            AddLabel("Fluorometer", ContentAlignment.TopLeft);
            FluoValue = AddValue();

            AddLabel("Optical Kit", ContentAlignment.TopRight);
            FilterValue = AddValue();

            AddLabel("Absorbance", ContentAlignment.TopLeft);
            AbsValue = AddValue();
        }
        #endregion


        /// <summary>
        /// Creates one value label on the current row and returns it so the caller can keep it.
        /// This is the only step that advances currentTextTop.
        /// </summary>
        private Label AddValue()
        {
            Label label = new Label();

            label.Location = new Point(valueLeft, currentTextTop);
            label.Size = new Size(valueWidth, entryHeight);
            label.Font = valueFont;
            label.Text = "";
            label.ForeColor = Color.Black;
            label.BackColor = Color.White;
            Controls.Add(label);
            label.BringToFront();

            currentTextTop += entryOffset;
            return label;
        }

        /// <summary>
        /// Creates a name label on the current row without moving to the next one. The returned
        /// label is not kept by the constructor.
        /// </summary>
        private Label AddLabel(string text, ContentAlignment align)
        {
            Label label = new Label();

            label.Location = new Point(nameLeft, currentTextTop);
            label.Size = new Size(nameWidth, entryHeight);
            label.Font = nameFont;
            label.Text = text;
            label.TextAlign = align;
            label.ForeColor = Color.White;
            label.BackColor = Color.FromArgb(112, 133, 149);
            Controls.Add(label);
            label.BringToFront();

            return label;
        }


        // Pop-Up Dialog Closed Event
        private EventHandler closedAction;

        /// <summary>
        /// The add and remove accessors wrap the private delegate so only this class can raise the
        /// event.
        /// </summary>
        public event EventHandler ClosedAction
        {
            add
            {
                closedAction += value;
            }

            remove
            {
                closedAction -= value;
            }
        }


        public override void Close()
        {
            if (closedAction != null)
                // Event must be invoked before dialog goes away.
                closedAction(this, null);

            base.Close();
        }


        /// <summary>
        /// Blanks all ten value labels but leaves the name labels unchanged.
        /// </summary>
        public void ClearAll()
        {
            ModulusValue.Text = "";
            UIValue.Text = "";
            LLCValue.Text = "";
            FWValue.Text = "";
            FPGAValue.Text = "";
            NVRAMValue.Text = "";
            LumValue.Text = "";
            FluoValue.Text = "";
            FilterValue.Text = "";
            AbsValue.Text = "";
        }


    }
}
