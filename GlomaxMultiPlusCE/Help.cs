/*
 * Shows a borderless, full-screen help form with a scrolling list of topics on the left and the
 * chosen topic's heading and read-only body on the right. The constructor builds the controls in a
 * fixed order, because each one is placed relative to ones made before it. It then gives the
 * shared topics list, filled by HelpReader from gen_hlp.txt, to the list box. When the list box
 * reports a new selection, DisplayTopic copies that HelpTopic's Header and Body into the title and
 * text box. ShowKeyHelp selects the topic named after a Keys value and shows the form, and OK,
 * Return or Escape only hide it so the same instance can be shown again.
 */
namespace Modulus
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using UIControls;

    /// <summary>
    /// The help for user.
    /// </summary>
    public class Help : Form
    {
        // ids of help
        public enum Keys : int {ProtocolWizard, LumProtocol, FluoProtocol, AbsProtocol, FluOpticalKits, PlateSetUp, IntegrationTime, SaveProtocol, Repeat, 
            /// <summary>
            /// SelectKeyTopic matches each member by its name through ToString against the Key of
            /// the topics read from the help file, so the numeric values play no part, but a
            /// renamed member no longer finds its topic.
            /// </summary>
            AbsFilter, LumKinetic, SelectPlateFormat, PresetProtocol, UserProtocol, StartStopRun, InjectorCare, ChangeStoredProtocols, FluNotIn, LumNotIn, AbsNotIn,
            ErrorNoFilter, ErrorWrongFilter,    // error 
            PMTact, InjectorWizard, InjectorRetrieval, InjectorPrime, InjectorFlush, ResultsDisplay, Results, USBIcon, USBPort, Tools, Home};	
        
        private const int listBoxTop = 42;
        private const int listBoxWidth = 188;
        private const int padGap = 18;
        private const int scrollBtnHeight = 49;
		private const int bodyTextTop = 81;
		private const int okBtnSize = 55;
		private const int okBtnGap = 14;
		/// <summary>
		/// Fixed top of the up button. The body text box takes its height from it: 368 - 18 - 42 =
		/// 308 pixels.
		/// </summary>
		private const int upBtnTop = 368;
		
        private System.ComponentModel.IContainer components;
        private Color padColor = Color.FromArgb(228, 229, 146);
        private ScrollListBox topicsListBox = new ScrollListBox();
        private TextBox bodyText = new TextBox();
        private TouchLabel title = new TouchLabel();
        private TouchLabel topicListTitle = new TouchLabel();
        private TouchLabel topicTitle = new TouchLabel();
        private PlainButton cmdUp;
        private PlainButton cmdDown;
        private HelpReader helpReader = new HelpReader();
        /// <summary>
        /// Holds the HelpTopic entries read from the help file. The list box uses the same list as
        /// ItemsList, so a list box index is also an index into this list for DisplayTopic.
        /// </summary>
        private ArrayList topics = new ArrayList();
        private SkinPanel skinPanel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Help()
        {       
            // This sets a first ClientSize of 638x455, which is then replaced by the skin panel's
            // size before any control is placed.
            InitializeComponent();

           	skinPanel = new SkinPanel(this, "HelpPadNormal.png", "");
            // The form's size must be final before the Create calls run, since they place controls
            // from this.Right and this.Bottom.
            this.ClientSize = skinPanel.Size;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(0, 0);
            
            //Controls
            CreateTopicsList(); // Left hand Column with scroll list box in it.
            // This order is needed. The buttons are placed from the list box's Right, the body
            // text from cmdUp.Top, and the topic title from the body text's position and width, so
            // moving a call earlier leaves it reading a null or unplaced control.
            CreateButtons(); // up / down buttons in between.
            CreateOKButton();
            CreateTopicListTitle();
            CreateBodyText();
            CreateTopicTitle();
            
            // reads
            helpReader.ReadFile(topics, "gen_hlp.txt");
            // The selection is shown only after ItemsList is set, so it refers to loaded topics.
            topicsListBox.ItemsList = topics;
            topicsListBox.ListBoxItemMax = 26;
            topicsListBox.ShowSelectedItem();

            // The key handler is attached to the list box only, which is why the other handlers
            // move focus back to it.
            topicsListBox.KeyDown += new KeyEventHandler(topicsListBox_KeyDown);
        }

        private void topicsListBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Every key is marked handled here, including ones that none of the branches below act
            // on.
            e.Handled = true;

            if (e.KeyCode == System.Windows.Forms.Keys.Return || e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                // Return and Escape both act like the OK button and hide the form.
                cmdOK_Action(null, null);
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Up)
            {
                // The arrow keys go through the same handlers as the on-screen up and down
                // buttons.
                cmdUp_Action(null, null);
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Down)
            {
               cmdDown_Action(null, null);
            }
        }

        private void CreateTitle() // Help
        {
            title.Text = "Help";
            title.Font = new Font("Tahoma", 18, FontStyle.Regular);
            title.ForeColor = Color.White;
            title.BackColor = padColor;
            title.Size = new Size(59, 30);
            title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            title.Location = new Point((this.Width - title.Width)/2, 8); // center in dialog
            this.Controls.Add(title);
            title.BringToFront();
        }

        private void CreateTopicListTitle()
        {
             topicListTitle.Text = "Help Topics";
            topicListTitle.Font = new Font("Tahoma", 14, FontStyle.Regular);
            topicListTitle.ForeColor = Color.Black;
            topicListTitle.BackColor = padColor;
            topicListTitle.Size = new Size(120, 30);
            topicListTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // Centres the label horizontally over the list box and sits it directly above the
            // list's top edge.
            topicListTitle.Location = new Point(topicsListBox.Left + (topicsListBox.Width - topicListTitle.Width)/2, topicsListBox.Top - topicListTitle.Height); // center above topics
            this.Controls.Add(topicListTitle);
            topicListTitle.BringToFront();
        }
        
        private void CreateTopicsList() 
        {
            topicsListBox.Location = new Point(padGap, listBoxTop);
            // With the form at (0,0), Bottom equals its height, so a 455-pixel form gives a list
            // 455 - 18 - 42 = 395 pixels tall, leaving an 18-pixel margin below.
            topicsListBox.Size = new Size(listBoxWidth, this.Bottom - padGap - listBoxTop);
            topicsListBox.Font = new Font("Tahoma", 10, FontStyle.Regular);
            this.Controls.Add(topicsListBox);
            topicsListBox.BringToFront();
            topicsListBox.SelectedIndexChanged += new EventHandler(topicsListBox_SelectedIndexChanged);
        }

        private void topicsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list box's own index is synced first so that ItemsListIndex, used as the index
            // into topics, is current.
            topicsListBox.UpdateItemsListIndex();
            DisplayTopic(topicsListBox.ItemsListIndex);
        }

        private void SelectKeyTopic(Keys key)
        {
            // If no topic's Key matches the enum name, index stays 0 and the first topic is
            // selected. On duplicate keys the first match wins.
            int index = 0;
            foreach (HelpTopic topic in topics)
            {
                if (topic.Key == key.ToString())
                {
                    index = topics.IndexOf(topic);
                    break;
                }
            }
            topicsListBox.ItemsListIndex = index;
            topicsListBox.ShowSelectedItem();
        }

        private void CreateBodyText()
        {
            bodyText.Location = new Point(topicsListBox.Right + padGap, topicsListBox.Top);
            bodyText.Multiline = true;
            // The left edge is the list's Right (18 + 188 = 206) plus 18, which gives 224. The box
            // runs to 18 pixels short of the form's right edge and stops 18 pixels above the up
            // button.
            bodyText.Size= new Size(this.Right - padGap - bodyText.Left, cmdUp.Top - padGap - bodyText.Top);
            bodyText.Font = new Font("Tahoma", 14, FontStyle.Regular);
            this.Controls.Add(bodyText);
            bodyText.BringToFront();
            bodyText.ReadOnly = true;
            bodyText.BackColor = topicsListBox.BackColor;
            bodyText.MouseDown += new MouseEventHandler(bodyText_MouseDown);
        }

        private void bodyText_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A press on the body text plays the miss sound when Sleep.EndSleepMode() returns
            // false.
            if (!Sleep.EndSleepMode())
            {
                Sounds miss = new Sounds();
                miss.Miss();
            }
            // Focus goes back to the list box so the arrow, Return and Escape keys keep reaching
            // its KeyDown handler.
            topicsListBox.Focus();
        }

        private void CreateTopicTitle()
        {
            // DisplayTopic overwrites this text whenever a topic is displayed.
            topicTitle.Text = "Injector Priming";
            topicTitle.Font = new Font("Tahoma", 14, FontStyle.Regular);
            topicTitle.ForeColor = Color.Black;
            topicTitle.BackColor = padColor;
            topicTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            topicTitle.Size = new Size(bodyText.Width, 30);
            topicTitle.Location = new Point(bodyText.Left, bodyText.Top - topicTitle.Height); // just above topicbody
            this.Controls.Add(topicTitle);
            topicTitle.BringToFront();
        }

        private void CreateOKButton()
        {
			// Places a 55-pixel button 14 pixels in from the bottom-right corner. For a
			// 640-pixel-wide form, x = 640 - 55 - 14 = 571.
			Point location = new Point(this.Right - okBtnSize - okBtnGap, this.Bottom - okBtnSize - okBtnGap);
			PlainButton okBtn = new PlainButton(location, "OKHelpBtnNormal.png", "OKHelpBtnDown.png", "", new EventHandler(cmdOK_Action));
            // Unlike the other controls, the OK button is added to the skin panel rather than
            // directly to the form.
            skinPanel.Controls.Add(okBtn);
            okBtn.BringToFront();
        }

        private void CreateButtons()
        {
            // The up button starts 18 pixels right of the list at the fixed upBtnTop, and the down
            // button is stacked directly beneath it.
            Point location = new Point(topicsListBox.Right + padGap, upBtnTop); 
			cmdUp = CreateButton("HelpUpBtnNormal.png", "HelpUpBtnDown.png", location, new EventHandler(cmdUp_Action));
			location = new Point(cmdUp.Left, cmdUp.Bottom);
			cmdDown = CreateButton("HelpDnBtnNormal.png", "HelpDnBtnDown.png", location, new EventHandler(cmdDown_Action));
        }
        
        private PlainButton CreateButton(string normalArt, string downArt, Point location, EventHandler action)
        {
            PlainButton button = new PlainButton(location, normalArt, downArt, "", action);
            this.Controls.Add(button);
            button.BringToFront();
            // The buttons act on release and have Repeat turned on.
            button.Activation = TouchButton.ActivationState.OnRelease;
            button.Repeat = true;
           return button;
        }

        private void cmdOK_Action(Object sender, EventArgs e)
        {
            // The form is hidden, not closed or disposed, so ShowKeyHelp can show it again without
            // rereading the help file.
            this.Visible = false;
        }

        private void DisplayTopic(int index) // strings in list
        {
            // The cast assumes every entry in topics is a HelpTopic. An index outside the list
            // throws.
            HelpTopic openTopic = (HelpTopic) topics[index];
            topicTitle.Text = openTopic.Header;
            bodyText.Text = openTopic.Body;
        }

        protected void cmdUp_Action(Object sender, EventArgs e)
        {
            topicsListBox.MoveSelection(-1);
        }
        
        protected void cmdDown_Action(Object sender, EventArgs e)
        {
            topicsListBox.MoveSelection(1);
        }
        
        /// <summary>
        /// Show the help.
        /// </summary>
        /// <param name="key">Key to the item to be displayed into main panel.</param>
        public void ShowKeyHelp(Keys key) // according to which screen is up
        {
            // The topic is selected before the form becomes visible, so it opens already showing
            // the requested entry.
            SelectKeyTopic(key);
            this.Visible = true;
            this.BringToFront();
            // Focus goes to the list box so keyboard navigation works at once.
            topicsListBox.Focus();
        }
        
        /// <summary>
        /// Clean up.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Help";
            this.Text = "Help";
            this.ResumeLayout(false);
        }
    }
}
