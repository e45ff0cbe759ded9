using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
	/// <summary>
	/// A TouchButton that toggles on press and opens its EditPad while down; State true means the
	/// control is being edited.
	/// </summary>
	public class SettingControl : TouchButton
	{
		private const int labelTop = 5;
		private EditPad editPad;
		private bool firstKey;
		private bool closePadOnEdit = true;
		private bool firstDecimal;
		protected LimitsEventArgs limitArgs;

		public EditPad EditPad
		{
			get { return editPad; }
			set { editPad = value; }
		}

		/// <summary>
		/// Return limits event args to determine actions.
		/// </summary>
		public event EditedEventHandler EditedAction;

		/// <summary>
		/// Send information about keypad action to parent.
		/// </summary>
		public event KeyEventHandler KeyAction;

		/// <summary>
		/// If true, the keyboard lets the user add a '.' char to show that the
		/// value is a float type.
		/// </summary>
		public bool FirstDecimal
		{
			get { return firstDecimal; }
			set { firstDecimal = value; }
		}

		/// <summary>
		/// The first key in the number sequence is treated special for a
		/// number where the Editpad is first shown versus clicking on it
		/// multiple times to append digits to the number.
		/// </summary>
		public bool FirstKey
		{
			get { return firstKey; }
			set { firstKey = value; }
		}

		/// <summary>
		/// Editpad is closed on edit.  Edit happens if clicked on a single
		/// radio button.  Turn off when exiting editpad control causes
		/// problems.
		/// </summary>
		public bool ClosePadOnEdit
		{
			get { return closePadOnEdit; }
			set { closePadOnEdit = value; }
		}

		public SettingControl(EditPad editPad,
			Point location, string preLabel, string postLabel,
			string normalArt, string downArt)
		{
			this.editPad = editPad;
			this.PreLabel = preLabel;
			this.PostLabel = postLabel;
			CenterLabelHoriz = true;
			CenterLabelVert = false;
			LabelLocation = new Point (0,labelTop);
			InitSetting(location);
			this.Art = new TouchButtonArt(normalArt, downArt);
		}

		/// <summary>
		/// Setting State does not raise Action, so the pad is opened or closed here directly.
		/// </summary>
		public bool Editing
		{
			get { return State; }
			set
			{
				State = value;
				if (value)
					ShowPad();
				else
					EditComplete();
			}
		}

		private void InitSetting(Point location)
		{
			Activation = ActivationState.OnPress;
			Momentary = false;
			this.BackColor = Color.Silver;
			UseBackColor = true;
			SettingLocation = location;
			SetActionHandler();
		}

		protected virtual void SetActionHandler()
		{
			Action += new EventHandler(cmdSetting_Action);
		}

		private void cmdSetting_Action(object sender, EventArgs e)
		{
			// reports State of of the object
			if (((TouchButton) sender).State == true)
				ShowPad();
			else
				EditComplete();
		}

		protected virtual void ShowPad()
		{
			// Both flags are reset each time the pad opens, so the first key after opening is
			// handled as the start of a new entry.
			FirstKey = true;
			FirstDecimal = true;
			if (editPad != null)
				editPad.ShowPad(this);
		}

		/// <summary>
		/// Virtual method that is called with each key written to the
		/// editpad keyboard event.
		/// </summary>
		/// <param name="keyIndex"></param>
		/// <param name="keyChar"></param>
		/// <param name="keyString"></param>
		public virtual void OnKey(int keyIndex, Keys keyChar, string keyString)
		{
		}

		/// <summary>
		/// User hit the entry button, close the pad and return.
		/// </summary>
		/// <returns></returns>
		public virtual bool EditComplete()
		{
			// With a pad and ClosePadOnEdit, EditedAction is raised only if the pad was visible.
			// Otherwise the control repaints and always raises it. Always returns true.
			if (editPad != null && ClosePadOnEdit)
			{
				State = false;
				if (editPad.Visible)
				{
					editPad.Close();
					RaiseEditedAction();
				}
			}
			else	// Still repaint associated display
			{
				this.Invalidate();
				RaiseEditedAction();
			}
			return true;
		}

		/// <summary>
		/// Next button was pressed on the user display or keypad is editing.
		/// </summary>
		/// <returns></returns>
		public override bool NextButtonPressed()
		{
			bool success = true;
			
			// A modal control that is still down returns false, so the current button does not
			// move on.
			if (Modal)	// Modal?
				if (State) // Still selected
					return false;	// Stay with this button until it is deselected
			// Not modal.  Close the pad before allowing move to another button
			if (editPad != null && editPad.Visible)
				success = EditComplete();
			return success;
		}

		/// <summary>
		/// Sends out a report for every key pressed in the pad.
		/// </summary>
		protected void RaiseKeyAction(KeyEventArgs keyArgs)
		{
			if (KeyAction != null)
				KeyAction(this, keyArgs);
		}

		/// <summary>
		/// Call when editing is complete to report the limits result.
		/// </summary>
		protected void RaiseEditedAction()
		{
			// With no limits result set, listeners get "in limits" with zero values. The result is
			// cleared afterwards so it never carries into the next edit.
			if (limitArgs == null)
				limitArgs = new LimitsEventArgs(false, 0, 0);
			if (EditedAction != null)
				EditedAction(this, limitArgs);
			limitArgs = null;
		}

		#region Inner Classes
		public class LimitsEventArgs : EventArgs
		{
			public bool OutOfLimits;
			public float EditValue;
			public float ReplaceValue;
			public LimitsEventArgs(bool outOfLimits, float editValue, float replaceValue)
			{
				this.OutOfLimits = outOfLimits;
				this.EditValue = editValue;
				this.ReplaceValue = replaceValue;
			}
		}

		public delegate void EditedEventHandler(object sender, LimitsEventArgs le);

		public class KeyEventArgs : EventArgs
		{
			public float EditValue;
			public KeyEventArgs(float editValue)
			{
				EditValue = editValue;
			}
		}

		public delegate void KeyEventHandler(object sender, KeyEventArgs ke);

		#endregion
	}

	/// <summary>
	/// Control onject that works directly with an EnumPad object objects.  This control offers only
	/// a choice of items that are possible to use in the enum set.
	/// </summary>
	public class EnumSettingControl : SettingControl
	{
		string[] valueArray;
		int currentValueIndex;
		EnumPad enumPad;

		public EnumSettingControl(EditPad editPad,
			Point location, string preLabel, string postLabel)
			: base(editPad, location, preLabel, postLabel,
			"EnumNormal.png", "EnumDown.png")
		{
			// editPad must be an EnumPad, or the cast throws. A null pad leaves enumPad null, and
			// ShowPad would then throw.
			enumPad = (EnumPad) editPad;
		}

		public string [] ValueArray
		{
			set { valueArray = value; }
		}


		public int CurrentValueIndex
		{
			get { return currentValueIndex; }
			// ValueArray must be set first, and the index must be within it, or the lookup throws.
			set
			{
				currentValueIndex = value;
				this.Text = valueArray[currentValueIndex];
			}
		}

		public string CurrentValue
		{
			get { return valueArray[currentValueIndex]; }
		}

		/// <summary>
		/// Called when the user selects (by causing OnClick event) a different
		/// EnumPad control.
		/// </summary>
		/// <param name="keyIndex"></param>
		/// <param name="keyChar"></param>
		/// <param name="keyString"></param>
		public override void OnKey(int keyIndex, Keys keyChar, string keyString)
		{
			// The key index from the pad is used directly as an index into valueArray.
			CurrentValueIndex = keyIndex;
		}


		/// <summary>
		/// Called when this control is selected by the user.  It draws the EnumPad
		/// base on the valueArray and that is the display.
		/// </summary>
		protected override void ShowPad()
		{
			// The buttons are rebuilt from the current values before the base opens the pad.
			enumPad.CreateButtons(valueArray);
			base.ShowPad();
		}
	}
}
