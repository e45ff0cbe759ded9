using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace UIControls
{
	/// <summary>
	/// Touch-screen button with toggle or momentary behaviour, action on press or on release,
	/// optional auto-repeat, and optional pre/post labels around its art.
	/// </summary>
	public class TouchButton : System.Windows.Forms.Control
	{
		/// <summary>
		/// With repeat on, a one-second hold fires Action at 500, 600, 700, 800, 900 and 1000 ms
		/// (six times), in addition to any action on press.
		/// </summary>
		const int repeatGuardTime = 500;	// Number of ms to wait until button goes into repeat mode
		const int repeatInterval = 100;		// Number of ms between repeat action firings

		[DllImport("coredll.dll")]
		private static extern bool SetCursorPos(int X, int Y);
		public enum ActivationState { OnPress, OnRelease }
		private ActivationState mActivation = ActivationState.OnPress;

		// Fields
		private bool notify = true;
		private bool momentary = false;
		private bool pressed = false;
		/// <summary>
		/// Starts true so that a release or move without an accepted press is ignored.
		/// </summary>
		private bool pressedInActive = true;		// Check for InActive while mouse button is down
		private bool state = false;
		private bool repeat = false;
		private bool modal = false;
		private int buttonIndex = 0;
		private int labelGap = 2;
		private bool recalcSize = true;
		private Font textFont = new Font("Tahoma", 14, FontStyle.Regular);
		private Font labelFont = new Font("Tahoma", 14, FontStyle.Regular);
		private bool centerLabelVert = true;
		private bool centerLabelHoriz = true;
		private TouchButtonArt art = null;
		private bool inActive = false;
		private bool debugInfo = false;
		private string preLabel = null;
		private string postLabel = null;
		private Point artLocation;
		private Point preLabelLocation;
		private Point postLabelLocation;
		private Point textLocation;
		private Point settingLocation;
		private Point textDownOffset = new Point(0, 0);
		private bool useBackColor = false;
		private Timer repeatTimer = new Timer();
		
		protected Brush mLabelDown;
		protected Brush mLabelUp;
		private Point labelLocation;
		private Point labelCenterOffset;

		// Properties

		/// <summary>
		/// Font used for the button text.  Default font is Tahoma, 14, Regular.
		/// </summary>
		public Font TextFont
		{
			get { return textFont; }
			set {  textFont = value; }
		}

		/// <summary>
		/// The name implies the font color used when the button is up.  Default setting is Black.
		/// </summary>
		public Color NormalTextColor
		{
			set { mLabelUp = new SolidBrush(value); }
		}

		/// <summary>
		/// The name implies the font color used when the button is pressed.  Default setting is White.
		/// </summary>
		public Color DownTextColor
		{
			set {	mLabelDown = new SolidBrush(value); }
		}

		/// <summary>
		/// Art for the TouchButton normal and down mode graphics.
		/// </summary>
		public TouchButtonArt Art
		{
			get { return art; }
			set
			{
				art = value;
				// value must not be null; the control takes its size from the art.
				this.Size = art.Size;
			}
		}
		
		/// <summary>
		/// Determines if this button stays down after mouse up.
		/// </summary>
		public bool Momentary
		{
			get { return momentary; }
			set
			{
				momentary = value;
			}
		}

		/// <summary>
		/// Determines if this button sends action notifications while the
		/// mouse is still pressed.
		/// </summary>
		public bool Repeat
		{
			get { return repeat; }
			set { repeat = value; }
		}

		/// <summary>
		/// When a button is inactive it continues to display but will not invoke
		/// its DoAction method.
		/// </summary>
		public bool InActive
		{
			get { return inActive; }
			set
			{
				inActive = value;
				Refresh();
			}
		}

		/// <summary>
		/// If true, the control's background color is painted before the
		/// button art.
		/// </summary>
		public bool UseBackColor
		{
			get { return useBackColor; }
			set { useBackColor = value; }
		}

		/// <summary>
		/// If true, the button asks the ButtonManager to become the current button
		/// when pressed.
		/// </summary>
		public bool Notify
		{
			get { return notify; }
			set	{	notify = value; }
		}

		/// <summary>
		/// Property indicates that the text is centered vertically in the button.
		/// </summary> 
		public bool CenterLabelVert
		{
			get { return centerLabelVert; }
			set	{ centerLabelVert = value; }
		}
		
		/// <summary>
		/// Property indicates that the text is centered horizontally in the button.
		/// </summary> 
		public bool CenterLabelHoriz
		{
			get	{ return centerLabelHoriz; }
			set { centerLabelHoriz = value; }
		}

		/// <summary>
		/// Label is the text, the words on the control.  This property sets the location
		/// relative to the top left location of the control when it is not centered.
		/// </summary> 
		public Point LabelLocation
		{
			get	{ return labelLocation; }
			set	{ labelLocation = value; }
		}

		/// <summary>
		/// Label is the text, the words on the control.  This property sets the location
		/// in the direction of the button center.  Abilitiy to nudge text in the button center direction.
		/// </summary>
		public Point LabelCenterOffset
		{
			get	{ return labelCenterOffset; }
			set { labelCenterOffset = value; }
		}

		/// <summary>
		/// Text offset looks for simple 3D touch affect when button is pressed.
		/// </summary> 
		public Point TextDownOffset
		{
			get { return textDownOffset; }
			set { textDownOffset = value; }
		}

		/// <summary>
		/// Modal buttons stay the current button while they are still in the down state.
		/// </summary>
		public bool Modal
		{
			get { return modal; }
			set { modal = value; }
		}

		/// <summary>
		/// Must set this property to get the control Size to refresh and set its
		/// Location.  Pre-state and post-state labels are placed around the art
		/// when the layout is recalculated.
		/// </summary>
		public Point SettingLocation
		{
			get { return settingLocation; }
			set
			{
				settingLocation = value;
				// Layout later moves Location left by the pre-label width, so the art's left edge
				// lands at this point.
				Location = value;
				recalcSize = true;
			}
		}


		/// <summary>
		/// Pre pressed state label.
		/// </summary>
		public string PreLabel
		{
			get { return preLabel; }
			set
			{
				preLabel = value;
				recalcSize = true;
			}
		}

		/// <summary>
		/// Post pressed state label.
		/// </summary>
		public string PostLabel
		{
			get { return postLabel; }
			set
			{
				postLabel = value;
				recalcSize = true;
			}
		}

		/// <summary>
		/// Property object variable.
		/// </summary>
		public Point ArtLocation
		{
			get { return artLocation; }
			set	{ artLocation = value; }
		}

		/// <summary>
		/// Returns the X value of the center of the art.
		/// </summary>
		public int ArtCenter
		{
			get
			{
				if (art == null)
					return 0;
				// For artLocation.X 60 and art width 100, this gives 110.
				return artLocation.X + (art.Size.Width/2);
			}
		}

		/// <summary>
		/// Index of the button as an enumeration of control's actions.
		/// </summary>
		public int ButtonIndex
		{
			get { return buttonIndex; }
			set { buttonIndex = value; }
		}

		/// <summary>
		/// Deals with full state of the button.  Returns the object state.
		/// State has no meaning if mometary is true.
		/// </summary>
		public bool State
		{
			get { return state; }
			set
			{
				state = value;
				// Only the look changes here; Action is never raised by setting State.
				Pressed = state;
			}
		}

		/// <summary>
		/// Indicates that the button takes action on mouse down or mouse release.
		/// Default is OnPress.
		/// </summary>
		public ActivationState Activation
		{
			get { return mActivation; }
			set { mActivation = value; }
		}

		/// <summary>
		/// Property indicates that the touch button is currently being pressed
		/// by the touch screen mouse.
		/// </summary>
		public bool Pressed
		{
			get { return pressed; }
			set
			{
				pressed = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Property draws debug information over the button.
		/// </summary>
		public bool DebugInfo
		{
			get { return debugInfo; }
			set	
			{
				debugInfo = value;
				Invalidate();
			}
		}
		
		/// <summary>
		/// Method sets the button text font.
		/// </summary>
		/// <param name="newFont">New Font.</param>
		public void SetFont(Font newFont)
		{
			textFont = newFont;
		}

		/// <summary>
		/// Method allows value label to have a different font than the button font.
		/// </summary>
		/// <param name="newFont">New Label Font.</param>
		public void SetLabelFont(Font newFont)
		{
			labelFont = newFont;
		}

		public event EventHandler Draw;
		public event EventHandler Action;

		/// <summary>
		/// Creates the button with black normal text, white down text and the repeat timer.
		/// </summary>
		public TouchButton()
		{
			NormalTextColor = Color.Black;
			DownTextColor = Color.White;
			repeatTimer.Tick += new EventHandler(repeatTimer_Tick);
			repeatTimer.Interval = repeatInterval;
		}

		public override String Text 
		{
			get	{ return base.Text;	}
			set
			{
				base.Text = value;
				recalcSize = true;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (useBackColor)
				base.OnPaintBackground(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Graphics g = e.Graphics;
				// Layout needs a Graphics to measure text, so setters only set recalcSize and the
				// new layout takes effect on the next paint.
				if (recalcSize)
					CalculateButtonLayout(g);

				if (art != null)
					art.Draw(this, e);
				if (Draw != null)
					Draw(this,e);

				DrawLabel(g, preLabel, preLabelLocation);
				DrawLabel(g, postLabel, postLabelLocation);
				DrawText(g);

				// Drawn last, so it covers the art and all text.
				if (DebugInfo)	// Fills the button area
				{
					Brush dbgBrush = Brushes.BlueViolet;
					g.FillRectangle(dbgBrush, 0, 0, Width, Height);
				}
			}
			catch (Exception e2)
			{
				MessageBox.Show(e2.Message, "Onpaint error",
					MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// OnPaint draws the text for the control normal and down states.
		/// </summary>
		private void DrawText(Graphics g)
		{
			if (Text == "")
				return;
			if (Pressed)
			{
				g.DrawString(this.Text, textFont,
					mLabelDown , textLocation.X + textDownOffset.X, textLocation.Y + textDownOffset.Y);
			}
			else
				g.DrawString(this.Text, textFont,
					mLabelUp, textLocation.X, textLocation.Y);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Sounds s;

			// A touch that wakes the device from sleep is consumed and never acts.
			if (Sleep.EndSleepMode())
				return;
			// Right button shows the debug fill until mouse up, which clears it and returns before
			// any action.
			if (e.Button == MouseButtons.Right)
			{
				DebugInfo = true;
				MouseCursor.Reset();
				return;
			}
			// Enabled but not current causes it to draw but no action taken
			if (InActive || PreviousModal())
			{
				s = new Sounds();
				s.Miss();
				// Marks the press as rejected so that the following move and release are ignored.
				pressedInActive = true;
				MouseCursor.Reset();
				return;
			}
			pressedInActive = false;
			if (Activation == ActivationState.OnPress)
			{
				if (momentary)
					Pressed = true;
				else
				{
					// State action buttons
					state = !state;
					Pressed = state;
				}
				DoAction();
			}
			else	// Takes action on mouse up
			{
				s = new Sounds();
				s.Hit();
				Pressed = true;
			}
			if (repeat)
			{
				// The first repeat comes after the guard time; the tick handler then shortens the
				// interval.
				repeatTimer.Interval = repeatGuardTime;
				repeatTimer.Enabled = true;
			}
			MouseCursor.Reset();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			MouseCursor.Reset();
			// The repeat timer stops on every release, including debug and rejected presses.
			repeatTimer.Enabled = false;
			if (debugInfo)
			{
				DebugInfo = false;
				return;
			}
			if (pressedInActive)
				return;
			pressedInActive = true;
			if (Activation == ActivationState.OnRelease)
			{
				// The bounds test includes X == Width and Y == Height.
				if (MouseInButton(e))
				{
					if (momentary)
						Pressed = false;
					else
					{
						// State action buttons
						state = !state;
						Pressed = state;
					}
					DoAction();
				}
				else	// Miss
				{
					Sounds s = new Sounds();
					s.Miss();
					// Releasing outside restores the look of the stored state without changing it.
					Pressed = state;
				}
			} // End of OnRelease
			else
			{
				if (momentary)
					Pressed = false;
				else
					Pressed = state;
			}
			MouseCursor.Reset();
			// On Windows CE the cursor is moved to a fixed screen point after each release.
			if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
				SetCursorPos(640, 200);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (pressedInActive)
				return;
			// Only OnRelease buttons track dragging; OnPress buttons have already acted.
			if ((e.Button == MouseButtons.Left) && (Activation == ActivationState.OnRelease))
			{
				// Pressed only if still on control with mouse down
				if (MouseInButton(e))
				{
					Pressed = true;
					// The interval is not reset here, so re-entering resumes at the last interval
					// used.
					if (repeat)
						repeatTimer.Enabled = true;
				}
				else
				{
					Pressed = false;
					repeatTimer.Enabled = false;
				}
			}
		}

		private void repeatTimer_Tick(object sender, EventArgs e)
		{
			// Repeats raise Action only; the sound in DoAction is not played.
			repeatTimer.Interval = repeatInterval;
			if (Action != null)
				Action(this, new EventArgs());
		}

		protected void DoMouseClick()
		{
			// A synthetic left click at (0,0) goes through the same sleep, InActive and modal
			// checks as a real touch.
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
			OnMouseDown(e);
			OnMouseUp(e);
		}

		protected void DoAction()
		{
			Sounds snd = new Sounds();
			snd.Action();
			// Forces the pressed look onto the screen before the Action handlers run.
			Update();
			if (Action != null)
				Action(this, new EventArgs());
		}

		private bool PreviousModal()
		{
			// True when ButtonManager refuses to make this the current button. Buttons with Notify
			// off are never refused.
			if (notify && !ButtonManager.NotifyCurrentButton(this))
				return true;
			return false;
		}

		private bool MouseInButton(MouseEventArgs e)
		{
			if (e.X >= 0 && e.X <= Width && e.Y >= 0 && e.Y <= Height)
				return true;
			return false;
		}

		private Color BackgroundImageColor(Image image)
		{
			Bitmap b = new Bitmap(image);
			return b.GetPixel(0,0);
		}

		private void CalculateButtonLayout(Graphics g)
		{
			if (art == null)
				PositionText(g);
			else
			{
				int wpreLabel = StringWidth(g, preLabel);
				int artWidth = art.Size.Width;
				// Pre label 48 px wide plus gap 2 gives 50. With art 100 and post label 30+2,
				// Width is 182, the art is at X 50 and the post label at X 152.
				int width = wpreLabel + artWidth;
				int wpostLabel = StringWidth(g, postLabel);
				Width = width + wpostLabel;
				Height = art.Size.Height;
				artLocation.X = wpreLabel;		// Location within window
				artLocation.Y = 0;				// Set art at top of the window
				SizeF lSize = g.MeasureString("H", labelFont);
				// Height of "H" centres the labels on the art. For art 60 high and text 18 high,
				// delta is 21.
				int delta = (art.Size.Height - (int) lSize.Height) / 2;
				preLabelLocation = new Point(0, delta);
				postLabelLocation = new Point(width + labelGap, delta);

				SizeF textSize = g.MeasureString(Text, textFont);
				if (centerLabelVert)
					textLocation.Y = labelCenterOffset.Y + (art.Size.Height - (int) textSize.Height ) / 2;
				else
					textLocation.Y = labelLocation.Y;
				if (centerLabelHoriz)
					textLocation.X = labelCenterOffset.X + artLocation.X +
						(art.Size.Width - (int) textSize.Width) / 2;
				else
					textLocation.X = labelLocation.X;
				// Shifted left by the pre-label width so the art's left edge stays at
				// settingLocation.
				Location = new Point(settingLocation.X - artLocation.X, settingLocation.Y);
			}
			recalcSize = false;
		}
		
		private void PositionText(Graphics g)
		{
			SizeF textSize = g.MeasureString(Text, textFont);
			if (centerLabelHoriz)
				textLocation.X = labelCenterOffset.X + (Width - (int)textSize.Width) / 2;
			else
				textLocation.X = labelLocation.X;
			if (centerLabelVert)
				textLocation.Y = labelCenterOffset.Y + (Height - (int)textSize.Height) / 2;
			else
				textLocation.Y = labelLocation.Y;
		}
		
		protected int StringWidth(Graphics g, string str)
		{
			if (str == null || str == "")
				return 0;
			// The width includes the gap; null or empty text takes no space and no gap.
			return (int) g.MeasureString(str, labelFont).Width + labelGap;
		}

		private void DrawLabel(Graphics g, string label, Point location)
		{
			if (label == null)
				return;
			g.DrawString(label, labelFont, mLabelUp, location.X, location.Y);
			return;
		}

		/// <summary>
		/// The default lets focus move on; SettingControl overrides this.
		/// </summary>
		public virtual bool NextButtonPressed()
		{
			return true;
		}

	} // End of TouchButton
} 
