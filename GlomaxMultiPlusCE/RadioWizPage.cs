/*
 * A wizard page with body text, a prompt line and a group of radio-style buttons, of which at most
 * one is selected. AddRadio builds each button, numbers it by its position in radioBtns and places
 * it. Pressing a button goes through cmdRadio_Action to ActivateRadio, which marks the chosen
 * button, clears the others and records ActiveIndex. RadioNormalArt and RadioDownArt are read when
 * each button is created, so they must be changed before AddRadio is called.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using UIControls;

namespace Modulus
{
	public class RadioWizPage : WizardPage
	{
    // text and body text location
    private const int bodyTextLeft = 20, bodyTextTop = 20, bodyTextWidth = 420, bodyTextHeight = 284;

    // radio positions
    private const int radioLeft = 40, radioTop = 120, radioHeight = 45;

    // Press Text
    private const int pressTextTop = 304, pressTextHeight = 40;

    // controls
    private TouchLabel bodyText;
    private TouchLabel pressText;

    // artwork
    public string RadioNormalArt;
    public string RadioDownArt;

    public string BodyText
    {
      set { this.bodyText.Text = value; }
    }

    public string PressText
  	{
  		set { this.pressText.Text = value; }
  	}
    
    /// <summary>
    /// Written by ActivateRadio and by callers such as RunWizard.ResetPage. Setting it directly
    /// does not change any button's look.
    /// </summary>
    public int ActiveIndex;

    // radio buttons group and state control
    protected ArrayList radioBtns = new ArrayList();		

		public RadioWizPage(Control parent, string title ): base( parent, title )
    {
      bodyText	= new TouchLabel();
      bodyText.Location = new Point(bodyTextLeft, bodyTextTop);
      bodyText.Size = new Size(bodyTextWidth, bodyTextHeight);
      bodyText.Font = Guide.MediumFont;
      Controls.Add(bodyText);

      pressText = new TouchLabel();
      pressText.Location = new Point(bodyTextLeft, pressTextTop);
      pressText.Size = new Size(bodyTextWidth, pressTextHeight);
      pressText.Font = new Font("Tahoma", 12, FontStyle.Regular);
      Controls.Add(pressText);

      RadioNormalArt = "WizRadioNormal.png";
      RadioDownArt = "WizRadioDown.png";
    }

    /// <summary>
    /// Stacks the new radio below the earlier ones and then reselects button 0, so adding a radio
    /// discards any earlier selection.
    /// </summary>
    public void AddRadio(string label)
    {
      TouchButton radio = CreateRadioButton(label);

      radioBtns.Add(radio);
      // The index equals the list position: the first radio is 0 and the third is 2. ActivateRadio
      // matches on this value.
      radio.ButtonIndex = radioBtns.Count - 1;
    
      // For example, index 2 gives a top of 120 + 2 × 45 = 210.
      int topValue = radioTop + ( radio.ButtonIndex * radioHeight);
      radio.SettingLocation = new Point(radioLeft,  topValue);

      // set the button state
      ActivateRadio(0);
    }
    
    /// <summary>
    /// Same as AddRadio(label), but at a caller-given position; it also resets the selection to
    /// button 0.
    /// </summary>
    public void AddRadio(string label, int leftLocation, int topLocation)
    {
      TouchButton radio = CreateRadioButton(label);
      
      radioBtns.Add(radio);
      radio.ButtonIndex = radioBtns.Count - 1;
      
      radio.SettingLocation = new Point( leftLocation, topLocation);
      
      // set the button state
      ActivateRadio(0);
    }

    private TouchButton CreateRadioButton(string label)
    {
      TouchButton radio = new TouchButton();
      radio.Art = new TouchButtonArt(RadioNormalArt, RadioDownArt);
      radio.Activation = TouchButton.ActivationState.OnPress;
      radio.DownTextColor = Color.Black;
      radio.UseBackColor = true;
      radio.BackColor = this.BackColor;

      // Non-momentary buttons stay down once pressed, which lets State show the selection.
      radio.Momentary = false; // on/off
      radio.Notify = false;
      radio.PostLabel = label;

      Controls.Add(radio);
      radio.BringToFront();
      radio.Action += new EventHandler(cmdRadio_Action);
      return radio;
    }

    /// <summary>
    /// Setting the colour also recolours every child control already added. Radios created later
    /// copy this.BackColor in CreateRadioButton.
    /// </summary>
    public override Color BackColor
    {
      get { return base.BackColor; }
      set
      { 
      
          base.BackColor = value;
          foreach(Control c in this.Controls)
            c.BackColor = value;
 
      }
    }

    /// <summary>
    /// Virtual so that derived pages can react to a press. The sender is always one of this page's
    /// TouchButtons, because only CreateRadioButton wires this handler.
    /// </summary>
    protected virtual void cmdRadio_Action(object sender, EventArgs e)
    {
      // terminator de costello, only one can live
      ActivateRadio(((TouchButton)sender).ButtonIndex);
    }

    /// <summary>
    /// Sets State and InActive to true on the button whose index matches and to false on all
    /// others. ActiveIndex is assigned inside the loop, so it stays unchanged when there are no
    /// radios. An index with no matching button clears every button.
    /// </summary>
    public void ActivateRadio(int radioIndex)
    {
      foreach(TouchButton radioBtn in radioBtns)
      {
        ActiveIndex = radioIndex;
        if(radioBtn.ButtonIndex == radioIndex)
        {
          radioBtn.State = true;
          radioBtn.InActive = true;
        }
        else
        {
          radioBtn.State = false;
          radioBtn.InActive = false;
        }
      }
    }
	}
}
