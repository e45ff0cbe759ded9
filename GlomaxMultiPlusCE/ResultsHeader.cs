/*
 * Draws a 640x47 header strip for a results view, and gives it buttons to step to the previous or
 * next result, make a flash copy, and pick a results file. It works closely with its parent, which
 * it casts to ResultsTabPanel for navigation, the flash-copy handler, the run index and the
 * running protocol, so the parent must be of that type. A caller sets Protocol, and OnPaint draws
 * the protocol's label, read date and any error from the top-level fields or from the selected
 * multiplex entry. ActivateButtons enables or disables the navigation buttons from the current
 * result index and the file count.
 */
namespace Modulus
{
	using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Beltetro.LLC.Client;
    using UIControls;

    /// <summary>
    /// The Results nav/display panel that is contained within the Results Tab Panel.
    /// </summary>
    public class ResultsHeader : Panel
    {
        private const int btnTop = 2;
        private const int flashBtnLeft = 407;
        private const int nextBtnLeft = 519;
        private const int prevBtnLeft = 471;
        private const int listBtnLeft = 568;
        private const int nameLeft = 1;
        private const int dateLeft = 6;
        private const int errIconLeft = 238;
        private const int errIconTop = 25;
        private const int errorLeft = 262;
        private const int errorTop = 25;
        private const int dateTop = 28;

        private Font labelFont = new Font("Tahoma", 16, FontStyle.Regular);
        private Brush labelBrush = new SolidBrush(Color.White);
        private Font dateFont = new Font("Tahoma", 9, FontStyle.Regular);
        private Brush dateBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// The strip uses this grey when the shown run's result is 0 and the red tone below
        /// otherwise. OnPaint switches between them.
        /// </summary>
        private Color stdBackColor = Color.FromArgb(149, 149, 149);
        private Color errBackColor = Color.FromArgb(233, 125, 125);		
        private Bitmap errorIcon;
        private PlainButton cmdFlashCopy;
        private PlainButton cmdPrevResults;
        private PlainButton cmdNextResults;
        private SettingControl cmdListResults;
        /// <summary>
        /// When null, OnPaint draws nothing, which leaves only the background and buttons.
        /// </summary>
        private Protocol protocol;

        /// <summary>
        /// This sets the header to the current protocol.
        /// </summary>
        public Protocol Protocol
        {
            // The setter only stores the protocol and does not repaint, so the new header appears
            // on the next paint.
            set{ protocol = value; }
        }

        /// <summary>
        /// This constructor instantiates a Results Header and places it into the specified parent.
        /// </summary>
        /// <param name="parent">The Results Tab contained </param>
        public ResultsHeader(Control parent, int left, int top)
        {
            UIManager uiManager = UIManager.Instance();

            // Parent is set before the buttons are made because the flash-copy button's handler is
            // taken from Parent cast to ResultsTabPanel, which throws for any other parent type.
            this.Parent = parent;
            this.Location = new Point(left, top);
            this.Size = new Size(640, 47);
            this.BackColor = stdBackColor;

            Point location = new Point(prevBtnLeft, btnTop);
            cmdPrevResults = CreatePlainButton("PrevResultNormal.png",  "PrevResultDown.png",  "PrevResultInactive.png", location, new EventHandler(cmdPrevResults_Action));
            
            location = new Point(nextBtnLeft, btnTop);
            cmdNextResults = CreatePlainButton("NextResultNormal.png",  "NextResultDown.png",  "NextResultInactive.png", location, new EventHandler(cmdNextResults_Action));

            location = new Point(flashBtnLeft, btnTop);
            cmdFlashCopy = CreatePlainButton("FlashBtnNormal.png",  "FlashBtnDown.png",  "", location, new EventHandler(((ResultsTabPanel)Parent).cmdFlashCopy_Action));

            location = new Point(listBtnLeft, btnTop);
            // The Files button opens the shared ResultsFilePad from UIManager. Its edit handler
            // reads the chosen file back from that same pad.
            cmdListResults = CreateButton(uiManager.ResultsFilePad,  "ListNormal.png",  "ListDown.png", location);
            cmdListResults.EditedAction +=new UIControls.SettingControl.EditedEventHandler(cmdListResults_Action);
            // CreateButton makes buttons momentary, and this one turns that back off.
            cmdListResults.Momentary = false;
            cmdListResults.UseBackColor = false;
            cmdListResults.Text = "Files";
            cmdListResults.DownTextColor = Color.Black;
            cmdListResults.CenterLabelVert = true;
            cmdListResults.CenterLabelHoriz = true;

            errorIcon = new Bitmap(Resource.ResourceImage("SmallStop.png"));
            this.MouseDown +=new MouseEventHandler(ResultsHeader_MouseDown);

        }

        private PlainButton CreatePlainButton(string normalArt, string downArt, string inactiveArt, Point location, EventHandler action)
        {
            // Navigation buttons get an inactive image, which the InActive flag in ActivateButtons
            // switches to. The flash button passes an empty name for it.
            PlainButton button = new PlainButton(location, normalArt, downArt, inactiveArt, "", action);
            button.Activation = TouchButton.ActivationState.OnRelease;
            this.Controls.Add(button);
            button.BringToFront();

            return button;
        }

        private SettingControl CreateButton(EditPad pad , string normalArt, string downArt, Point location)
        {
            SettingControl button = new SettingControl(pad, location, "","", normalArt, downArt);
            button.Activation = TouchButton.ActivationState.OnPress;
            button.Momentary =  true;
            this.Controls.Add(button);
            button.BringToFront();

            return button;
        }

