/*
 * Final page of the injector setup wizard. Each time it becomes active, it picks its completion
 * message from the action chosen earlier, which is held in SetupWizard's static Actions and
 * FlushType fields. It shows its own door-toggle button after a prime or flush and hides it after
 * a purge.
 */
using System.Windows.Forms;
using Microsoft.Win32;

using UIControls;

namespace Modulus.InjectorSetup
{
	/// <summary>
	/// Summary description for FinishPage.
	/// </summary>
	class FinishPage : RadioWizPage
	{
		private PlainButton cmdDoor;

		public FinishPage(Control parent, string title): base(parent, title)
		{
			PressText = SetupWizard.GetResString("finishPress");

			cmdDoor = SetupWizard.CreateDoorButton();
			Controls.Add(cmdDoor);
			cmdDoor.BringToFront();
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				// The message is rebuilt on every activation, not in the constructor, because the
				// chosen action can differ between visits to this page.
				if (value)
				{
					DisplayMessage();
				}
			}
		}

		private void DisplayMessage()
		{
			switch (SetupWizard.Actions)
			{
				case ActionOptions.prime:
					BodyText = SetupWizard.GetResString("primeCompleted");
					cmdDoor.Visible = true;
					break;

				case ActionOptions.flush:
					cmdDoor.Visible = true;
					if (SetupWizard.FlushType == FlushOptions.standard)
					{
						BodyText = SetupWizard.GetResString("standardCompleted");
					}
					else
					{
						BodyText = SetupWizard.GetResString("customCompleted");
					}
					break;

				case ActionOptions.purge:
					cmdDoor.Visible = false;
					BodyText = SetupWizard.GetResString("purgeCompleted");
					break;
			}
		}
	}
}
