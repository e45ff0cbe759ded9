/*
 * Wizard that builds a new protocol. The page sequence is rebuilt on each page change from the
 * shared static Protocol. The fixed pages are welcome, measurement, multi-read, plate format,
 * plate wells and finish. Pages for the chosen type are inserted before plate format, and a
 * kinetic or repeat page goes before finish. Pages that drop out of the sequence are reset. Finish
 * saves a user protocol, opens it and switches to the Read tab.
 */
using System;
using System.Windows.Forms;

using UIControls;

namespace Modulus
{
  public class RunWizard : WizardBase
  {
    /// <summary>
    /// Static and replaced by StartWizard, so code that held the old instance still sees the
    /// earlier object.
    /// </summary>
    public static Protocol Protocol = new Protocol();
    // Wizard pages
    RadioWizPage welcomePage;
    ReaderTypePage measurementPage;
    MultiReadPage multiReadPage;
    PlateFormatPage plateFormatPage;
    DarkAdaptPage darkAdaptPage;
    AbsDualPage absDualPage;
    AbsWavePage absWavePage;
    Filterpage filterPage;
    InjectorsPage injectorsPage;
    ReadingPage readingPage;
    PlateWellsPage plateWellsPage;
    KineticPage kineticPage;
    RepeatPage repeatPage;
    FinishPage finishPage;

    public RunWizard(Control parent)
      : base( parent )
    {
      // Initialize, in WizardBase, calls the CreatePages override below and then builds the
      // progress control from wizPages.
      Initialize();
    }

    protected override void CreatePages()
    {
      welcomePage = new RadioWizPage(this, Guide.Resources.GetString("welcome"));
      welcomePage.BodyText = Guide.Resources.GetString("welcomeMessage");
      welcomePage.PressText = Guide.Resources.GetString("welcomePress");
      welcomePage.HelpKey = Help.Keys.ProtocolWizard;

      measurementPage = new ReaderTypePage(this, Guide.Resources.GetString("measurement"));
      measurementPage.HelpKey = Help.Keys.LumProtocol;
      multiReadPage = new MultiReadPage(this, Guide.Resources.GetString("multiReads"));
      multiReadPage.HelpKey = Help.Keys.Repeat;
      plateFormatPage = new PlateFormatPage(this, "Plate Format" );
      plateFormatPage.HelpKey = Help.Keys.SelectPlateFormat;

      darkAdaptPage = new DarkAdaptPage(this, Guide.Resources.GetString("darkAdapt"));
      darkAdaptPage.HelpKey = Help.Keys.LumKinetic;
      absWavePage = new AbsWavePage(this, Guide.Resources.GetString("reading"));
      absWavePage.HelpKey = Help.Keys.AbsFilter;
      absDualPage = new AbsDualPage(this, Guide.Resources.GetString("wavelength"));
      absDualPage.HelpKey = Help.Keys.AbsFilter;
      filterPage = new Filterpage(this, Guide.Resources.GetString("reading"));
      filterPage.HelpKey = Help.Keys.FluOpticalKits;
      injectorsPage = new InjectorsPage(this, Guide.Resources.GetString("compounds"));
      injectorsPage.HelpKey = Help.Keys.InjectorCare;
      readingPage = new ReadingPage(this, Guide.Resources.GetString("reading"));
      readingPage.HelpKey = Help.Keys.IntegrationTime;
      plateWellsPage = new PlateWellsPage(this, Guide.Resources.GetString("plateWells"));
      plateWellsPage.HelpKey = Help.Keys.PlateSetUp;
      kineticPage = new KineticPage(this, Guide.Resources.GetString("kineticTitle"));
      kineticPage.HelpKey = Help.Keys.LumKinetic;
      repeatPage = new RepeatPage(this, Guide.Resources.GetString("repeatTitle"));
      repeatPage.HelpKey = Help.Keys.Repeat;
      finishPage = new FinishPage(this, Guide.Resources.GetString("finish"), Guide.Resources.GetString("finishProtocolName"));
      finishPage.BodyText = Guide.Resources.GetString("finishMessage");
      finishPage.PressText = Guide.Resources.GetString("finishPress");
      finishPage.HelpKey = Help.Keys.SaveProtocol;
      // Fills wizPages before Initialize hands the list to RunProgress. Every page field must
      // already be created, because AddPages adds them all.
      AddPages();
    }

