/*
 * Twelve-key numeric pad with digits, a decimal point and backspace, laid out three to a row on a
 * SkinButtonPanel. keyCodes, numKeyTops and cmdNumbers share one index, the ButtonIndex. That
 * index maps a physical key to its button and is passed, with its key code, to the setting's
 * OnKey. A key pressed while its button is inactive plays a deny tone instead of acting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	// Summary:
	//     Numeric entry pad
	public class NumPad : EditPad
	{
		#region Data

		private const int buttonWidth = 55;
		private const int buttonHeight = 49;
		private const int btnsLeft = 7;
		private const int btnsTop = 11;
		
		private SkinButton[] cmdNumbers;
		private Keys[] keyCodes = { Keys.NumPad7, Keys.NumPad8, Keys.NumPad9,
									Keys.NumPad4, Keys.NumPad5, Keys.NumPad6,
									Keys.NumPad1, Keys.NumPad2, Keys.NumPad3,
									Keys.NumPad0, Keys.Decimal, Keys.Back};
		private char[] numKeyTops = { '7', '8', '9', '4', '5', '6', '1', '2', '3', '0', '.' };

		#endregion Data

		#region Properties

		// Summary:
		//     Set key activity
		public bool BackInActive
		{
			set
			{
				// Index 11 is backspace and index 10 the decimal point; indexes 0 to 9 are the
				// digits.
				cmdNumbers[11].InActive = value;
			}
		}
		public bool DecimalInActive
		{
			set
			{
				cmdNumbers[10].InActive = value;
			}
		}
		public bool NumberInActive
		{
			set
			{
				for (int i = 0; i < 10; i++)
					cmdNumbers[i].InActive = value;
			}
		}

		#endregion Properties

		#region Methods

		public NumPad(string normalArt, string downArt, bool OKButton)
		{
			// Initialize runs first so that SkinPanel exists and, through the overridden
			// CreateSkin, is the SkinButtonPanel that CreateButton casts to.
			Initialize(normalArt, downArt, OKButton);
			CreateButtons();
			KeyDown += new KeyEventHandler(NumPad_KeyDown);
		}

		// Summary:
		//     Process key on the pad
		private void NumPad_KeyDown(object sender, KeyEventArgs e)
		{
			if (Visible)
			{
				SkinButton button = FindKey(e);
				if (button != null)
				{
					if (button.InActive)
					{
						// play key deny tone
						Sounds denyTone = new Sounds();
						denyTone.Miss();
					}
					else
						button.DoAction();
				}
			}
		}

		protected override SkinPanel CreateSkin(string normalArt, string downArt)
		{
			return new SkinButtonPanel(this, normalArt, downArt);
		}

		// Default pad with OK button
		public NumPad()
			: this("NumPadNormal.png", "NumPadDown.png", true)
		{
		}

		public override void ShowPad(SettingControl setting)
		{
			// Clears inactive flags left over from an earlier edit before the pad is shown.
			ActivateAllKeys();
			base.ShowPad(setting);
		}

		private void ActivateAllKeys()
		{
			foreach (SkinButton cmd in cmdNumbers)
				cmd.InActive = false;
		}

		private void CreateButtons()
		{
			cmdNumbers = new SkinButton[keyCodes.GetLength(0)];
			for (int i = 0; i < keyCodes.GetLength(0); i++)
				cmdNumbers[i] = CreateButton(i);
		}

		private SkinButton CreateButton(int index)
		{
			SkinButton button = new SkinButton();
			button.ButtonIndex = index;
			// Row and column come from the index. Example: index 10, the decimal point, is row 3,
			// column 1, giving x 7 + 55 = 62 and y 11 + 3 × 49 = 158.
			int hindex = index / 3;	// divided by button count per line
			int vindex = index % 3;	// remainder
			button.Position = new Rectangle(NumPad.btnsLeft + (vindex * NumPad.buttonWidth), NumPad.btnsTop + (hindex * NumPad.buttonHeight), NumPad.buttonWidth, NumPad.buttonHeight);
			button.Action += new EventHandler(cmdNum_Action);
			button.ParentSkin = (SkinButtonPanel) SkinPanel;
			((SkinButtonPanel) SkinPanel).SkinButtons.Add(button);
			return button;
		}

		protected void cmdNum_Action(object sender, EventArgs e)
		{
			int index = ((SkinButton)sender).ButtonIndex;
            if (SettingControl != null)
            {
                // Nothing happens without a setting; an empty string is passed as the third
                // argument of OnKey.
                SettingControl.OnKey(index, keyCodes[index], "");
            }
		}

		// Find the button with matching key action
		private SkinButton FindKey(KeyEventArgs e)
		{
			Keys keyCode = e.KeyCode;
			if (e.KeyValue == 190)
				keyCode = Keys.Decimal;		// Normal decimal key = 190

			foreach (SkinButton cmd in cmdNumbers)
			{
				if (keyCode == keyCodes[cmd.ButtonIndex])
					return cmd;
			}

			// if no match, try match to the character printed on the key
			for (int i = 0; i < numKeyTops.Length; i++)
			{
				// The fallback compares the key value with the key-top character, so a key value
				// of 55 matches '7' at index 0. Backspace has no key top and is found only by its
				// key code.
				if ((UInt16)e.KeyValue == numKeyTops[i])
					return cmdNumbers[i];
			}
			return null;
		}

		#endregion Methods
	}
}
