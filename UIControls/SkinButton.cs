/*
 * A button drawn on a SkinButtonPanel rather than being a control itself. The panel forwards mouse
 * events: MouseDown hit-tests Position and fires Action, and MouseUp redraws the button. Momentary
 * buttons look pressed only while held, while others toggle State on each press.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIControls
{
  class SkinButton
  {
    public Rectangle Position = new Rectangle();
    public bool InActive = false;
    public SkinButtonPanel ParentSkin;
    public int ButtonIndex;

    public event EventHandler Action;

    //new in version 1,4: Momentary buttons
    public bool Momentary = true;

    public string Text;
    public bool State = false;

    internal bool MouseDown(MouseEventArgs e)
    {
      if(InActive)
        return(false);

      if(Position.Contains(e.X, e.Y)) {
        //new v1.4: check momentary
        if (Momentary)
        {
          State = true;
        }
        else
        {
          // A non-momentary button flips between down and up on each press and stays that way
          // after release.
          State = !State;
        }
        DoAction();
        return(true);
      }
      return(false);
    }

    internal void MouseUp(MouseEventArgs e)
    {
      //new v1.4: check momentary
      if (Momentary)
      {
        this.State = false;
      }
      ParentSkin.DrawButton(this);
    }

    internal void MouseMove(MouseEventArgs e)
    {
    }

    public void DoAction()
    {
        Sounds action = new Sounds();
        action.Action();

      // The redraw happens before the handlers run, so the new state shows even if a handler is
      // slow.
      ParentSkin.DrawButton(this);
      // Handle Action
      try
      {
				// Exceptions thrown by Action handlers are swallowed here.
				if(Action != null)
					Action(this, new EventArgs());
			}
			catch {}
    }
  }
}
