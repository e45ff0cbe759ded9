/*
 * Provides a touch-screen dialog control drawn from bitmap resources, plus button art, pad and
 * button-coordination classes built around it. A Dialog sizes itself to its background art and
 * lays out up to three buttons along its bottom row. On Show it registers itself with
 * ButtonManager as the modal control. A button press, Enter or Escape, or ForceClose records a
 * DialogResult and calls CloseDialog, which ends modality, hides the dialog and invokes the one
 * caller-supplied handler; ErrorDialog and the delete confirmation in ResultsFilePad reuse this
 * flow. TouchButtonArt paints a TouchButton's bitmaps, RadioBtnPad keeps one selected index among
 * its buttons, and ButtonManager's static state decides whether a newly pressed button may become
 * current.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace UIControls
{
	///////////////////////////////////////////////////////////////////
	//
	//  Dialog
	//
	public class Dialog : System.Windows.Forms.Control
	{
		/// <summary>
		/// Pixel layout constants; Initialize derives button positions from the art's right and
		/// bottom edges. For art 400 by 250: dialogBtnTop = 200, rightBtnLeft = 291, middleBtnLeft
		/// = 194, leftBtnLeft = 97.
		/// </summary>
		private const Int32 dialogBtnFromBottom = 50;
		private const Int32 rightBtnFromRight   = 109;
		private const Int32 buttonWidth         = 97;
		private const Int32 iconLeft = 15;
		private const Int32 iconTop = 35;
		private const Int32 titleTop = 2;
		/// <summary>
		/// Protected so subclasses can place extra buttons relative to the standard slots.
		/// </summary>
		protected Int32 middleBtnLeft;

		/// <summary>
		/// Horizontal gap added after the icon width to get the message label's left edge.
		/// </summary>
		private Int32 messageGap = 10;
		private Int32 messageTop = 30;
		/// <summary>
		/// Computed once in Initialize from the art size.
		/// </summary>
		private Int32 dialogBtnTop;
		private Int32 rightBtnLeft;
		private Int32 leftBtnLeft;

		/// <summary>
		/// Button captions; CloseDialog restores the OK, Yes and No captions after every close, but
		/// not the Cancel caption.
		/// </summary>
		private string okLabel = "OK";
		private string yesLabel = "Yes";
		private string noLabel = "No";
		private string cancelLabel = "Cancel";

		private System.Drawing.Font labelFont = new System.Drawing.Font("Tahoma", 16, System.Drawing.FontStyle.Regular); 
		private System.Drawing.Font buttonFont = new System.Drawing.Font("Tahoma", 14, System.Drawing.FontStyle.Regular); 
		private System.Drawing.Font messageFont = new System.Drawing.Font("Tahoma", 16, System.Drawing.FontStyle.Regular); 

		/// <summary>
		/// CreateButtons disposes and nulls all four before building the set for dialogButtons, so
		/// a null here means that button is absent; Dialog_KeyPress relies on this.
		/// </summary>
		private PlainButton cmdOK;
		private PlainButton cmdYes;
		private PlainButton cmdNo;
		private PlainButton cmdCancel;

		/// <summary>
		/// Painted by OnPaintBackground, and its size becomes the control's Size; ErrorDialog
		/// disposes and replaces it.
		/// </summary>
		protected System.Drawing.Bitmap dialogArtBmp;

		private string title;
		private string message;
		private System.Drawing.Brush messageBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black); 
		private System.Drawing.Brush titleBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White); 
		private System.Drawing.Brush iconBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(224, 228, 226));
		/// <summary>
		/// Flipped by ToggleIcon and set back to true whenever a new icon loads.
		/// </summary>
		private bool iconVisible = true;
		/// <summary>
		/// Applied to the No button when it is created, so a subclass can hide it while its slot
		/// stays reserved.
		/// </summary>
		protected bool NoVisible = true;

		private DialogButtons dialogButtons;
		private DialogResult dialogResult;

		private System.Drawing.Bitmap dialogIcon;
		private TouchLabel messageLabel;
		/// <summary>
		/// Passed to ButtonManager.ModalControl by Show.
		/// </summary>
		protected bool modal = false;

		/// <summary>
		/// When true, the Yes button uses the long-button art instead of the font-based button.
		/// </summary>
		protected bool LongYes = false; 

		/// <summary>
		/// Show assigns this field rather than adding to it, so each Show replaces every handler
		/// attached earlier through DialogAction.
		/// </summary>
		private System.EventHandler DialogActionHandler;		// send results to this app's delegate

		// Allow applications to notify us of when the dialog closes
		public event System.EventHandler DialogAction
		{
		    add
		    {
				DialogActionHandler += value;
		    }
		    remove
		    {
				DialogActionHandler -= value;
		    }
		}

		public UIControls.TouchLabel MessageLabel {get {return messageLabel;} set{messageLabel = value;}}
		public System.Drawing.ContentAlignment MessageAlign {get {return messageLabel.TextAlign;} set{messageLabel.TextAlign = value;}}

		#region Button Label Properties
		public string OKLabel {get {return okLabel;} set {okLabel = value;}}
		public string YesLabel {get {return yesLabel;} set {yesLabel = value;}}
		public string NoLabel {get {return noLabel;} set {noLabel = value;}}
		public string CancelLabel {get {return cancelLabel;} set {cancelLabel = value;}}
		#endregion

		// Getting LeftBtnLeft allows children to tell the parent where to intialize its long button
		public Int32 LeftBtnLeft {
			get {return leftBtnLeft;} 
			// Setting this moves where CreateButtons places the Yes button of a YesNoCancel set;
			// Initialize does not run again to reset it.
			set {leftBtnLeft = value;}
		}

		#region Dialog Label Properties
		/// <summary>
		/// These setters only store values; messageTop and messageFont take effect in CreateLabel
		/// and buttonFont in CreateButton during the next Show.
		/// </summary>
		public Int32 MessageTop {set {messageTop = value;}}
		public System.Drawing.Font MessageFont {set {messageFont = value;}}
		public System.Drawing.Font ButtonFont {set {buttonFont = value;}}
		public string Title {get {return title;} set {title = value;}}

		/// <summary>
		/// An empty string clears the icon; any other value is treated as a resource image name and
		/// loaded.
		/// </summary>
		public string DialogIcon {set{if (value == "") dialogIcon = null; else LoadDialogIcon(value);}}
		/// <summary>
		/// Information, Warning, Error and Stop share values with Asterisk, Exclamation and Hand,
		/// so they map the same way; None and any unlisted value clear the icon.
		/// </summary>
		public System.Windows.Forms.MessageBoxIcon MessageIcon {
			set {
				switch(value) {
				case MessageBoxIcon.Asterisk:
					DialogIcon = "Information.png";
					break; 
				case MessageBoxIcon.Exclamation:
					DialogIcon = "Warning.png";
					break; 
				case MessageBoxIcon.Hand:
					DialogIcon = "Stop.png";
					break; 
				case MessageBoxIcon.None:
					DialogIcon = "";
					break; 
				case MessageBoxIcon.Question:
					DialogIcon = "Information.png";
					break; 
				default:
					DialogIcon = "";
					break; 
				}
			}
		}

		/// <summary>
		/// Blinks the icon by drawing on a new Graphics outside OnPaint. When hidden, the icon area
		/// is filled with iconBrush, the same colour as the message label's background. OnPaint
		/// ignores iconVisible, so a later repaint draws the icon again.
		/// </summary>
		public void ToggleIcon()
		{
			Graphics dialogGraphics = this.CreateGraphics();

			if (dialogIcon != null) {
				// The assignment flips iconVisible, and the if then tests the new value.
				if (iconVisible = !iconVisible) {
					dialogGraphics.DrawImage(dialogIcon, iconLeft, iconTop);
				}
				else {
					dialogGraphics.FillRectangle(iconBrush, iconLeft, iconTop, dialogIcon.Width, dialogIcon.Height);
				}
			}
			dialogGraphics.Dispose();
		}

		/// <summary>
		/// If loading fails, an error box is shown and dialogIcon keeps its previous value.
		/// </summary>
		private void LoadDialogIcon(string resourceString)
		{		
			try
			{
				dialogIcon = new System.Drawing.Bitmap(Resource.ResourceImage(resourceString));
				iconVisible = true;
			}
			catch(System.Exception oError) 
			{
				System.Windows.Forms.MessageBox.Show(oError.Message, "DialogIcon", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		public string Message 
		{
			get {return message;} 
			// Also pushes the text into the label, so the message can change while the dialog is
			// visible.
			set {message = value; if (messageLabel != null) messageLabel.Text = message; }
		}
		public DialogButtons DialogButtons {get {return dialogButtons;} set {dialogButtons = value;}}
		/// <summary>
		/// Set only by the button actions and ForceClose; DialogAction handlers read it to learn
		/// which button closed the dialog.
		/// </summary>
		public System.Windows.Forms.DialogResult DialogResult {get {return dialogResult;}}
		public virtual bool Modal {get {return modal;} set {modal = value;}}
		#endregion

		#region Dialog LifeCycle
		public Dialog()
		{
			dialogArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage("Dialog.png"));
			Initialize();
		}

		public Dialog(string dialogArtResource)
		{
			dialogArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage(dialogArtResource));
			Initialize();
		}

		/// <summary>
		/// Starts hidden until Show. The dialog sits at y 94 with x = (640 - Width) / 2; for
		/// example, a width of 400 gives x 120.
		/// </summary>
		private void Initialize()
		{
			Visible = false;
			Size = dialogArtBmp.Size;
			Location = new System.Drawing.Point((640 - Width) / 2, 94);
			dialogBtnTop = Height - dialogBtnFromBottom;
			rightBtnLeft = Width - rightBtnFromRight;
			middleBtnLeft = rightBtnLeft - buttonWidth;
			leftBtnLeft = middleBtnLeft - buttonWidth;

			// The label is created once here and reused; CreateLabel repositions and resizes it on
			// every Show.
			messageLabel = new TouchLabel();
			messageLabel.Text = message;
			messageLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			messageLabel.BackColor = System.Drawing.Color.FromArgb(224, 228, 226);
			Controls.Add(messageLabel);	

			this.MouseDown += new MouseEventHandler(Dialog_MouseDown);
			this.KeyPress += new KeyPressEventHandler(Dialog_KeyPress);
		}

		/// <summary>
		/// Enter chooses OK, then Yes, then Cancel, and never No. Escape prefers Cancel and falls
		/// back to OK only for an OK-only dialog, so it does nothing on a YesNo dialog. A Close
		/// dialog stores its button in cmdCancel, so both keys close it with Cancel.
		/// </summary>
		private void Dialog_KeyPress(Object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)System.Windows.Forms.Keys.Enter) {
				if (cmdOK != null) 
					cmdOK_Action(null, null);
				else if (cmdYes != null) 
					cmdYes_Action(null, null);
				else if (cmdCancel != null) 
					cmdCancel_Action(null, null);
			}
			else if (e.KeyChar == (char)System.Windows.Forms.Keys.Escape) {
				if (cmdCancel != null)
					cmdCancel_Action(null, null);
				else if (dialogButtons == DialogButtons.OK && cmdOK != null)
					cmdOK_Action(null, null);
			}
		}

		/// <summary>
		/// Must be called before Show; the dialog's Location is then relative to this parent.
		/// </summary>
		public virtual void SetParent (Control parent)
		{
			parent.Controls.Add(this);
		}

		public virtual void Show(string title, string message, DialogButtons dialogButtons, System.EventHandler dialogAction)
		{
			this.Show(title, message, -1, dialogButtons, dialogAction);
		}

		public Int32 HelpKey = -1;
		/// <summary>
		/// Fields are set first because CreateButtons reads dialogButtons and CreateLabel reads the
		/// icon width. Modal registration happens before the dialog becomes visible and takes
		/// focus, and focus lets Enter and Escape reach Dialog_KeyPress.
		/// </summary>
		public virtual void Show(string title, string message, Int32 helpKey, DialogButtons dialogButtons, System.EventHandler dialogAction)
		{
			HelpKey = helpKey;
			Title = title;

			Message = message;
			
			DialogButtons = dialogButtons;
			DialogActionHandler = dialogAction;

			CreateButtons();
			CreateLabel();

			ButtonManager.ModalControl(this, modal);
			this.BringToFront();
			this.Visible = true;
			this.Focus();
		}
		#endregion

		/// <summary>
		/// Example: Width 400, icon 48 wide, messageTop 30, dialogBtnTop 200 gives the label left
		/// 58, width 334 and height 170, so the label ends exactly at the button row.
		/// </summary>
		private void CreateLabel()
		{
			Int32 iconWidth = (dialogIcon == null) ? 0 : dialogIcon.Width;
			Int32 width = Width - iconWidth - 18;
			Int32 height = dialogBtnTop - messageTop;
			messageLabel.Location = new System.Drawing.Point(iconWidth+messageGap, messageTop);
			messageLabel.Size = new System.Drawing.Size(width, height);
			messageLabel.Font = messageFont;
			messageLabel.Text = message;
		}

		/// <summary>
		/// Buttons fill slots from the right: a single button takes rightBtnLeft, a pair takes
		/// middle and right, and three take left, middle and right. Single centres its Cancel
		/// button; an unlisted value creates no buttons.
		/// </summary>
		private void CreateButtons()
		{
			if (cmdOK != null) cmdOK.Dispose();
			if (cmdYes != null) cmdYes.Dispose();
			if (cmdNo != null) cmdNo.Dispose();
			if (cmdCancel != null) cmdCancel.Dispose();
			// Nulling matters because Dialog_KeyPress tests these references to decide which
			// action Enter or Escape triggers.
			cmdOK = cmdYes = cmdNo = cmdCancel = null;

			switch (dialogButtons)
			{
				case DialogButtons.YesNoCancel:
					CreateYesButton(leftBtnLeft);
					CreateNoButton(middleBtnLeft);
					CreateCancelButton(rightBtnLeft);
					break;
				case DialogButtons.YesNo:
					CreateYesButton(middleBtnLeft);
					CreateNoButton(rightBtnLeft);
					break;
				case DialogButtons.OK:
					CreateOKButton(rightBtnLeft);
					break;
				case DialogButtons.Cancel:
					CreateCancelButton(rightBtnLeft);
					break;
				case DialogButtons.OKCancel:
					CreateOKButton(middleBtnLeft);
					CreateCancelButton(rightBtnLeft);
					break;
				case DialogButtons.Close:
					// Close uses a fixed caption rather than cancelLabel but reports Cancel.
					cmdCancel = CreateButton(rightBtnLeft, false, buttonFont, "Close", new System.EventHandler(cmdCancel_Action));
					break;
				case DialogButtons.Single:
					CreateCancelButton((Width - buttonWidth) / 2);
					break;
			}
		}

		private void CreateOKButton(Int32 leftLocation)
		{
			cmdOK = CreateButton(leftLocation, false, buttonFont, okLabel, new System.EventHandler(cmdOK_Action));
		}

		private void CreateYesButton(Int32 leftLocation)
		{
			cmdYes = CreateButton(leftLocation, LongYes, buttonFont, yesLabel, new System.EventHandler(cmdYes_Action));
		}

		private void CreateNoButton(Int32 leftLocation)
		{
			cmdNo = CreateButton(leftLocation, false, buttonFont, noLabel, new System.EventHandler(cmdNo_Action));
			cmdNo.Visible = NoVisible;
		}

		private void CreateCancelButton(Int32 leftLocation)
		{
			cmdCancel = CreateButton(leftLocation, false, buttonFont, cancelLabel, new System.EventHandler(cmdCancel_Action));
		}

		/// <summary>
		/// Protected so subclasses can add buttons on the same bottom row; every button's top is
		/// dialogBtnTop. Long buttons use the PlainButton overload without a font, so the font
		/// parameter only affects standard buttons.
		/// </summary>
		protected PlainButton CreateButton(Int32 leftLocation, bool longBtn, System.Drawing.Font buttonFont, string label, System.EventHandler action)
		{
			PlainButton button;
			System.Drawing.Point location = new System.Drawing.Point(leftLocation, dialogBtnTop);

			if (longBtn) {
				button = new PlainButton(location, "DialogBtnLongNormal.png", "DialogBtnLongDown.png", label, action);
			}
			else {
				button = new PlainButton(location, buttonFont, "DialogBtnNormal.png", "DialogBtnDown.png", label, action);
			}
			Controls.Add(button);	
			button.BringToFront();
			
			return button;
		}

		#region Dialog Actions
		/// <summary>
		/// The action handlers ignore sender and e, which lets Dialog_KeyPress call them with
		/// nulls.
		/// </summary>
		private void cmdOK_Action(object sender, System.EventArgs e)
		{
			dialogResult = System.Windows.Forms.DialogResult.OK;
			CloseDialog();
		}

		private void cmdYes_Action(object sender, System.EventArgs e)
		{
			dialogResult = System.Windows.Forms.DialogResult.Yes;
			CloseDialog();
		}
		
		private void cmdNo_Action(object sender, System.EventArgs e)
		{
			dialogResult = System.Windows.Forms.DialogResult.No;
			CloseDialog();
		}

		private void cmdCancel_Action(object sender, System.EventArgs e)
		{					
			dialogResult = System.Windows.Forms.DialogResult.Cancel;
			CloseDialog();
		}

		/// <summary>
		/// Closes from outside as if Cancel were pressed, so the DialogAction handler still runs.
		/// </summary>
		public void ForceClose() {
			dialogResult = System.Windows.Forms.DialogResult.Cancel;
			CloseDialog();		
		}

		/// <summary>
		/// Modality is released before the handler runs, so a handler that shows another modal
		/// dialog keeps that registration instead of having it cleared afterwards. The handler
		/// receives null EventArgs and reads DialogResult from the sender.
		/// </summary>
		protected virtual void CloseDialog()
		{
			ButtonManager.ModalControl(this, false);	// cease being modal
			okLabel = "OK";		// reset for the next instance
			yesLabel = "Yes";
			noLabel = "No";
			// Clearing the icon means the next Show has none unless one is set again.
			dialogIcon = null;
			Visible = false;
			if (DialogActionHandler != null)
			{
				DialogActionHandler(this, null);
			}
		}
		#endregion

		/// <summary>
		/// The icon is drawn at a fixed spot, and the title is drawn centred on the top row in
		/// white.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (dialogIcon != null) {
				e.Graphics.DrawImage(dialogIcon, iconLeft, iconTop);
			}
			if (title != "") {
				e.Graphics.DrawString(title, labelFont, titleBrush, CenterText(0, title, e.Graphics, labelFont), titleTop);
			}				
		}

		/// <summary>
		/// Returns the x that centres text between offset and the right edge. Example: Width 400,
		/// offset 20, text 120 wide gives 20 + (400 - 20 - 120) / 2 = 150.
		/// </summary>
		private Int32 CenterText(Int32 offset, string text, Graphics g, Font font)
		{
			System.Drawing.SizeF titleSize = g.MeasureString(text, font);
			return (Int32) (offset + (Width - offset - titleSize.Width) / 2);
		}

		/// <summary>
		/// Drawing the art here replaces the default background fill.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawImage(dialogArtBmp,0,0);
		}

		protected void Dialog_MouseDown(object sender, MouseEventArgs e)
		{
			// A press that only ends sleep mode is consumed silently; otherwise the press hit the
			// dialog surface rather than a child button, and a miss sound plays.
			if (!Sleep.EndSleepMode()) { // not in sleep mode
				Sounds sound = new Sounds();
				sound.Miss();
			}
		}	
	}

	///////////////////////////////////////////////////////////////////
	//
	//  TouchButtonArt
	//
	public class TouchButtonArt
	{
		/// <summary>
		/// An empty resource name leaves the matching bitmap null.
		/// </summary>
		private System.Drawing.Bitmap normalArtBmp;
		private System.Drawing.Bitmap downArtBmp;
		private System.Drawing.Bitmap inactiveArtBmp;
		private System.Drawing.Bitmap iconBmp;

		#region TouchButtonArt Properties
		public System.Drawing.Size Size {get {return normalArtBmp.Size;}}
		public System.Drawing.Bitmap Icon {set {iconBmp = value;}}
		#endregion
	
		#region TouchButtonArt LifeCycle 
		public TouchButtonArt(string normalArt, string downArt)
		{
			LoadArtResources(normalArt, downArt, "");
		}

		public TouchButtonArt(string normalArt, string downArt, string inactiveArt)
		{
			LoadArtResources(normalArt, downArt, inactiveArt);
		}

		/// <summary>
		/// Loads in the order normal, down, inactive; an exception shows an error box and skips the
		/// remaining loads, leaving them null.
		/// </summary>
		private void LoadArtResources(string normalArt, string downArt, string inactiveArt)
		{
			try 
			{
				if (normalArt != "")
					normalArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage(normalArt));
				
				if (downArt != "")
					downArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage(downArt));

				if (inactiveArt != "")
					inactiveArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage(inactiveArt));
			}
			catch(System.Exception oError) 
			{
				System.Windows.Forms.MessageBox.Show(oError.Message, "Button Art Resource Load", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}
		#endregion

		#region TouchButtonArt Operations
		/// <summary>
		/// Has an EventHandler signature; sender must be a TouchButton and e a PaintEventArgs, or
		/// the casts throw.
		/// </summary>
		public void Draw(object sender, System.EventArgs e)
		{
			TouchButton button = (TouchButton) sender;
			System.Drawing.Graphics buttonGraphics = ((PaintEventArgs) e).Graphics;

			// Inactive art wins only when the button is InActive and that art exists; otherwise
			// the down art is used while Pressed, and the normal art the rest of the time.
			if (button.InActive && (inactiveArtBmp != null))
				buttonGraphics.DrawImage(inactiveArtBmp, button.ArtLocation.X, button.ArtLocation.Y);
			else if (button.Pressed)
				buttonGraphics.DrawImage(downArtBmp, button.ArtLocation.X, button.ArtLocation.Y);
			else
				buttonGraphics.DrawImage(normalArtBmp, button.ArtLocation.X, button.ArtLocation.Y);

			// Example: a button 97 wide and an icon 32 wide gives an x offset of (97 - 32) / 2 =
			// 32.
			if (iconBmp != null)
				buttonGraphics.DrawImage(iconBmp, 
					button.ArtLocation.X + (button.Width - iconBmp.Width) / 2, // Center the icon over the bmp
					button.ArtLocation.Y + (button.Height - iconBmp.Height) / 2);
		}
		#endregion
	}
	/////////////////////////////////////////////////////////////////////
	//
	//  ResultsFilePad
	//
	public class ResultsFilePad: FilePad
	{
		/// <summary>
		/// The list holds file names with the extension removed, so this is the base name of the
		/// selected file.
		/// </summary>
		public string SelectedResult{get {return fileListBox.SelectedItemName;}}
		private PlainButton cmdDelete;
		private Dialog confirmDlg;
		
		public ResultsFilePad()
		{
			// The list box is resized after base initialisation so that the new size is the one
			// kept.
			base.Initialize("ResultsPadNormal.png", "ResultsPadDown.png", true);
			fileListBox.Size = new System.Drawing.Size(420, 271);
			CreateButtons();
		}

		private void CreateButtons()
		{
			// The Delete button sits 70 pixels in from the pad's right edge.
			System.Drawing.Point deleteBtnLoc = new System.Drawing.Point(Width - 70, 127);
			cmdDelete = CreateButton("DeleteBtnNormal.png", "DeleteBtnDown.png", deleteBtnLoc, new System.EventHandler(cmdDelete_Action));
		}
	
		// Create other PlainButtons
		// This procedure is sufficiently different from that in UIControls.Dialog:CreateButton 
		// as to be impossible to consolidate
		private PlainButton CreateButton(string normalArt, string downArt, 
			System.Drawing.Point location, System.EventHandler action)
		{
			PlainButton button = new PlainButton(location, normalArt, downArt, "", action);

			Controls.Add(button);	
			button.BringToFront();
			
			return button;
		}

		#region Button Actions
		private void cmdDelete_Action(object sender, System.EventArgs e)
		{	
			// A new confirmation dialog is created on each press and added to the pad's parent.
			// Being modal, it makes ButtonManager ignore presses on other controls. The pad is
			// disabled while the dialog is open, and DeleteFile runs whichever button closes it.
			confirmDlg = new Dialog("DialogLarge.png");
			confirmDlg.SetParent(this.Parent);	// makes confirmDlg its child
			confirmDlg.Modal = true;
			if (!String.IsNullOrEmpty(SelectedProtocol)) {
				confirmDlg.Show("Confirm Delete", "Permanently delete result '" + SelectedResult + "' ?",  DialogButtons.OKCancel, new System.EventHandler(DeleteFile));
				EnablePad(false);
			}
		}
	
		/// <summary>
		/// The pad is re-enabled before the result is checked, so it comes back for OK and Cancel
		/// alike. The extension comes from CSVformat, as in CreateFileList. After a delete the list
		/// is rebuilt and selection moves to the first item.
		/// </summary>
		private void DeleteFile(object sender, System.EventArgs e)
		{		
			try 
			{				
				EnablePad(true);
				if (confirmDlg.DialogResult == System.Windows.Forms.DialogResult.OK) {	
					FileInfo[] files = directory.GetFiles(SelectedResult + (CSVformat ? ".csv" : ".xml"));
					if (files.GetLength(0) > 0) {
						files[0].Delete();
						CreateFileList(-1);
						fileListBox.MoveSelection(0);
					}
				}
			}
			catch (System.Exception oError)
			{
				MessageBox.Show(oError.ToString(), "delete file error");
			}
		}

		/// <summary>
		/// Clears the list box's item list in place and refills it from the directory in the order
		/// GetDateSortedFiles returns. A null directory leaves the list empty.
		/// </summary>
		override public void CreateFileList(Int32 operationType) {
			System.Collections.ArrayList fileList = fileListBox.ItemsList;
			string filter;
			if (CSVformat) filter = "*.csv";
			else filter = "*.xml";

			fileList.Clear(); // now empty
			if (directory != null) {
				// Get a list of the known file types
				FileInfo[] files = directory.GetFiles(filter);

				// put the files in date modified order
				files = GetDateSortedFiles(files);		

				for(int i=0; i < files.Length; i++)
					// remove the file extension
					fileList.Add(files[i].Name.Substring(0, files[i].Name.Length-4));
			}
		}
		#endregion
	}

	/////////////////////////////////////////////////////////////////////
	//
	//  ErrorDialog
	//
	public class ErrorDialog: Dialog
	{
		private PlainButton cmdDetails;
		private TextBox detailsBox = new TextBox();
		/// <summary>
		/// Separate from Dialog's private labelFont; it is used only for the Details caption.
		/// </summary>
		private System.Drawing.Font labelFont = new System.Drawing.Font("Tahoma", 14, System.Drawing.FontStyle.Regular);

		public ErrorDialog(): base("DialogLarge.png")
		{	// DialogLarge.png
			// The Details button sits at x 20 on the bottom row. It is non-momentary, so each
			// press toggles its State.
			Modal = true;
			MessageIcon = System.Windows.Forms.MessageBoxIcon.Hand;

			// Details Control Box
			cmdDetails = CreateButton(20, false, labelFont, "Details", new System.EventHandler(cmdDetails_Action));
			cmdDetails.Momentary = false;
			CreateDetailsBox();	// The box below hiding inside the dialog that the Details button makes visible
		}

		private void CreateDetailsBox()
		{
			// Placed at y = Height, just below the large art, so it shows only after ShowDetails
			// grows the control to the taller art.
			detailsBox.Location = new System.Drawing.Point(10, Height);
			detailsBox.Multiline = true;
			detailsBox.Size = new System.Drawing.Size(Width - 20, 150);
			detailsBox.Font = new System.Drawing.Font("Tahoma", 10, System.Drawing.FontStyle.Regular); 
			detailsBox.WordWrap = false;
			detailsBox.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			Controls.Add(detailsBox);	// This was the key missing ingredient
			detailsBox.BringToFront();	// Needed to make it visible
			detailsBox.ReadOnly = true;
			detailsBox.Visible = false;
		}

		// For error detail dialogs
		public void Show(string title, string message, System.Exception exception)
		{
			// The icon is set again because CloseDialog clears dialogIcon after every close.
			this.MessageIcon = System.Windows.Forms.MessageBoxIcon.Hand;
			base.Show(title, message, DialogButtons.OK, new System.EventHandler(ErrorDialog_Action));
			this.BuildDetailsText(exception);
		}

		public void BuildDetailsText(System.Exception exception)
		{
			// ToString includes the exception type, message and stack trace.
			detailsBox.Text = exception.ToString();
		}

		private void cmdDetails_Action(object sender, System.EventArgs e)
		{
			ShowDetails(((TouchButton)sender).State);
		}

		/// <summary>
		/// Disposes the current art before loading the other one. The control's Size follows the
		/// new art, which reveals or hides the box, and Refresh repaints at once with the new
		/// background.
		/// </summary>
		private void ShowDetails(bool details)
		{
			dialogArtBmp.Dispose();
			if (details) {
				dialogArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage("ErrorDialog.png"));
				detailsBox.Visible = true;
			} else {
				dialogArtBmp = new System.Drawing.Bitmap(Resource.ResourceImage("DialogLarge.png"));
				detailsBox.Visible = false;
			}
			Size = dialogArtBmp.Size;
			this.Refresh();
		}
	
		private void ErrorDialog_Action(object sender, System.EventArgs e)
		{
			System.Windows.Forms.DialogResult dlgResult = DialogResult;
			switch (dlgResult){
				case System.Windows.Forms.DialogResult.OK:
				break;
				default:
					break;
			}
		}
	}

	/////////////////////////////////////////////////////////
	//
	// RadioBtnPad 
	//

	public class RadioBtnPad: EditPad
	{
		#region Properties
		/// <summary>
		/// The first radio is placed at (25, 25) and each later one radioHeight lower; index 2
		/// lands at 25 + 2 * 41 = 107.
		/// </summary>
		private const Int32 radioLeft = 25;
		private const Int32 radioTop = 25;

		private Int32 radioHeight = 41;
		/// <summary>
		/// Affects only radios added after the change.
		/// </summary>
		public Int32 RadioHeight {get {return radioHeight;} set{radioHeight = value;}}
		
		private System.Collections.ArrayList radioBtns = new System.Collections.ArrayList();
		private Int32 activeIndex;
		public Int32 ActiveIndex {get {return activeIndex;} set{activeIndex = value; ActivateRadio(activeIndex);}}
		public string SelectedText()
		{
			// Throws if no radios have been added, because the ArrayList index is out of range.
			TouchButton radioBtn = (TouchButton) radioBtns[activeIndex];
			return radioBtn.PostLabel;
		}

		#endregion

		#region Initialization

		/// <summary>
		/// A radio's index is its position in radioBtns. Selection resets to the first radio after
		/// every add, so a subclass adding several ends with index 0 active.
		/// </summary>
		protected void AddRadio(string label)
		{
			TouchButton radio = CreateRadioButton(label);
			radioBtns.Add(radio);
			radio.ButtonIndex = radioBtns.Count - 1;
			Int32 top = radioTop + radio.ButtonIndex * radioHeight;
			radio.SettingLocation = new System.Drawing.Point(radioLeft, top);
			ActivateRadio(0);
		}

		private TouchButton CreateRadioButton(string label)
		{
			TouchButton newRadio = new TouchButton();
			newRadio.Art = new TouchButtonArt("RadioNormal.png", "RadioDown.png");
			newRadio.Activation = UIControls.TouchButton.ActivationState.OnPress;
			newRadio.DownTextColor = System.Drawing.Color.Black;
			newRadio.UseBackColor = true;
			newRadio.BackColor = System.Drawing.Color.White;
			// Radios are non-momentary and send no notifications; ActivateRadio enforces that only
			// one is selected.
			newRadio.Notify = false;	// Don't send notification actions
			newRadio.Momentary = false;	// Only one radio button may be active
			newRadio.PostLabel = label;
			Controls.Add(newRadio);
			newRadio.BringToFront();    // Otherwise screen disappears
  
			newRadio.Action += new EventHandler(cmdRadio_Action);
			return newRadio;
		}
		#endregion

		private void cmdRadio_Action(object sender, System.EventArgs e)
		{
			ActivateRadio(((TouchButton)sender).ButtonIndex);
		}
		
		/// <summary>
		/// The chosen radio shows as pressed and is made InActive so that pressing it again does
		/// nothing; every other radio is cleared and re-enabled. With no radios the loop never runs
		/// and activeIndex stays unchanged.
		/// </summary>
		public void ActivateRadio(Int32 radioIndex)
		{
			foreach(TouchButton radio in radioBtns) {
				activeIndex = radioIndex;
				if (radio.ButtonIndex == radioIndex) {
					radio.State = true;			// Make it appear active
					radio.InActive = true;		// prevent its Action handler from notifying the containing pad
				}
				else {
					radio.State = false;
					radio.InActive = false;		// BEWARE! It becomes active ...
				}
			}
		}

	} // RadioBtnPad

////////////////////////////////////////////////////////////////
//
//  ButtonManager
//

	// Button Manager keeps track of the current button to allow the currently
	// selected button to be deactivated when a new button is selected.

	public class ButtonManager {
		/// <summary>
		/// Static fields shared by every button and dialog in the process.
		/// </summary>
		private static TouchButton currentButton;
		static private TouchButton previousModalButton;
		static bool modal;
		static System.Windows.Forms.Control modalControl;

		public ButtonManager() { }

		/// <summary>
		/// Passing false clears the modal control, whichever control makes the call.
		/// </summary>
		public static void ModalControl(System.Windows.Forms.Control theControl, bool state){
			modal = state;
			if (modal) modalControl = theControl; else modalControl = null;
		}

		/// <summary>
		/// If a modal button displaced another, the saved button is pressed again and becomes
		/// current; otherwise nothing happens.
		/// </summary>
		public static void ReleaseModal(TouchButton modalButton)
		{
			if (previousModalButton != null) {
				currentButton = previousModalButton;
				currentButton.State = true;
				previousModalButton = null;
			}
		}

		/// <summary>
		/// While modal, a button is accepted only if its direct parent is the modal control; a
		/// Dialog's buttons pass because they are its children. If another button is current and
		/// both are modal, the current one is saved and released. In every other case the current
		/// button's NextButtonPressed decides, and the new button becomes current only if that
		/// returns true.
		/// </summary>
		public static bool NotifyCurrentButton(TouchButton newButton)
		{
			if (modal && modalControl != newButton.Parent) // modal button was not pressed
				return false;
			bool nextButtonPressed = true;
			if (currentButton != null && currentButton != newButton) 
			{	
				if (newButton.Modal && currentButton.Modal && newButton != previousModalButton) {
					previousModalButton = currentButton;
					currentButton.State = false;
				}
				else nextButtonPressed = currentButton.NextButtonPressed();
			}
			if (nextButtonPressed) 
				currentButton = newButton;
			return nextButtonPressed;
		}
	} // ButtonManager
}
