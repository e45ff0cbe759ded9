/*
 * A numeric setting control edited through a NumPad, where each key press adds a digit to the
 * text. MaxValue sets how many whole digits are allowed, and StepValue sets how many decimals are
 * allowed. After each key, the NumPad's back, decimal and number keys are turned on or off to
 * match, and a key event carries the value when the text parses. ShowPad saves the current value.
 * EditComplete parses the text, falls back to that saved value on failure, clamps it and rounds it
 * to a step, and returns false when the value had to change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;

namespace UIControls
{
  public class NumberSettingControl : SettingControl
  {
  	const int notFound = -1;
  	
    float currentValue;
    float lastGoodValue;
    NumPad numPad;
    float minValue;
    float maxValue = 1000;
    float stepValue = 0.1f;
    int numberLength = 4;
    int decimalLength = 1;
    
    public NumberSettingControl(    
      EditPad       editPad, 
      Point         location,
      string        preLabel,
      string        postLabel )
      : base(editPad, location, preLabel, postLabel, "NumberNormal.png", "NumberDown.png")
    {
      // The edit pad given must be a NumPad, or this cast throws.
      numPad = (NumPad)editPad;
    }

    public float CurrentValue
    {
      get {return currentValue;}
      set
      {
        currentValue = value;
        this.Text = currentValue.ToString();
      }
    }

    public float MinValue
    {
      get {return minValue;}
      set {minValue = value;}
    }

    public float MaxValue
    {
      get {return maxValue;}
      set 
      {
        maxValue = value;
        // Example: MaxValue 250 gives three digits; values of 10000 or more leave numberLength
        // unchanged.
        if (maxValue < 10)
          numberLength = 1;
        else if (maxValue < 100)
          numberLength = 2;
        else if (maxValue < 1000)
          numberLength = 3;
        else if (maxValue < 10000)
          numberLength = 4;
      }
    }

    public float StepValue
    {
      get {return stepValue;}
      set 
      {
        stepValue = value;
        decimal step = (decimal)stepValue;    // the decimals the step itself has
        // Converting to decimal lets these remainder tests work in base ten: a step of 0.25 fails
        // at 1 and 10 and passes at 100, giving two decimals; steps with more than three decimals
        // leave decimalLength unchanged.
        if (step % 1 == 0)
          decimalLength = 0;
        else if (step * 10 % 1 == 0)
          decimalLength = 1;
        else if (step * 100 % 1 == 0)
          decimalLength = 2;
        else if (step * 1000 % 1 == 0)
          decimalLength = 3;
      }
    }

    public override void OnKey(
      int           keyIndex, 
      Keys          keyCode,
      string        keyString )
    {
      // The first key of an edit replaces the shown value, except Backspace, which trims it
      // instead.
      if (FirstKey)
      {
        if (keyCode != Keys.Back)
          this.Text = "";
        FirstKey = false;
      }

      // With a single whole digit, each key clears the text first, so only one digit is ever kept.
      if (numberLength == 1 && decimalLength == 0)
        this.Text = "";

      switch (keyCode)
      {
        case Keys.Back:
        {
          if (this.Text.Length > 0)
            this.Text = this.Text.Substring(0, this.Text.Length - 1);
          break;
        }
        case Keys.Decimal:
        {
          if (this.Text.Length == 0)
            this.Text = "0.";
          else if (DecimalLoc() == notFound)
            this.Text += ".";
          break;
        }
        default:
        {
          if (!MaxKeys())
            this.Text += NumString(keyCode);
          break;
        }
      }

      Invalidate();
      Update();
      SetActiveNumPadKeys();
      RaiseKeyEvent();
    }

    void RaiseKeyEvent()
    {
      try
      {
        // Text that does not parse raises no key event.
        float val = float.Parse(Text);
        RaiseKeyAction(new KeyEventArgs(val));
      }
      catch (Exception) {}
    }

    void SetActiveNumPadKeys()
    {
      numPad.BackInActive = false;
      numPad.DecimalInActive = false;
      numPad.NumberInActive = false;

      if (Text == "")
        numPad.BackInActive = true;
      if (DecimalLoc() != notFound || decimalLength == 0)
        numPad.DecimalInActive = true;
      if (MaxKeys())
        numPad.NumberInActive = true;
    }
    
    string  NumString(Keys keyCode)
    {
      string key = keyCode.ToString();
      // Keeps the last character of the key name, so D7 or NumPad7 yields 7.
      return key.Substring(key.Length-1, 1);
    }

    bool MaxKeys()
    {
      //if only one digit then user can select unlimitted number
      if (numberLength == 1)
        return false;
      
      int decLoc = DecimalLoc();
      //if no decimal then stop at numberLength
      if (decLoc == notFound)
        return Text.Length == numberLength;
      //else decimal present whole string may be larger than numberlength
      else
        return (Text.Length - decLoc) > decimalLength;
    }

    int DecimalLoc()
    {
      return Text.IndexOfAny(new char[] {'.'});
    }

    protected override void ShowPad()
    {
      lastGoodValue = currentValue;
      base.ShowPad ();
      // Whole-number steps never allow a decimal point.
      if (decimalLength == 0)
        numPad.DecimalInActive = true;
    }

    public override bool EditComplete()
    {
      float val;
      try
      {
        val = float.Parse(Text);
      }
      catch (Exception)
      {
        val = lastGoodValue;
      }
      CurrentValue = ApplyLimits(val);
      base.EditComplete();
      // Compares against the parsed or fallback value, so an entry that was clamped or rounded
      // returns false.
      if (CurrentValue != val)
        return false;
      return true;
    }

    float ApplyLimits(float newValue)
    {
      float newLimitedValue;

      if (newValue > maxValue)
        newLimitedValue = maxValue;
      else if (newValue < minValue)
        newLimitedValue = minValue;
      else
      {
        // Example: 1.27 with step 0.1 is 12.7 steps, which rounds to 13 steps and then to 1.3 at
        // one decimal.
        float valueSteps = (float)Math.Round(newValue/stepValue);
        newLimitedValue = (float)Math.Round(valueSteps*stepValue, decimalLength);
      }
      
      if (newLimitedValue != newValue)
        limitArgs = new SettingControl.LimitsEventArgs(true, newValue, newLimitedValue);

      return newLimitedValue;
    }
  }
}
