/*
 * Runs a four-page guide (welcome, measurement, protocol, finish) for choosing a protocol, with
 * page text read from the Modulus.SelectProtocol.Resources resource set. The selection lives in
 * the static ProtocolInfo, which StartWizard resets and PageChanged reads to pick the finish
 * page's help topic. Pressing Finish opens that protocol through UIManager, switches to the Read
 * tab and hides the guide.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using log4net;
using UIControls;

namespace Modulus.SelectProtocol
{
	/// <summary>
	/// Summary description for SelectWizard.
	/// </summary>
	public class SelectWizard : WizardBase
	{
		private RadioWizPage welcomePage;
        private MeasurementPage measurementPage;
        private ProtocolPage protocolPage;
		private RadioWizPage finishPage;

		/// <summary>
		/// Static, so every new SelectWizard replaces the resource manager for all code that reads
		/// it.
		/// </summary>
		public static ResourceManager SelectResources;
		/// <summary>
		/// Shared by all wizard instances and kept between runs; StartWizard overwrites its fields
		/// before each run.
		/// </summary>
		public static ProtocolInfo ProtocolInfo = new ProtocolInfo();
		
		public SelectWizard(Control parent): base(parent)
		{
			// Load the language and culture resources
			Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
			SelectResources = new System.Resources.ResourceManager("Modulus.SelectProtocol.Resources",thisExe);

			Initialize();
 		}

		protected override void CreatePages()
		{
			welcomePage = new RadioWizPage(this, SelectResources.GetString("welcome"));
			welcomePage.BodyText = SelectResources.GetString("welcomeMessage");
			welcomePage.PressText = SelectResources.GetString("welcomePress");
			welcomePage.HelpKey = Help.Keys.ProtocolWizard;

            measurementPage = new MeasurementPage(this, SelectResources.GetString("measurement"));
            measurementPage.HelpKey = Help.Keys.LumProtocol;

            protocolPage = new ProtocolPage(this, SelectResources.GetString("protocol"));
            protocolPage.HelpKey = Help.Keys.PresetProtocol;			
						
			finishPage = new RadioWizPage(this, SelectResources.GetString("finish"));
			finishPage.BodyText = SelectResources.GetString("finishMessage");
			finishPage.PressText = SelectResources.GetString("finishPress");
			finishPage.HelpKey = Help.Keys.LumProtocol;

            // Add pages to the array
			wizPages.Add(welcomePage);
			wizPages.Add(measurementPage);
            wizPages.Add(protocolPage);
			wizPages.Add(finishPage);
		}

		protected override void PageChanged()
		{
			// Only the finish page's help key changes here; an operation type outside these three
			// leaves the previous key in place.
			switch (ProtocolInfo.OperationType)
			{
				case OperationType.Absorbance:
					finishPage.HelpKey = Help.Keys.AbsProtocol;
					break;
				case OperationType.Luminescence:
					finishPage.HelpKey = Help.Keys.LumProtocol;
					break;
				case OperationType.Fluorescence:
					finishPage.HelpKey = Help.Keys.FluoProtocol;
					break;
			}
			base.PageChanged ();
		}

		/// <summary>
		/// Defaults are reset before the base class starts the wizard, so values left from a
		/// previous run are replaced.
		/// </summary>
		public override void StartWizard()
		{
			SetDefaultProtocols();
			
			// Call base class
			base.StartWizard ();
		}

		private void SetDefaultProtocols()
		{
			string defProtocol = "Fluorometer Protocol";

			ProtocolInfo.OperationType = OperationType.Fluorescence;        
			ProtocolInfo.Category = ProtocolCat.Factory;
			ProtocolInfo.Name = defProtocol;

			ProtocolInfo.OperationType = OperationType.Absorbance;        
			ProtocolInfo.Category = ProtocolCat.Factory;   
			ProtocolInfo.Name = "Absorbance Protocol";

			// The three blocks write the same three fields in turn, so only this last one remains:
			// every run starts with the factory Luminescence Protocol.
			ProtocolInfo.OperationType = OperationType.Luminescence;
			ProtocolInfo.Category = ProtocolCat.Factory;
			ProtocolInfo.Name = "Luminescence Protocol";
		}

		protected override void cmdFinish_Action(object sender,  EventArgs e)
		{
			UIManager ui = UIManager.Instance();
			// Open the Protocol
			ui.OpenProtocol(ProtocolInfo);
			// Show the Read Tab
			ui.ActivateTab(TabSelector.Tabs.Read);
			// Close the widget
			ui.ShowGuide(false);
		}
	}
}
