#region Using directives

using System.Windows.Forms;
using Modulus;
using UIControls;


#endregion

namespace Modulus.SelectProtocol

{
    /// <summary>
    /// Pages for the protocol selection wizard
    /// </summary>
    public class ProtocolPage : WizardPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProtocolPage(Control parent, string title) : base(parent, title)
        {
        }

        /// <summary>
        /// Indicates that page has become active when true.
        /// </summary>
        public override bool Active
        {
            set
            {
                base.Active = value;
                // Activating the page opens the pad, and deactivating it writes the pad's
                // selection back into the wizard.
                if (value)
                {
                    ShowProtocolPad();
                }
                else
                {
                    HideProtocolPad();
                }
            }
        }

        /// <summary>
        /// Displays factory settings pad when user has selected Factory directory and
        /// displays user pad when user has selected User directory
        /// </summary>
        private void ShowProtocolPad()
        {
            UIManager mgr = UIManager.Instance();

            //set pad folders to user and factory checkbox folders
            ProtocolInfo info = new ProtocolInfo();
            // A single ProtocolInfo is reused, so only OperationType and Category affect the
            // directory lookups. Category is switched between the two calls so each one gets its
            // own folder.
            info.OperationType = SelectWizard.ProtocolInfo.OperationType;

            info.Category = ProtocolCat.Factory;
            Guide.GuideProtocolPad.FactoryDirectory = mgr.ProtocolFiles.GetProtocolDirectory(info);

            info.Category = ProtocolCat.User;
            Guide.GuideProtocolPad.UserDirectory = mgr.ProtocolFiles.GetProtocolDirectory(info);

            // The pad starts on the wizard's current category; HideProtocolPad later reads this
            // flag back as the chosen category.
            Guide.GuideProtocolPad.Factory = (SelectWizard.ProtocolInfo.Category == ProtocolCat.Factory);
            Guide.GuideProtocolPad.ShowWithoutSetting((int)info.OperationType);

            //Show currently selected protocol highlighed - Issue 179
            Guide.GuideProtocolPad.ShowCurrentFile(SelectWizard.ProtocolInfo.Name);

        }

        /// <summary>
        /// Set user protocol and close pad when page becomes inactive
        /// </summary>
        private void HideProtocolPad()
        {
            if (Guide.GuideProtocolPad.Factory)
            {
                SelectWizard.ProtocolInfo.Category = ProtocolCat.Factory;
            }
            else
            {
                SelectWizard.ProtocolInfo.Category = ProtocolCat.User;
            }

            // The selected name is read before Close, while the pad still holds it.
            SelectWizard.ProtocolInfo.Name = Guide.GuideProtocolPad.SelectedProtocol;

            //close pad for transition to next page
            Guide.GuideProtocolPad.Close();

            // The page result matches the name stored in the wizard.
            Result = SelectWizard.ProtocolInfo.Name;
        }
        public override Help.Keys HelpKey
        {
            get
            {
                // The help topic follows the pad's current Factory flag, not the wizard's stored
                // category.
                if (Guide.GuideProtocolPad.Factory)
                    return Help.Keys.PresetProtocol;
                else
                    return Help.Keys.UserProtocol;
            }
        }

    }

}
