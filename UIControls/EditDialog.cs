/*
 * Provides a dialog holding a single on-screen-keyboard text field, centred horizontally, with a
 * small message font below it. The dialog's properties pass straight through to the field. Closing
 * the dialog first ends editing so the typed text is committed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	/// <summary>
	/// Edit Dialog
	/// </summary>
	public class EditDialog : Dialog
	{
		//constant definitions
		private const int settingLeft = 10;
		private const int settingTop = 40;
		private const int messageTop = 90;

		private KeyPad keyPad = new KeyPad();
		protected KeySettingControl cmdEditText;

		private Color dialogFaceColor = Color.FromArgb(224, 228, 226);


		#region Constructors

		public EditDialog() : base()
		{
			Initialize();
		}

        /// <summary>
        /// Reads and writes the base class's modal field directly, so the dialog's modality can be
        /// changed after construction.
        /// </summary>
        public override bool Modal
        {
            get { return modal; }
            set { modal = value; }
        }

		public EditDialog(String dialogArtResource)
			: base(dialogArtResource)
		{
			Initialize();
		}

		public void Initialize()
		{
			Font dialogMessageFont = new Font("Tahoma", 8, FontStyle.Regular);
			Font dialogEditFont = new Font("Tahoma", 14, FontStyle.Regular);

			Point locCmd = new Point(settingLeft, settingTop);

			cmdEditText = new KeySettingControl(keyPad, locCmd, "", "");
			this.Controls.Add(cmdEditText);
			cmdEditText.BringToFront();

			// The field is created at settingLeft, then recentred once its width is known; for
			// example, a 400-wide dialog and a 300-wide field give X = 50.
			locCmd.X = (Width - cmdEditText.Width) / 2;

			cmdEditText.SettingLocation = locCmd;
			cmdEditText.BackColor = dialogFaceColor;
			cmdEditText.SetLabelFont(dialogEditFont);

			this.MessageTop = messageTop;

			this.MessageFont = dialogMessageFont;

			this.TabIndex = settingLeft;
		}
		#endregion

		/// <summary>
		/// The key pad gets the same parent as the dialog, so it pops up over that parent rather
		/// than inside the dialog.
		/// </summary>
		public override void SetParent(Control parent)
		{
			keyPad.SetParent(parent);
			base.SetParent(parent);
		}

		public bool Editing
		{
			get
			{
				return cmdEditText.Editing;
			}

			set
			{
				cmdEditText.Editing = value;
			}
		}

		public string PreLabel
		{
			set
			{
				cmdEditText.PreLabel = value;
			}
		}

		public int MaxWidth
		{
			set
			{
				cmdEditText.MaxWidth = value;
			}
		}

		public string EditText
		{
			get
			{
				return cmdEditText.Text;
			}

			set
			{
				cmdEditText.Text = value;
				cmdEditText.Refresh();
			}
		}

		protected override void CloseDialog()
		{
			// EditComplete copies the typed text into CurrentValue before the dialog goes away.
			cmdEditText.EditComplete();
			base.CloseDialog();
		}
	}
}
