/*
 * Draws the tab strip as a skinned panel holding Read, Results and Tools buttons plus a help
 * button, and keeps the selected tab in currentTab. A button press or an outside call goes through
 * ActivateTab, which marks the buttons and redraws the strip, then asks the parent form to show
 * the matching panel. The constructor activates Read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UIControls;
using Modulus.SelectProtocol;

namespace Modulus
{
	public class TabSelector
	{
		/// <summary> Constants initialized in code for TabSelector.cs</summary>
		private const int buttonWidth	= 104;
		/// <summary>
		/// Tab buttons sit side by side from x 164 in 104-pixel steps: Read at 164, Results at 268
		/// and Tools at 372. The help button is at 560.
		/// </summary>
		private const int buttonsLeftX	= 164;

		internal Tabs	currentTab;

		SkinPanel		skinPanel;

		TouchButton 	cmdRead;
		TouchButton 	cmdResults;
		TouchButton 	cmdService;
        PlainButton cmdHelp;

		Form1			mParentForm;

		public TabSelector(Form1 parent, int left, int top)
		{
			mParentForm					= parent;
			
		    skinPanel					= new SkinPanel(parent, "TabsNormal.png", "TabsDown.png");
			skinPanel.Location			= new Point(left, top);
				
            cmdRead = CreateTabButton("Read");
			cmdRead.Location			= new Point(buttonsLeftX, 0);
			cmdRead.Action				+=new EventHandler(cmdRead_Action);

			cmdResults					= CreateTabButton("Results");
			cmdResults.Location			= new Point(buttonsLeftX + buttonWidth, 0);
			cmdResults.Action 			+=new EventHandler(cmdResults_Action);

			cmdService					= CreateTabButton("Tools");
			cmdService.Location			= new Point(buttonsLeftX + 2*buttonWidth, 0);
			cmdService.Action			+=new EventHandler(cmdService_Action);

			CreateHelpButton();

			ActivateTab(Tabs.Read);
		}

        private void CreateHelpButton()
        {
            cmdHelp = new PlainButton(new Point(560, 0), "HelpBtnNormal.png", "HelpBtnDown.png", "", new EventHandler(cmdHelp_Action));
            skinPanel.Controls.Add(cmdHelp);
        }


		private void cmdHelp_Action(Object sender, EventArgs e)
		{
            UIManager mgr = UIManager.Instance();
            mgr.DisplayTabHelp(currentTab);
		}

		/// <summary>
		/// Tab buttons fire on press, stay down rather than spring back, fill the skin panel's
		/// height and are drawn by the skin panel's handler.
		/// </summary>
		private TouchButton CreateTabButton(string label)
		{
			TouchButton touchButton = new TouchButton();
			touchButton.Activation		= TouchButton.ActivationState.OnPress;
			touchButton.DownTextColor	= Color.Black;
			touchButton.TextDownOffset  = new Point(0,1);
			touchButton.Momentary		= false;
			touchButton.Size			= new Size(buttonWidth, skinPanel.Height);
			touchButton.Text			= label;
			touchButton.Draw			+=new EventHandler(skinPanel.TouchButton_Draw);

			skinPanel.Controls.Add(touchButton);
			return touchButton;
		}


		private void cmdRead_Action(Object sender, EventArgs e)
		{
			ActivateTab(Tabs.Read);
		}


		private void cmdResults_Action(Object sender, EventArgs e)
		{
			ActivateTab(Tabs.Results);
		}

		private void cmdService_Action(Object sender, EventArgs e)
		{
			ActivateTab(Tabs.Service);
		}


		/// <summary>
		/// Clears every button, then sets State and InActive only on the chosen tab, so at most one
		/// is marked. The strip is redrawn before the form switches panels.
		/// </summary>
		public void ActivateTab(Tabs tabIndex)
		{
			currentTab = tabIndex;

			cmdRead.State = false;
			cmdRead.InActive = false;
			cmdResults.State = false;
			cmdResults.InActive = false;
            cmdService.State = false;
			cmdService.InActive = false;

			switch(tabIndex)
			{
				case Tabs.Read:
					cmdRead.State = true;
					cmdRead.InActive = true;
					break;
				case Tabs.Results:
					cmdResults.State = true;
					cmdResults.InActive = true;
					break;
				case Tabs.Service:
					cmdService.State = true;
					cmdService.InActive = true;
					break;
			}


            skinPanel.Update();
			mParentForm.DisplayTab(tabIndex);
		}


		public enum Tabs
		{
			Read,
			Results,
			Service
		}
	}
}
