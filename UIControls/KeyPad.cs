/*
 * Builds an on-screen keyboard from SkinButtons on a SkinButtonPanel. keyCodes and keyTops are
 * parallel arrays, and each button's ButtonIndex indexes both. That index also fixes the key's
 * place on the grid. A press goes to the attached SettingControl as OnKey with the index and key
 * code. The caps key latches instead of acting, and Return also fires the OK action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	// Summary:
	//     Text entry pad (keyboard)
	public class KeyPad : EditPad
	{
		#region Data

		private const int buttonWidth = 50;
		private const int buttonHeight = 48;
		private const int btnsLeft = 7;
		private const int btnsTop = 11;
		private const int keysPerLine = 11;

		private SkinButton[] cmdKeys;
		/// <summary>
		/// Keep keyCodes and keyTops the same length and order. The 43 entries fill rows of 11, so
		/// the last row holds 10 keys and ends with Space at index 42.
		/// </summary>
		private Keys[] keyCodes = { Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.NumPad4, Keys.NumPad5,
									Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.NumPad0, Keys.Back,
									Keys.Q, Keys.W, Keys.E, Keys.R, Keys.T, Keys.Y, Keys.U, Keys.I, Keys.O, Keys.P, Keys.Subtract,
									Keys.A, Keys.S, Keys.D, Keys.F, Keys.G, Keys.H, Keys.J, Keys.K, Keys.L, Keys.Separator, Keys.Return,
									Keys.CapsLock, Keys.Z, Keys.X, Keys.C, Keys.V, Keys.B, Keys.N, Keys.M, Keys.Decimal, Keys.Space};
		private string[] keyTops = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "<",
									 "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P", "-",
									 "A", "S", "D", "F", "G", "H", "J", "K", "L", ",", "Ent",
									 "Aa", "Z", "X", "C", "V", "B", "N", "M", ".", "Space"};
		private int backIndex;
		private int capsIndex;

		#endregion Data

		#region Properties

		// Summary:
		//     Upper case letters when the caps key is down
		public bool Caps
		{
			// The caps button is created non-momentary, so State holds its latched on/off state.
			get { return cmdKeys[capsIndex].State; }
		}

		// Summary:
		//     Set key activity
		public bool BackInActive
		{
			set { cmdKeys[backIndex].InActive = value; }
		}
		public bool KeysInActive
		{
			set
			{
				// Back, CapsLock and Return are left out, so they stay usable while the other keys
				// are disabled.
				foreach (SkinButton cmd in cmdKeys)
					if (keyCodes[cmd.ButtonIndex] != Keys.Back && keyCodes[cmd.ButtonIndex] != Keys.CapsLock
						&& keyCodes[cmd.ButtonIndex] != Keys.Return)
						cmd.InActive = value;
			}
		}

		#endregion Properties

		#region Methods

		public KeyPad(string normalArt, string downArt, bool OKButton)
		{
			Initialize(normalArt, downArt, OKButton);
			// CreateButton casts SkinPanel to SkinButtonPanel, the type CreateSkin returns, so the
			// skin has to exist before the buttons are built.
			CreateButtons();
		}

		// Default pad with OK button
		public KeyPad()
			: this("KeyPadNormal.png", "KeyPadDown.png", true)
		{
		}

		protected override SkinPanel CreateSkin(string normalArt, string downArt)
		{
			return new SkinButtonPanel(this, normalArt, downArt);
		}

		public override void ShowPad(SettingControl setting)
		{
			// Clears any inactivity left by BackInActive or KeysInActive from an earlier use of
			// the pad.
			foreach (SkinButton cmd in cmdKeys)
				cmd.InActive = false;
			base.ShowPad(setting);
		}

		private void CreateButtons()
		{
			// Both indexes are found by search, so keys can be reordered in the arrays without
			// changing this code.
			backIndex = Array.IndexOf(keyCodes, Keys.Back);
			capsIndex = Array.IndexOf(keyCodes, Keys.CapsLock);
			cmdKeys = new SkinButton[keyCodes.Length];
			for (int i = 0; i < keyCodes.Length; i++)
				cmdKeys[i] = CreateButton(i);
			cmdKeys[capsIndex].Momentary = false;
		}

		private SkinButton CreateButton(int index)
		{
			SkinButton button = new SkinButton();
			button.ButtonIndex = index;
			button.Text = keyTops[index];
			int line = index / keysPerLine;
			int column = index % keysPerLine;
			// Space sits at column 42 % 11 = 9, and its double width covers columns 9 and 10.
			int width = (index == keyCodes.Length - 1) ? 2 * buttonWidth : buttonWidth;	// last key is the space bar
			button.Position = new Rectangle(btnsLeft + column * buttonWidth, btnsTop + line * buttonHeight, width, buttonHeight);
			button.Action += new EventHandler(cmdKey_Action);
			button.ParentSkin = (SkinButtonPanel)SkinPanel;
			((SkinButtonPanel)SkinPanel).SkinButtons.Add(button);
			return button;
		}

		protected void cmdKey_Action(object sender, EventArgs e)
		{
			int index = ((SkinButton)sender).ButtonIndex;
			// A caps press only toggles its own state. With no SettingControl attached, nothing is
			// sent.
			if (index == capsIndex || SettingControl == null)
				return;
			SettingControl.OnKey(index, keyCodes[index], "");
			// Return is first passed on as a key and then closes the pad as OK would, with a null
			// sender.
			if (keyCodes[index] == Keys.Return)
				cmdOK_Action(null, null);
		}

		#endregion Methods
	}
}
