/*
 * Injector setup wizard that walks through welcome, action, injector, optional flush-sequence,
 * pump and finish pages. Choices made on the pages are kept in public static fields (Injectors,
 * Actions, FlushType, FlushCycles), so any page, FinishPage included, can read them without a
 * reference to the wizard. The constructor loads the resource strings, progress dialog and number
 * pad before calling Initialize. GetResString serves localized text from that static
 * ResourceManager. PageChanged adds or drops the sequence page depending on whether the action is
 * a flush.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

namespace Modulus.InjectorSetup
{
	public enum InjectorOptions { injector1, injector2, bothInjectors } ;
	public enum ActionOptions { prime, flush, purge } ;
	public enum FlushOptions { standard, custom } ;

	public class SetupWizard : WizardBase
	{
		/// <summary>
		/// These are static, so the values persist from one wizard instance to the next until a
		/// page changes them.
		/// </summary>
		public static InjectorOptions Injectors = InjectorOptions.injector1;
		public static ActionOptions Actions = ActionOptions.prime;
		public static FlushOptions FlushType = FlushOptions.standard;
		public static int FlushCycles = 3;
		private static ResourceManager SetupResources;

		public static ProgressDialog progressDialog;
		public static NumPad SetupNumPad;

		private RadioWizPage welcomePage;
		private ActionPage actionPage;
		private InjectorsPage injectorsPage;
		private SequencePage sequencePage;
		private PumpPage pumpPage;
		private RadioWizPage finishPage;

		public SetupWizard(Control parent) : base(parent)
		{
			BackColor = Color.FromArgb(201, 232, 232);
			HeaderColor = Color.FromArgb(177, 204, 204);

			BackArt = "SetupWizProgressBack.png";
			BtnNormalArt = "SetupWizBtnNormal.png";
			BtnDownArt = "SetupWizBtnDown.png";
			HelpBtnNormalArt = "SetupHelpBtnNormal.png";
			HelpBtnDownArt = "SetupHelpBtnDown.png";
			helpKey = Help.Keys.InjectorWizard;


			Assembly assembly = Assembly.GetExecutingAssembly();
			// This is assigned here, before Initialize, because page constructors such as
			// FinishPage's call GetResString, which reads this static field.
			SetupResources = new ResourceManager("Modulus.InjectorSetup.Resources", assembly);
             
            progressDialog = new ProgressDialog("DialogLarge.png");
            progressDialog.Location = new Point(158, 145);
            progressDialog.SetParent(this);

			SetupNumPad = new NumPad(
				"GuideNumPadNormal.png", "GuideNumPadDown.png", false);
			SetupNumPad.SetParent(this);  
            

			CreateDoorButton();

			Initialize();
		}

		public static string GetResString(string resString)
		{
			return SetupResources.GetString(resString);
		}

		protected override void CreatePages()
		{
			welcomePage = new RadioWizPage(this, SetupResources.GetString("welcome"));

			welcomePage.BodyText = SetupResources.GetString("welcomeMessage");
			welcomePage.PressText = SetupResources.GetString("welcomePress");
			welcomePage.BackColor = BackColor;
			welcomePage.HelpKey = Help.Keys.InjectorWizard;
            
			actionPage = new ActionPage(this, SetupResources.GetString("action"));
			actionPage.BackColor = BackColor;
			actionPage.HelpKey = Help.Keys.InjectorWizard;

			injectorsPage = new InjectorsPage(this, SetupResources.GetString("injectors"));
			injectorsPage.BackColor = BackColor;
			injectorsPage.HelpKey = Help.Keys.InjectorWizard;

			sequencePage = new SequencePage(this, SetupResources.GetString("sequence"));
			sequencePage.BackColor = BackColor;
			sequencePage.HelpKey = Help.Keys.InjectorFlush;

			pumpPage = new PumpPage(this, SetupResources.GetString("performAction"));
			pumpPage.BackColor = BackColor;
			pumpPage.HelpKey = Help.Keys.InjectorCare;

			finishPage = new FinishPage(this, SetupResources.GetString("finish"));
			finishPage.BackColor = BackColor;
			finishPage.HelpKey = Help.Keys.InjectorCare;

			// The base order is welcome 0, action 1, injectors 2, pump 3, finish 4; sequencePage
			// is created above but only PageChanged puts it into the list.
			wizPages.Add(welcomePage);
			wizPages.Add(actionPage);
			wizPages.Add(injectorsPage);
			wizPages.Add(pumpPage);
			wizPages.Add(finishPage);
		}

		public static PlainButton CreateDoorButton()
		{
			// The button starts hidden; whichever page adds it decides when to show it, as
			// FinishPage does after a prime or flush.
			Point location = new Point(182, 138);
			PlainButton button = new PlainButton(location,
				"SetupDoorBtnNormal.png", "SetupDoorBtnDown.png",
				"Door", new EventHandler(cmdDoor_Action));

			button.SetFont(new Font("Tahoma", 12, FontStyle.Bold));
			button.CenterLabelHoriz = true;
			button.CenterLabelVert = false;
			button.LabelLocation = new Point(0, 45);

			button.Visible = false;
			return button;
		}

		private static void cmdDoor_Action(object sender, System.EventArgs e)
		{
			// CloseDoor receives true when the door is currently reported open and false when it
			// is reported closed, so each press asks for the opposite state.
			Instrument.CloseDoor(!Instrument.Status.DoorClosed);
		}

		protected override void PageChanged()
		{
			// For a flush the list becomes welcome, action, injectors, sequence, pump, finish. The
			// index-3 check keeps repeated page changes from inserting the sequence page twice.
			// Any other action removes it, so pump follows injectors directly.
			if (Actions == ActionOptions.flush)
			{
				if (wizPages[3] != sequencePage)
				{
					wizPages.Insert(3, sequencePage);
				}
			}
			else
			{
				wizPages.Remove(sequencePage);
			}
			base.PageChanged();
		}

		protected override void cmdFinish_Action(object sender, System.EventArgs e)
		{
			// Finishing only hides the host control; unlike CloseWizard it does not call the base
			// method.
			Parent.Visible = false;
		}

		protected override void CloseWizard()
		{
			Parent.Visible = false;
			base.CloseWizard();
		}
	}
}
