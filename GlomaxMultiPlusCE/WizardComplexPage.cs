/*
 * A radio page split into subPageCount sub-pages, tracked by SubPageIndex. Next and Back first
 * call SaveSetting for the current sub-page; false keeps the wizard where it is. Otherwise the
 * page steps within its sub-pages and returns true so WizardBase stays put, or at either end
 * defers to WizardPage, which deactivates and returns false. Activation loads the subtitle and
 * value strings through virtual hooks, and Reset or leaving backwards clears them.
 */
using System.Windows.Forms;

using UIControls;

using log4net;

namespace Modulus
{
	public class WizardComplexPage : RadioWizPage
	{
    
    // set relating to subTitles and subValues
    protected string[] subTitles;
    protected string[][] subValues;
    protected int subPageCount;

		public WizardComplexPage(Control parent, string title ): base( parent, title )
    {
      CreateControls();
    }

    protected virtual void CreateControls()
    {
    }

    public override bool Active
    {
      set { 
        base.Active = value; 
        // Strings are loaded only on activation, before SubPageChanged draws the current sub-page.
        if(value)
        {
          SetStrings();
          SubPageChanged();
        }
      }
    } 

    public override bool PrevPage()
    {
      // Returning true tells WizardBase the step was handled, so a rejected setting blocks
      // navigation.
      if(! SaveSetting( SubPageIndex ))
        return true;

      if(SubPageIndex > 0)
      {
        SubPageIndex--;
        SubPageChanged();
        return true;
      }
      else
      {
        ClearStrings();
        return base.PrevPage();
      }
    }

    public override bool NextPage()
    {
      if(! SaveSetting( SubPageIndex ))
        return true;

      if(SubPageIndex < (subPageCount - 1))
      {
        SubPageIndex++;
        SubPageChanged();
        return true;
      }
      else
      {
        // Deactivates before the final SubPageChanged; with false the setter skips reloading
        // strings.
        Active = false;
        SubPageChanged();
        return base.NextPage();
      }
    }

    public override void Reset()
    {
      ClearStrings();
      SubPageIndex = 0;
      base.Reset();
    }

    protected virtual bool SaveSetting(int index)
    {
      return true;
    }

    protected virtual void SubPageChanged()
    {
    }

    private void ClearStrings()
    {
      subTitles = null;
      subValues = null;
    }

    private void SetStrings()
    {
      SetSubTitles();
      SetSubValues();
    }

    protected virtual void SetSubTitles()
    {
    }

    public virtual string GetMainSubTitle()
    {
      return string.Empty;
    }

    protected virtual void SetSubValues()
    {      
    }


    /// <summary>
    /// Returns null until SetSubValues has filled subValues, and again after ClearStrings.
    /// </summary>
    public override string[] GetSubValues(int SubTitleIndex)
    {
      if(subValues == null)
        return null;

      return subValues[SubTitleIndex];
    }
	}
}
