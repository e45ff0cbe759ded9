/*
 * Implements a text field edited from a pop-up KeyPad. Each key press arrives in OnKey, which maps
 * the key code to text, honours the pad's Caps state and stops adding characters once the rendered
 * text is wider than MaxWidth. After every key, it enables or disables the pad's Back and
 * character keys to match. EditComplete releases the modal hold and commits Text into
 * CurrentValue.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace UIControls
{
	public class KeySettingControl : SettingControl
	{
		private string currentValue;
		private	KeyPad	keyPad;

		public int MaxWidth;

		public KeySettingControl(EditPad editPad, Point location, string preLabel, string postLabel) 
			: base(editPad, location, preLabel, postLabel, "DialogSettingNormal.png", "DialogSettingDown.png")
		{
			// The cast requires the pad passed in to be a KeyPad.
			keyPad = (KeyPad)editPad;

			this.Modal = true;

			// The width limit defaults to 102 pixels less than the background art.
			MaxWidth = Art.Size.Width - 102;

			LabelCenterOffset = new Point(26, 0);
		}

		#region Properties

		public string CurrentValue
		{
			get
			{
				return currentValue;
			}

			set
			{
				currentValue = value;
				Text = currentValue;
			}
		}

		#endregion

		public override void OnKey(int keyIndex, Keys keyCode, string keyString)
		{
			// The first key after editing starts replaces the existing text, except Backspace,
			// which edits it instead.
			if (FirstKey)
			{
				if (keyCode != Keys.Back)
					Text = "";

				FirstKey = false;
			}

			if (keyCode == Keys.Back)
			{
				if (Text.Length > 0)
					Text = Text.Substring(0, Text.Length - 1);
			}
			else if (!MaxKeys())
			{
				string keyText;

				// Keys.None means the pad supplied the literal character in keyString, and Return
				// adds nothing.
				switch (keyCode)
				{
					case Keys.Space:
						keyText = " ";
						break;
					case Keys.None:
						keyText = keyString;
						break;
					case Keys.Decimal:
						keyText = ".";
						break;
					case Keys.Separator:
						keyText = ",";
						break;
					case Keys.Return:
						keyText = "";
						break;
					case Keys.Subtract:
						keyText = "-";
						break;
					default:
						keyText = CodeToString(keyCode);
						break;
				}

				if (!keyPad.Caps)
					keyText = keyText.ToLower();

				Text += keyText;
			}

			Invalidate();
			Update();

			SetActiveNumPadKeys();
		}

		private void SetActiveNumPadKeys()
		{
			keyPad.BackInActive = false;
			keyPad.KeysInActive = false;

			if (Text == "")
				keyPad.BackInActive = true;

			if (MaxKeys())
				keyPad.KeysInActive = true;
		}

		private string CodeToString(Keys keyCode)
		{
			string keyName = keyCode.ToString();

			// For example, "NumPad7" becomes "7".
			if (keyName.StartsWith("NumPad"))
				return keyName.Substring(keyName.Length - 1, 1);

			return keyName;
		}

		/// <summary>
		/// The width is measured before the new key is appended, so the last accepted character can
		/// carry the text past MaxWidth.
		/// </summary>
		private bool MaxKeys()
		{
			Graphics g = CreateGraphics();

			int width = StringWidth(g, Text);

			g.Dispose();

			return (width > MaxWidth);
		}

		/// <summary>
		/// Collapse the pop up pad
		/// Unused base for keypads, used by setting controls
		/// </summary>
		/// <returns></returns>
		public override bool EditComplete()
		{
			ButtonManager.ReleaseModal(this);
			CurrentValue = Text;
			Parent.Focus();

			return base.EditComplete();
		}
	}
}