    public override void StartWizard()
    {
      // Must come before base.StartWizard, because that call runs PageChanged, which rebuilds the
      // page list from Protocol.Type.
      Protocol = new Protocol();
      base.StartWizard ();
    }

    protected override void cmdFinish_Action(object sender, EventArgs e)
    {
      UIManager UI = UIManager.Instance();

      // The name entered on the finish page becomes the protocol label and the saved file name.
      Protocol.Label = finishPage.ProtocolName;

      // save the protocol here
      ProtocolInfo newProtocol = new ProtocolInfo();
      newProtocol.OperationType = Protocol.Type;
      newProtocol.Name = Protocol.Label;

      newProtocol.Category = ProtocolCat.User;

      // Saves into the directory that ProtocolFiles returns for this user-category protocol.
      System.IO.DirectoryInfo fileDir = UI.ProtocolFiles.GetProtocolDirectory(newProtocol);

      Protocol.WriteProtocolFile(fileDir, newProtocol, false);

      // open the protocol and use
      UI.OpenProtocol( newProtocol );
      UI.ActivateTab( TabSelector.Tabs.Read );
      UI.ShowGuide(false);
    }

    protected override void PageChanged()
    {
      // The list is rebuilt in place before base.PageChanged, so the buttons, title and progress
      // use the new sequence. pageIndex is kept and now points into the rebuilt list.
      wizPages.Clear();
      AddPages();
      base.PageChanged();
    }

    private void AddPages()
    {
      // Slot 3 is plate format's position, so inserted pages come after multi-read and push plate
      // format back. For Absorbance the order becomes welcome, measurement, multi-read, absDual,
      // absWave, plate format, plate wells, finish.
      int index = 3;
      bool kineticTitle = false;

      wizPages.Add( welcomePage );
      wizPages.Add( measurementPage );
      wizPages.Add( multiReadPage );
      wizPages.Add( plateFormatPage );
      wizPages.Add( plateWellsPage );
      wizPages.Add( finishPage );
      switch( Protocol.Type )
      {
        case OperationType.Absorbance:
          wizPages.Insert( index++, absDualPage );
          wizPages.Insert( index++, absWavePage );
          ResetPage( injectorsPage );
          // For Absorbance and Fluorescence, a multi-read selection of 2 is set back to 0.
          if( multiReadPage.ActiveIndex == 2 )
            ResetPage( multiReadPage );
          break;
        case OperationType.Luminescence:
          // Kinetic luminescence inserts dark adapt, injectors and reading. A single non-kinetic
          // run inserts injectors and reading, and repeated non-kinetic runs insert only reading.
          if( Protocol.Kinetics )
          {
            wizPages.Insert( index++, darkAdaptPage );
            kineticTitle = true;
          }
          if( Protocol.Kinetics || Protocol.RunCount == 1 )
            wizPages.Insert( index++, injectorsPage );
          else
            ResetPage( injectorsPage );

          wizPages.Insert( index++, readingPage );
          // The reading page is told to use integration only for non-kinetic runs.
          readingPage.Integration = !Protocol.Kinetics;
          ResetPage( absDualPage );
          break;
        case OperationType.Fluorescence:
          wizPages.Insert( index++, filterPage );
          ResetPage( injectorsPage );
          ResetPage( absDualPage );
          if( multiReadPage.ActiveIndex == 2 )
            ResetPage( multiReadPage );
          break;
      }
      // The kinetic page only appears for kinetic luminescence. Otherwise the repeat page appears
      // when RunCount > 1. Either one goes just before finish.
      if (kineticTitle)
      {
          wizPages.Insert(wizPages.Count - 1, kineticPage);
      }
      else if(Protocol.RunCount > 1)
          wizPages.Insert(wizPages.Count - 1, repeatPage);
    }

    /// <summary>
    /// Sets ActiveIndex and Active directly without calling ActivateRadio, so the buttons' State is
    /// not changed.
    /// </summary>
    private void ResetPage(RadioWizPage page)
    {
      page.ActiveIndex = 0;
      page.Active = false;
    }
  }
}
