/*
 * Setting control that opens the protocol file pad, first offering to save an edited protocol. The
 * flow runs from ShowPad to an optional save-changes dialog and save-as name dialog, and ends in
 * ShowFileList. ShowFileList points the pad at the factory and user directories and opens it
 * through the base class.
 */
#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using UIControls;
using Modulus;
using Beltetro.LLC.Client;

#endregion

namespace Modulus
{
    /// 	<summary>
    /// 	Summary description for ProtocolSetttingControl.
    /// 	</summary>
    public class ProtocolSettingControl : SettingControl
    {

        public ProtocolSettingControl(EditPad editPad, System.Drawing.Point location, string preLabel,
            string postLabel, string normalArt, string downArt) : base(editPad, location, preLabel, postLabel, normalArt, downArt)
        {
            Modal = true;
            CenterLabelVert = true;
        }

        /// 		<summary>
        /// Provide pad with settings and show it.
        /// 		</summary>
        protected override void ShowPad()
        {
            UIManager mgr = UIManager.Instance();
            // The save prompt appears only when the current protocol has been edited and the
            // script list holds at least one entry; otherwise the pad opens at once.
            if (mgr.CurrentProtocol.Edited && mgr.ProtocolFiles.Script.Count > 0)
            {
                Dialog dialog = mgr.Dialog;
                dialog.MessageIcon = MessageBoxIcon.Asterisk;
                dialog.YesLabel = "Yes";
                dialog.NoLabel = "No";
                dialog.MessageFont = new Font("Tahoma", 16, FontStyle.Regular);
                dialog.MessageLabel.BackColor = Color.FromArgb(224, 228, 226);
                dialog.MessageLabel.ForeColor = Color.Black;
                dialog.Show("Protocol", "Save Changes?", (int)Help.Keys.ChangeStoredProtocols, DialogButtons.YesNoCancel, new EventHandler(cmdSaveChanges_Action));
            }
            else
            {
                ShowFileList();
            }
        }

        private void cmdSaveChanges_Action(Object sender, EventArgs e)
        {
            UIManager mgr = UIManager.Instance();

            // Yes asks for a name prefilled with the current one, No discards the edits and opens
            // the list, and Cancel releases the button.
            switch (mgr.Dialog.DialogResult)
            {
                case DialogResult.Yes:
                    mgr.EditDialog.EditText = mgr.CurrentInfo.Name;
                    mgr.EditDialog.OKLabel = "Save";
                    mgr.EditDialog.Show("Save Protocol As", "", DialogButtons.OKCancel, 
                        new EventHandler(cmdSaveName_Action));
                    break;
                case DialogResult.No:
                    mgr.RejectProtocolChanges();
                    ShowFileList();
                    break;
                case DialogResult.Cancel:
                    State = false; // restore button state
                    break;
            }
        }

        private void cmdSaveName_Action(Object sender, EventArgs e)
        {
            UIManager mgr = UIManager.Instance();
            EditDialog dialog = mgr.EditDialog;

            switch (dialog.DialogResult)
            {
                // On OK, the new name goes to the protocol label and info, the manager saves and
                // redisplays the protocol, and the file list opens.
                case DialogResult.OK:
                    SaveProtocol(dialog.EditText);
                    mgr.CurrentProtocol.Label = dialog.EditText;
                    mgr.SaveProtocol(mgr.CurrentInfo);
                    mgr.CurrentInfo.Name = dialog.EditText;
                    mgr.DisplayCurrentProtocol();
                    State = false;
                    ShowFileList();
                    break;
                case DialogResult.Cancel:
                    State = false;
                    break;
            }
        }

        /// <summary>
        /// Renames the current protocol and marks it as a user protocol. If displaying it fails,
        /// the error is shown and the old label is restored.
        /// </summary>
        private void SaveProtocol(string newName)
        {
            UIManager mgr = UIManager.Instance();
            string label = mgr.CurrentProtocol.Label;
            mgr.CurrentProtocol.Label = newName;

            try
            {
                mgr.CurrentInfo.Name = newName;
                mgr.CurrentInfo.Category = ProtocolCat.User;
                mgr.DisplayCurrentProtocol();
            }
            catch (Exception x)
            {
                mgr.ErrorDialog("Protocol Save Error",
                    string.Format("Could not save \"{0}\"", mgr.CurrentProtocol.Label), x);
                mgr.CurrentProtocol.Label = label;
            }
        }

        private void ShowFileList()
        {
            UIManager mgr = UIManager.Instance();
            State = true;
            // One ProtocolInfo is reused, with its category switched, to look up first the factory
            // and then the user directory for the same operation type.
            ProtocolInfo info = new ProtocolInfo();
            info.OperationType = mgr.CurrentInfo.OperationType;

            info.Category = ProtocolCat.Factory;
            mgr.FilePad.FactoryDirectory = mgr.ProtocolFiles.GetProtocolDirectory(info);

            info.Category = ProtocolCat.User;
            mgr.FilePad.UserDirectory = mgr.ProtocolFiles.GetProtocolDirectory(info);

            // The pad opens on the factory list only when the current protocol is a factory one.
            if (mgr.CurrentInfo.Category == ProtocolCat.Factory)
            {
                mgr.FilePad.Factory = true;
            }
            else
            {
                mgr.FilePad.Factory = false;
            }

            base.ShowPad();
        }

        /// 		<summary>
        /// Close down form.
        /// 		</summary>
            public override bool EditComplete()
        {
            // Dialogs this control may have opened are force-closed before the base completes the
            // edit.
            CloseDialog();
            return base.EditComplete();
        }

        private void CloseDialog()
        {
            UIManager mgr = UIManager.Instance();
            mgr.Dialog.ForceClose();
            mgr.EditDialog.ForceClose();
        }

    }
}
