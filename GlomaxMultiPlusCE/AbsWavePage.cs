/*
 * Lets the user choose the absorbance wavelength from the instrument's filter list, with one sub
 * page for each wavelength the protocol uses. The radio buttons are built once, from
 * Instrument.GetFilterList. SetSubTitles takes the sub page count from the protocol's wavelength
 * count. SubPageChanged selects the stored wavelength and rebuilds the summary. SaveSetting writes
 * the chosen filter back as wavelength 1 or 2.
 */
using System;
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for the absorbance wavelength, or both wavelengths of a dual read
	/// </summary>
	public class AbsWavePage : WizardComplexPage
	{
		/// <summary>
		/// Filter names, in the same order as the radio buttons, so ActiveIndex indexes this array
		/// directly.
		/// </summary>
		private string[] filters;

		public AbsWavePage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("absWaveMessage");
			filters = Instrument.GetFilterList();
			foreach (string filter in filters)
				AddRadio(filter + " nm");
		}

		protected override void SetSubTitles()
		{
			subPageCount = RunWizard.Protocol.GetWavelengthCount(InjectorID.Left);
		}

		protected override void SubPageChanged()
		{
			if (Active)
			{
				string wavelength = SubPageIndex == 0 ? RunWizard.Protocol.GetWavelength1(InjectorID.Left) : RunWizard.Protocol.GetWavelength2(InjectorID.Left);
				// A stored wavelength that is not in the filter list gives IndexOf -1, which
				// Math.Max turns into the first filter.
				ActivateRadio(Math.Max(0, Array.IndexOf(filters, wavelength)));
				PressText = Guide.Resources.GetString("wavelength") + " " + (SubPageIndex + 1);
			}
			// The summary is rebuilt even when the page is inactive, giving "W1 nm" for one
			// wavelength and "W1 nm / W2 nm" for two.
			Result = RunWizard.Protocol.GetWavelength1(InjectorID.Left) + " nm";
			if (subPageCount > 1)
				Result += " / " + RunWizard.Protocol.GetWavelength2(InjectorID.Left) + " nm";
		}

		protected override bool SaveSetting(int index)
		{
			if (index == 0)
				RunWizard.Protocol.SetWavelength1(InjectorID.Left, filters[ActiveIndex]);
			else
				RunWizard.Protocol.SetWavelength2(InjectorID.Left, filters[ActiveIndex]);
			return true;
		}
	}
}
