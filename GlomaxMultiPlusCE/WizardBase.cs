/*
 * A full-screen 640×480 wizard frame: header and footer bands, title, subtitle and message labels,
 * Back/Next/Finish/Cancel/Help buttons, a progress control, and an ordered wizPages list navigated
 * by pageIndex. Subclasses call Initialize from their constructor, which creates the buttons, then
 * the pages, then the progress control. Back and Next first ask the current page to handle the
 * step. True means the page stepped internally; false moves pageIndex. PageChanged then refreshes
 * the buttons, title, subtitle and progress.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using UIControls;
namespace Modulus
{
  public class WizardBase : Control
  {
    // text positions
    private const int titleLeft = 190, titleWidth = 300, titleHeight = 30;
    private const int titleMessageLeft = 320, titleMessageTop = 5;
    private const int titleMessageWidth = 330;
    private const int titleMessageHeight = 70;
    
    protected Color HeaderColor;

    // artwork
    protected string BackArt;
    protected string BtnNormalArt;
    protected string BtnDownArt;

    protected string HelpBtnNormalArt;
    protected string HelpBtnDownArt;
    /// <summary>
    /// Help topic used by the Help button. It is taken from the first active page and kept when no
    /// page is active.
    /// </summary>
    protected Help.Keys helpKey;
    /// <summary>
    /// Static, so the value is shared by every wizard. Pages hide Next through NextButtonVisible;
    /// StartWizard and Back set it back to true.
    /// </summary>
    private static bool nextVisible = true;
    private Brush HeaderBrush;
    
    // controls
    private PlainButton cmdBack;
    private PlainButton cmdNext;
    private PlainButton cmdFinish;
    private PlainButton cmdCancel;
    private PlainButton cmdHelp;

    private TouchLabel titleLabel = new TouchLabel();
    private TouchLabel subTitleLabel = new TouchLabel();
    private TouchLabel titleMessageLabel = new TouchLabel();

    private RunProgress runProgress;

    public PlainButton CmdCancel
    {
      get { return cmdCancel; }
      set { cmdCancel = value; }
    }
    public PlainButton CmdBack
    {
      get { return cmdBack; }
      set { cmdBack = value; }
    }

    public PlainButton CmdNext
    {
      get { return cmdNext; }
      set { cmdNext = value; }
    }
    protected ArrayList wizPages = new ArrayList();
    /// <summary>
    /// Index into wizPages of the page shown. It is only changed by StartWizard, Back and NextPage.
    /// </summary>
    private int pageIndex;

    public WizardBase(Control parent)
    {
      Parent = parent;
      Location = new Point( 0, 0 );
      Size = new System.Drawing.Size( 640, 480 );
      Visible = false;

      BackColor = Guide.WizBackColor;
      HeaderColor = Guide.WizHeaderColor;

      BackArt = "WizProgressBack.png";
      BtnNormalArt = "WizBtnNormal.png";
      BtnDownArt = "WizBtnDown.png";

      HelpBtnNormalArt = "RunHelpBtnNormal.png";
      HelpBtnDownArt = "RunHelpBtnDown.png";
      helpKey = Help.Keys.ProtocolWizard;

      MouseDown += new MouseEventHandler(WizardBase_MouseDown);
    }

    /// <summary>
    /// Must run once, after the subclass's own setup. OnPaint uses HeaderBrush, and RunProgress
    /// needs the wizPages that CreatePages fills. The wizard stays hidden until StartWizard.
    /// </summary>
    protected void Initialize()
    {
      HeaderBrush = new SolidBrush( HeaderColor );
      CreateHelpButton();
      CreateWizButtons();
      CreatePages();
      runProgress = new RunProgress( wizPages, BackArt );
      Controls.Add(runProgress);
       
      titleMessageLabel.Location = new Point(titleMessageLeft, titleMessageTop);
      titleMessageLabel.Font = Guide.SmallFont;
      titleMessageLabel.Size = new System.Drawing.Size( titleMessageWidth, titleMessageHeight );
      titleMessageLabel.BackColor = HeaderColor;
      Controls.Add( titleMessageLabel );

      titleLabel.Location = new Point( titleLeft, 20);
      titleLabel.Font = Guide.BannerFont;
      titleLabel.Size = new System.Drawing.Size( titleWidth, titleHeight );
      titleLabel.BackColor = HeaderColor;
      Controls.Add( titleLabel );

      // Sits directly under the title, so titleLabel must be placed first.
      subTitleLabel.Location = new Point( 220, titleLabel.Bottom);
      subTitleLabel.Font = Guide.MediumFont;
      subTitleLabel.Size = new System.Drawing.Size( titleWidth, titleHeight );
      subTitleLabel.BackColor = HeaderColor;
      Controls.Add( subTitleLabel );
    }


    protected virtual void CreatePages()
    {
    }

    private void CreateWizButtons()
    {
      // default button positions
      cmdBack = new PlainButton(new Point(Guide.LeftBtnLoc, Guide.FooterBtnTop), BtnNormalArt, BtnDownArt,
        Guide.Resources.GetString("backBtn"),  new EventHandler( cmdBack_Action ));

      cmdNext = new PlainButton(new Point(Guide.MiddleBtnLoc, Guide.FooterBtnTop), BtnNormalArt, BtnDownArt,
        Guide.Resources.GetString("nextBtn"),  new EventHandler( cmdNext_Action));
      
      // Shares Next's position; ActivateButtons shows only one of the two.
      cmdFinish = new PlainButton(new Point(Guide.MiddleBtnLoc, Guide.FooterBtnTop), BtnNormalArt, BtnDownArt,
        Guide.Resources.GetString("finish"),  new EventHandler( cmdFinish_Action));

      cmdCancel = new PlainButton(new Point(Guide.RightBtnLoc, Guide.FooterBtnTop), BtnNormalArt, BtnDownArt,
        Guide.Resources.GetString("cancelBtn"),  new EventHandler( cmdCancel_Action ));

      // all the same
      cmdBack.Notify = true;
      cmdNext.Notify = true;
      cmdFinish.Notify = true;
      cmdCancel.Notify = true;

      // add to controls
      Controls.Add(cmdBack);
      Controls.Add(cmdNext);
      Controls.Add(cmdFinish);
      Controls.Add(cmdCancel);
    }

    private void CreateHelpButton()
    {
      // default button positions
      cmdHelp = new PlainButton(new Point(560, 0), HelpBtnNormalArt, HelpBtnDownArt,
        "",  new EventHandler( cmdHelp_Action ));
      Controls.Add(cmdHelp);
    }

    internal void cmdHelp_Action(object sender, EventArgs e)
    {
      UIManager UI = UIManager.Instance();

      foreach( WizardPage wizPage in wizPages )
      {
        if( wizPage.Active )
        {
          helpKey = wizPage.HelpKey;
          break;
        }
      }
      UI.ShowKeyHelp( helpKey );
    }

    /// <summary>
    /// Resets every page in the current list, activates the first page, and runs PageChanged, where
    /// a subclass may rebuild the list. It then clears the message and shows the wizard on top.
    /// </summary>
    public virtual void StartWizard()
    {
      pageIndex = 0;
      foreach(WizardPage wizPage in wizPages)
        wizPage.Reset();
      nextVisible = true;
      ((WizardPage)wizPages[0]).Active = true;
      PageChanged();
      ClearHeader();
      Visible = true;
      BringToFront();
    }

    protected override void OnPaint( PaintEventArgs e )
    {
      // Header and footer bands are filled with the header colour; the page area between them is
      // left to the page controls.
      Rectangle bottomRect = new Rectangle(0, 420, 640, Guide.FooterHeight);
      Rectangle topRect = new Rectangle(0, 0, 640, Guide.BannerHeight);

      e.Graphics.FillRectangle( HeaderBrush, topRect );
      e.Graphics.FillRectangle( HeaderBrush, bottomRect);
    }

    /// <summary>
    /// Does nothing on the first page. If the page returns true from PrevPage, it stepped within
    /// itself and only the display is refreshed. Otherwise the wizard moves back and activates the
    /// earlier page after PageChanged.
    /// </summary>
    private void cmdBack_Action(object sender, EventArgs e)
    {
      ClearHeader();
      nextVisible = true;
      if(pageIndex > 0)
      {
        if(!((WizardPage)wizPages[pageIndex]).PrevPage())
        {
          pageIndex--;
          PageChanged();
          ((WizardPage)wizPages[pageIndex]).Active = true;
        }
        else
          PageChanged();
      }
    }

    private void cmdNext_Action(object sender, EventArgs e)
    {
      NextPage();
    }

    public static bool NextButtonVisible
    {
      set { nextVisible = value; }
    }

    /// <summary>
    /// Public so pages can advance the wizard; it does nothing on the last page. After moving,
    /// ActivateButtons runs again once the new page is active, so a nextVisible change made during
    /// activation takes effect.
    /// </summary>
    public void NextPage()
    {
      ClearHeader();
      if(pageIndex < wizPages.Count - 1)
      {
        if(!((WizardPage)wizPages[pageIndex]).NextPage())
        {
          pageIndex++;
          PageChanged();
          ((WizardPage)wizPages[pageIndex]).Active = true;
          ActivateButtons();
        }
        else
          PageChanged();
      }
    }


    protected virtual void cmdFinish_Action(object sender, EventArgs e)
    {
    }
    protected virtual void PageChanged()
    {
      ActivateButtons();
      SetTitle();
      ShowSubTitle();
      runProgress.Invalidate();
    }

    /// <summary>
    /// Plays the miss sound when Sleep.EndSleepMode() returns false.
    /// </summary>
    protected void WizardBase_MouseDown(object sender, MouseEventArgs e)
    {
      if(! Sleep.EndSleepMode())
      {
        Sounds s = new Sounds();
        s.Miss();
      }
    }
    
    private void ClearHeader()
    {
      titleMessageLabel.Visible = false;
      titleMessageLabel.Text = "";
    }

    public string TitleMessage
    {
      set 
      {
        this.titleMessageLabel.Text = value;
        this.titleMessageLabel.Visible = true;
      }
    }

    /// <summary>
    /// Back is hidden on the first page. The last page shows Finish instead of Next, and other
    /// pages show Next only when nextVisible is set.
    /// </summary>
    private void ActivateButtons()
    {
      if(pageIndex == 0)
        cmdBack.Visible = false;
      else
        cmdBack.Visible = true;

      if(pageIndex == wizPages.Count - 1)
      {
        cmdFinish.Visible = true;
        cmdNext.Visible = false;
      }
      else
      {
        cmdNext.Visible = nextVisible;
        cmdFinish.Visible = false;
      }
    }

    private void SetTitle()
    {
      titleLabel.Text = ((WizardPage)wizPages[pageIndex]).Title;
    }

    private void ShowSubTitle()
    {
      subTitleLabel.Text = "";
      // Only pages whose immediate base class is WizardComplexPage supply a subtitle.
      // WizardComplexPage itself and deeper subclasses leave it empty.
      if(wizPages[pageIndex].GetType().BaseType == typeof(WizardComplexPage))
        subTitleLabel.Text = ((WizardComplexPage)wizPages[pageIndex]).GetMainSubTitle();
    }

    private void cmdCancel_Action(object sender, EventArgs e)
    {
      CloseWizard();
    }

    /// <summary>
    /// Closes the shared Guide input pads before hiding, so none stays open over the screen behind.
    /// </summary>
    protected virtual void CloseWizard()
    {
      Guide.GuideEnumPad.Close();
      Guide.GuideNumPad.Close();
      Guide.GuidePlatePad.Close();
      Guide.GuideProtocolPad.Close();
      Hide();
    }
  }
}
