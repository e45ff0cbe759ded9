/*
 * Main touch-screen form of the guide: it draws a banner and prompt and offers four selector
 * buttons, to prepare a protocol, select a protocol, open instrument control or open the manual.
 * The constructor fills the static Resources and the shared input pads before it builds the
 * RunWizard and SelectWizard, so anything those wizards read from these statics during
 * construction is already set. Both wizards are child controls of this form. F1 opens help for
 * whichever wizard is visible, and the prepare and select buttons refuse to start while a run is
 * starting or in progress.
 */
namespace Modulus
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Resources;
	using System.Windows.Forms;
	using UIControls;

	public class Guide : System.Windows.Forms.Form
	{
		#region main screen button layout
		public const int FooterHeight		= 60;
		public const int BannerHeight		= 76;

		public const int BannerTextTop		= 20;
		public const int BannerTextLeft		= 65;

		public const int RightBtnLoc		= 540;
		public const int MiddleBtnLoc		= 390;
		public const int LeftBtnLoc			= 290;
		public const int FooterBtnTop		= 432;

		/// <summary>
		/// The four main button tops are 61 pixels apart: 148, 209, 270, 331.
		/// </summary>
		private const int prepareBtnTop		= 148;
		private const int selectBtnTop		= 209;
		private const int instrCtrlBtnTop	= 270;
		private const int manualBtnTop		= 331;

		public const int MainBtnsLeft		= 89;

		private const int touchTextTop		= 85;
		private const int touchTextLeft		= 130;

		private const int platePadLeft		= 140;
		private const int platePadTop 		= 50;

		private const int protocolPadLeft	= 226;
		private const int protocolPadTop	= 82;
		#endregion

		#region Colors and Fonts

		public	static System.Drawing.Color	WizBackColor = Color.FromArgb(215, 232, 201);
		public	static System.Drawing.Color	WizHeaderColor = Color.FromArgb(189, 204, 177);
		public	static System.Drawing.Brush	FooterColor	 = new SolidBrush(WizHeaderColor);
		public	static System.Drawing.Brush	White	 = new SolidBrush(System.Drawing.Color.White);
		public	static System.Drawing.Brush	Black	 = new SolidBrush(System.Drawing.Color.Black);

		public	static System.Drawing.Font	BannerFont 	= new System.Drawing.Font("Tahoma", 16.0F, System.Drawing.FontStyle.Regular);
		public	static System.Drawing.Font	MediumFont 	= new System.Drawing.Font("Tahoma", 14, FontStyle.Regular);
		public	static System.Drawing.Font	SmallFont 	= new System.Drawing.Font("Tahoma", 10, FontStyle.Regular);
		#endregion
		#region instance variables
		/// <summary>
		/// Static string table, assigned in the constructor and read elsewhere through
		/// Guide.Resources; it is null until a Guide has been constructed.
		/// </summary>
		public  static ResourceManager  Resources;

		/// <summary>
		/// Shared pads created once per Guide construction; each is parented to this form so any
		/// page can show it.
		/// </summary>
		public	static NumPad	GuideNumPad;
		public	static EnumPad	GuideEnumPad;
		public	static PlatePad	GuidePlatePad;
		public	static KeyPad	GuideKeyPad;
		public	static ProtocolFilePad	GuideProtocolPad;

		private	Bitmap  bannerArt;

		private	GuideSelector	cmdPrepare;
		private	GuideSelector	cmdSelect;
		private	GuideSelector	cmdInstControl;
		private	GuideSelector	cmdManual;

		private RunWizard RunWizard;
		private Modulus.SelectProtocol.SelectWizard SelectWizard;

		#endregion

		public Guide()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Required to init the UI
			int width  = 640;
			int height = 480;

			// Replaces the 634 x 534 size set by InitializeComponent with the 640 x 480 screen
			// size.
			ClientSize	= new System.Drawing.Size(width, height);
			int offsetY = 24;
			int offsetX = 1;
			// Places the form's origin 1 pixel left of and 24 pixels above the screen origin.
			Location = new System.Drawing.Point(-offsetX, -offsetY);
			// Must run before the selectors and wizards below, because they read their text from
			// Resources.
			Resources = UIControls.Resource.stringResMan;
			bannerArt = new Bitmap(UIControls.Resource.ResourceImage("WizBanner.png"));

			// Initialize form
			BackColor = WizBackColor;

			cmdPrepare	= new GuideSelector(Resources.GetString("prepare"),
				Resources.GetString("prepareSub1"), Resources.GetString("prepareSub2"),
				new Point(MainBtnsLeft, prepareBtnTop),
				new System.EventHandler(this.cmdPrepare_Action));
			this.Controls.Add(cmdPrepare);

			cmdSelect	= new GuideSelector(Resources.GetString("select"),
				Resources.GetString("selectSub1"), Resources.GetString("selectSub2"),
				new Point(MainBtnsLeft, selectBtnTop),
				new System.EventHandler(this.cmdSelect_Action));
			this.Controls.Add(cmdSelect);

			cmdInstControl	= new GuideSelector(Resources.GetString("instCtrl"),
				Resources.GetString("instCtrlSub1"), Resources.GetString("instCtrlSub2"),
				new Point(MainBtnsLeft, instrCtrlBtnTop),
				new System.EventHandler(this.cmdInstCtrl_Action));
			this.Controls.Add(cmdInstControl);

			cmdManual	= new GuideSelector(Resources.GetString("manual"),
				Resources.GetString("manualSub1"), Resources.GetString("manualSub2"),
				new Point(MainBtnsLeft, manualBtnTop),
				new System.EventHandler(this.cmdManual_Action));
			this.Controls.Add(cmdManual);

			Guide.GuideNumPad = new NumPad("GuideNumPadNormal.png", "GuideNumPadDown.png", false);
			Guide.GuideNumPad.SetParent(this);

			Guide.GuideEnumPad = new EnumPad("GuideEnumPadNormal.png", "GuideEnumPadDown.png");
			Guide.GuideEnumPad.SetParent(this);

			Guide.GuidePlatePad = new PlatePad();
			Guide.GuidePlatePad.SetParent(this);

			Guide.GuidePlatePad.ScreenLocation = new Point(Guide.platePadLeft, Guide.platePadTop);

			Guide.GuideKeyPad = new UIControls.KeyPad();
			Guide.GuideKeyPad.SetParent(this);

			Guide.GuideProtocolPad = new ProtocolFilePad("GuideProtocolPadNormal.png", "GuideProtocolPadDown.png", false);
			Guide.GuideProtocolPad.SetParent(this);
			GuideProtocolPad.Location = new Point(Guide.protocolPadLeft, Guide.protocolPadTop);

			// The wizards are created after the pads and Resources so both are ready when they are
			// built; adding them to Controls makes them children of this form.
			RunWizard = new RunWizard(this);
			Controls.Add(RunWizard);

			SelectWizard = new Modulus.SelectProtocol.SelectWizard(this);
			Controls.Add(SelectWizard);

			// KeyPreview lets the form see F1 before the focused child control does.
			this.KeyPreview = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Guide_KeyDown);
		}

		#region handlers

		private void Guide_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F1)
			{
				// F1 is marked handled so no child control acts on it too.
				e.Handled = true;
				// RunWizard is checked first, so if both wizards were visible, only its help would
				// open.
				if (RunWizard.Visible)
				{
					this.RunWizard.cmdHelp_Action(null, null);
				}
				else if (SelectWizard.Visible)
				{
					this.SelectWizard.cmdHelp_Action(null, null);
				}
				else
				{
					this.cmdManual_Action(null, null);
				}
			}
		}
		private void cmdInstCtrl_Action(object sender, System.EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			// Shows the main form and hides this one, and only these two calls connect them.
			ui.ShowMainForm(true);
			this.Visible = false;
		}

		private void cmdPrepare_Action(object sender, System.EventArgs e)
		{
			RunState status = Instrument.Status.RunState;
			// Creating a protocol is refused while a run is starting or running; any other state
			// opens the RunWizard.
			if (status == RunState.StartingRun || status == RunState.Running)
			{
				UIManager.Instance().MessageDialog(
					"Instrument Busy",
					"Stop the run in progress before creating a new protocol.",
					MessageBoxIcon.Warning);
			}
			else
			{
				this.RunWizard.StartWizard();
			}
		}

		private void cmdManual_Action(object sender, System.EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			ui.ShowHelp(true);
		}

		private void cmdSelect_Action(object sender, System.EventArgs e)
		{
			RunState status = Instrument.Status.RunState;
			// Uses the same busy check as preparing, but starts the SelectWizard.
			if (status == RunState.StartingRun || status == RunState.Running)
			{
				UIManager.Instance().MessageDialog(
					"Instrument Busy",
					"Stop the run in progress before selecting a new protocol.",
					MessageBoxIcon.Warning);
			}
			else
			{
				this.SelectWizard.StartWizard();
			}
		}
		#endregion

		#region overrides

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The banner bitmap is drawn at 0,0 first, so the white banner text is painted over
			// it.
			e.Graphics.DrawImage(bannerArt, 0, 0);

			String text = Resources.GetString("banner");
			e.Graphics.DrawString(text,  BannerFont, White,
				BannerTextLeft, BannerTextTop);

			text = Resources.GetString("touch");

			e.Graphics.DrawString(text, MediumFont, Black, touchTextLeft, touchTextTop);

		}
		#endregion

		public void StartHelp()
		{
			// Both wizards are hidden before the form is raised, so the main buttons show.
			this.RunWizard.Visible = false;
			this.SelectWizard.Visible = false;
			this.BringToFront();
			this.Visible = true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			//
			// Guide
			//
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(634, 534);
			this.Name = "Guide";
			this.Text = "Guide";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Guide_MouseDown);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// A touch that only ends sleep mode does nothing more; any other touch on the bare form
		/// plays a miss sound.
		/// </summary>
		private void Guide_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (UIControls.Sleep.EndSleepMode() == false)	// if that was the touch, play unhappy sounds
			{
				UIControls.Sounds sounds = new Sounds();
				sounds.Miss();
			}
		}
	}
}
