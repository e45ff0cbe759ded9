/*
 * Hosts a Dialog control in a borderless black form that matches the control's size and sits
 * horizontally centred in a 640-pixel width at y = 94. Both constructors run InitializeComponent
 * and then Initialize, which parents the control and hooks its DialogAction and Resize events.
 * Show opens the form modally and ShowOnTop opens it without blocking. When the control acts,
 * Close_Handler closes the form and then calls the callback that the last Show stored.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using UIControls;

namespace Modulus
{
	public class DialogFrm : Form
	{
		protected Dialog dialogControl;

		private System.ComponentModel.IContainer components;

		private event EventHandler dialogAction;

		public DialogFrm()
		{
			InitializeComponent();
			dialogControl = new Dialog("DialogLarge.png");
			Initialize();
		}

		public Dialog DialogControl
		{
			get
			{
				return dialogControl;
			}
		}

		public DialogFrm(Dialog dialogControl)
		{
			InitializeComponent();
			this.dialogControl = dialogControl;
			Initialize();
		}

		private void Initialize()
		{
			BackColor = Color.Black;
			base.StartPosition = FormStartPosition.Manual;
			base.Size = dialogControl.Size;
			// For a 420-pixel-wide dialog: (640 - 420) / 2 = 110, so the form is placed at (110,
			// 94).
			base.Location = new Point((640 - Width) / 2, 94);
			Visible = false;
			dialogControl.SetParent(this);
			dialogControl.Location = new Point(0, 0);
			dialogControl.Modal = true;
			// Any action on the control closes this form, and Close_Handler then forwards it to
			// the stored callback.
			dialogControl.DialogAction += Close_Handler;
			dialogControl.Resize += dialogControl_Resize;
		}

		/// <summary>
		/// Keeps the form the same size as the control when the control is resized after
		/// construction.
		/// </summary>
		protected virtual void dialogControl_Resize(object sender, EventArgs e)
		{
			base.Size = dialogControl.Size;
		}

		public void Show(string title, string message, int helpKey, DialogButtons dialogButtons, EventHandler dialogAction)
		{
			// Stored so that Close_Handler can call it. A later Show or ShowOnTop replaces it.
			this.dialogAction = dialogAction;
			dialogControl.Show(title, message, helpKey, dialogButtons, Close_Handler);
			base.TopMost = true;
			// Blocks until the form is closed.
			ShowDialog();
		}

		public void ShowOnTop(string title, string message, int helpKey, DialogButtons dialogButtons, EventHandler dialogAction)
		{
			this.dialogAction = dialogAction;
			dialogControl.Show(title, message, helpKey, dialogButtons, Close_Handler);
			base.TopMost = true;
			// Returns at once. The callback runs later, when the control acts.
			base.Show();
		}

		public void Show(string title, string message, Exception exception)
		{
			((ErrorDialog)dialogControl).BuildDetailsText(exception);
			Show(title, message, -1, DialogButtons.Cancel, null);
		}

		public MessageBoxIcon MessageIcon
		{
			set
			{
				dialogControl.MessageIcon = value;
			}
		}

		private void Close_Handler(object sender, EventArgs args)
		{
			// The form closes before the callback runs. The callback gets this form as sender and
			// null arguments.
			Close();
			if (dialogAction != null)
			{
				dialogAction(this, null);
			}
		}

		public DialogResult DialogResult
		{
			get
			{
				// Returns the result held by the Dialog control, which hides the form's own
				// DialogResult.
				return dialogControl.DialogResult;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new SizeF(96f, 96f);
			AutoScaleMode = AutoScaleMode.Dpi;
			base.ClientSize = new Size(420, 172);
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DialogFrm";
			Text = "DialogFrm";
			ResumeLayout(false);
		}
	}
}
