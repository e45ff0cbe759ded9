/*
 * Maps the protocol's two injector flags onto four radio buttons, treating the button index as a
 * two-bit mask: bit 0 is the left injector and bit 1 the right. On activation the flags build the
 * index; on leaving, the index is split back into the flags.
 */
using System.Windows.Forms;

namespace Modulus
{
	/// <summary>
	/// Run setup page for the injectors that add compounds before a luminescence read
	/// </summary>
	public class InjectorsPage : RadioWizPage
	{
		/// <summary>
		/// The order matters: index 0 means no injector, 1 left only, 2 right only, 3 both,
		/// matching the bit mask used below.
		/// </summary>
		private string[] names = { "noInjector", "injector1", "injector2", "bothInjectors" };

		public InjectorsPage(Control parent, string title) : base(parent, title)
		{
			BodyText = Guide.Resources.GetString("injectorsMessage");
			foreach (string name in names)
				AddRadio(Guide.Resources.GetString(name));
		}

		public override bool Active
		{
			set
			{
				base.Active = value;
				bool left = RunWizard.Protocol.GetInject(InjectorID.Left);
				bool right = RunWizard.Protocol.GetInject(InjectorID.Right);
				if (value)
					ActivateRadio((left ? 1 : 0) + (right ? 2 : 0));
				else
				{
					RunWizard.Protocol.SetInject(InjectorID.Left, (ActiveIndex & 1) != 0);
					RunWizard.Protocol.SetInject(InjectorID.Right, (ActiveIndex & 2) != 0);
					Result = Guide.Resources.GetString(names[ActiveIndex]);
				}
			}
		}
	}
}
