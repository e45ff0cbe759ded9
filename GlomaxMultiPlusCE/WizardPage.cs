using System.Drawing;
using System.Windows.Forms;

using UIControls;
namespace Modulus
{
	/// <summary>
	/// One wizard page occupying the area right of the progress panel and below the banner. It adds
	/// itself to the parent in the constructor.
	/// </summary>
	public class WizardPage : Control
	{
    // positions
    private const int wizPageLeft = 180, wizPageTop = 76, wizPageWidth = 460;
    protected const int wizPageHeight = 344;

    // wizard data
    public string Title;
    public string Result;
    public int SubPageIndex;

    private bool active;

    private Help.Keys helpKey = Help.Keys.Home;
    public virtual Help.Keys HelpKey
    {
      get { return helpKey; }
      set { helpKey = value; }
    }
    
    public WizardPage(Control parent, string title)
    {
      Location = new Point(wizPageLeft, wizPageTop);
      Size = new Size(wizPageWidth, wizPageHeight);
      parent.Controls.Add(this);
      BackColor = Guide.WizBackColor;
      Title = title;

      MouseDown += new MouseEventHandler(WizardPage_MouseDown);
    }

    public virtual bool Active
    {
      get { return active; }
      // All pages share one location, so z-order decides which page is visible. The active page is
      // brought to the front.
      set { 
        active = value;
        if(active)
          BringToFront();
        else
          SendToBack();
      }
    }

    // called by both next and back to get list of user settings
    public virtual string[] GetSubTitles(bool preActive)
    {
      // Returns null unless preActive is true and Result is set.
      if(Result == null || (! preActive))
        return null;

      string[] subTitles = {Result};
      return subTitles;
    }

    // go to this page from the next page, reset if you are done
    public virtual bool PrevPage()
    {
      // Returning false tells the wizard to move to the previous page. Overrides return true when
      // they handled the step themselves.
      Active = false;
      return false;
    }

    // go to this page from the previous page
    public virtual bool NextPage()
    {
      Active = false;
      return false;
    }

    // called by the review page to get the result of these pages
    // array list index == sub title index
    // each array contains one ore more similiar strings
    public virtual string[] GetSubValues(int SubTitleIndex)
    {
       return null;
    }

    // return to the starting state
    public virtual void Reset()
    {
      // Sets the field directly, so z-order is unchanged and Active overrides are not called.
      active = false;
    }

    protected void WizardPage_MouseDown(object sender, MouseEventArgs e)
    {
      if(! Sleep.EndSleepMode())
      {
        Sounds s = new Sounds();
        s.Miss();
      }
    }
  }
}