        /// <summary>
        /// Activates and toggles the results navigation button states.
        /// </summary>
        /// <param name="index">The index of the current result.</param>
        /// <param name="fileCount">A count of the number of results.</param>
        public void ActivateButtons(int index, int fileCount)
        {
            // Both buttons start enabled, and the checks below only disable them.
            cmdPrevResults.InActive = false;
            cmdNextResults.InActive = false;

            // An index of -1 stands for the running protocol rather than a saved file. There is
            // nothing before it, and Next stays usable only if at least one file exists.
            if (index == -1) //Current protocol, not file
            {     
                cmdPrevResults.InActive = true;
                if (fileCount < 1) cmdNextResults.InActive = true;
                return;
            }

            // in collection
            if (index == 0 && ((ResultsTabPanel)Parent).RunningProtocol == null) cmdPrevResults.InActive = true;
            // Next is disabled at the last file. For example, with 5 files, index 4 gives 5 - 4 =
            // 1, which is less than 2, so Next is disabled, while index 3 gives 2 and Next stays
            // enabled.
            if (fileCount - index < 2) cmdNextResults.InActive = true; 
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (protocol == null)   // a results panel made only to copy results shows none
                return;
            // The parent's run index picks which multiplex entry is shown. It is used only when
            // MultiplexProtocolList has entries, and the protocol's own fields are used otherwise.
            int runIndex = ((ResultsTabPanel)Parent).getRunIndex();
            int runResult;
            if (protocol.MultiplexProtocolList.Count == 0)
            {
                runResult = protocol.Result;
            }
            else
            {
                runResult = ((MultiplexProtocol)protocol.MultiplexProtocolList[runIndex]).result;
            }
 
            if (protocol != null) // label
            {
                string label;
                if (protocol.MultiplexProtocolList.Count == 0)
                {
                    // The label is written as Prefix:Label(Type) in white at the top left.
                    label = protocol.Prefix + ":" + protocol.Label + "(" + protocol.Type + ")";
                }
                else
                {
                     label = protocol.Prefix + ":" +((MultiplexProtocol)protocol.MultiplexProtocolList[runIndex]).label + "(" +((MultiplexProtocol)protocol.MultiplexProtocolList[runIndex]).operationType + ")";
                }
                e.Graphics.DrawString(label, labelFont, labelBrush, nameLeft, 0);
            }

            if (protocol != null) // dateRead
            {
                string date;
                // Any exception while building the date or drawing the error falls through to the
                // catch, which draws "No data read" in place of the date. The background colour is
                // then left unchanged.
                try
                {
                    if (protocol.MultiplexProtocolList.Count == 0)
                    {
                        date = protocol.DateRead.ToLongDateString() + " " + protocol.DateRead.ToShortTimeString();
                    }
                    else
                    {
                         date = ((MultiplexProtocol)protocol.MultiplexProtocolList[runIndex]).dateRead.ToLongDateString() + " " +((MultiplexProtocol)protocol.MultiplexProtocolList[runIndex]).dateRead.ToShortTimeString();
                    }
                    e.Graphics.DrawString(date, dateFont, dateBrush, dateLeft, dateTop);

                    // Any non-zero result draws the error message to the right of the date, plus
                    // the stop icon just before it.
                    if (runResult != 0)
                    {
                        e.Graphics.DrawString(ErrorMessage(runResult), dateFont, dateBrush, errorLeft, dateTop);
                        e.Graphics.DrawImage(errorIcon, errIconLeft, errIconTop);
                    }

                    if (runResult == 0) this.BackColor = stdBackColor;
                    else this.BackColor = errBackColor;
                }
                catch 
                {
                    string err = "No data read";
                    e.Graphics.DrawString(err, dateFont, dateBrush, dateLeft, dateTop);                        
                }
            }
        }

        private string ErrorMessage(int result)
        {
            // Results -1, -2 and -3 have fixed texts. Every other value is passed to
            // InstrumentErrorException, and its Message is used.
            if (result == -1) return "Unknown error";
            if (result == -2) return "Run stopped by user";
            if (result == -3) return "Different temp. than specified";
            InstrumentErrorException ex = new InstrumentErrorException(result);
            return ex.Message;
        }
        
        private void cmdPrevResults_Action(object sender, EventArgs e)
        {
            ((ResultsTabPanel)Parent).DisplayPreviousFile();
            // The parent changes which result is shown first, and then Refresh repaints the header
            // at once with that result's label and date.
            this.Refresh();
        }

        private void cmdNextResults_Action(object sender, EventArgs e)
        {
            ((ResultsTabPanel)Parent).DisplayNextFile();
            this.Refresh();
        }

        private void cmdListResults_Action(Object sender, SettingControl.LimitsEventArgs le)
        {
            UIManager uiManager = UIManager.Instance();

            // This reads the file chosen on the shared results file pad, which is the same pad
            // this button opened.
            string protocolFileName = uiManager.ResultsFilePad.SelectedProtocol;

            ((ResultsTabPanel)Parent).DisplayResult(protocolFileName);

            // After the parent displays the file, its name is also passed to
            // Instrument.CurrentStatus.AddProtocolFileName.
            Instrument.CurrentStatus.AddProtocolFileName = protocolFileName;
        }

        private void ResultsHeader_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A press on the strip plays the miss sound when Sleep.EndSleepMode() returns false.
            if (!Sleep.EndSleepMode())
            {
                Sounds miss = new Sounds();
                miss.Miss();
            }
        }

    }
}
