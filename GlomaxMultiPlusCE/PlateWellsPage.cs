/*
 * Wizard page where the user picks which plate wells a run will read, using the shared plate pad
 * from Guide. Setting Active to true may first show a plate-adapter check dialog, then configures
 * and shows the pad from the protocol. Setting it to false closes the pad, copies its selections
 * back into the protocol and sets Result to a full or partial plate string. The adapter dialog can
 * also open the instrument door and block, pumping UI events, until the instrument stops reporting
 * busy.
 */
namespace Modulus {
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using UIControls;

    public class PlateWellsPage : WizardPage {
        private DialogFrm msgDialog;

        public PlateWellsPage(Control parent, string title) : base(parent, title) {
        }

        public override bool Active {
            set {
                base.Active = value;
                if (value) {
                    // The adapter reminder appears only when the protocol's well map compares
                    // unequal (by !=) to the pad's current map.
                    if (RunWizard.Protocol.WellMap != Guide.GuidePlatePad.WellMap)
                        ShowMessage();

                    ShowPlatePad();
                } else
                    HidePlatePad();
            }
        }

        private void ShowPlatePad() {
            // Pad size is columns times rows; for example, 12 × 8 gives 96 wells. It is set here,
            // before WellMap is assigned.
            Guide.GuidePlatePad.WellCount = RunWizard.Protocol.PlateColumns * RunWizard.Protocol.PlateRows;
            Guide.GuidePlatePad.SetParent(Parent);
            Guide.GuidePlatePad.ScreenLocation = new Point(140, 50);
            Guide.GuidePlatePad.WellMap = RunWizard.Protocol.WellMap;
            // Reference wells are passed only for absorbance protocols, and HidePlatePad reads
            // them back under the same condition.
            if (RunWizard.Protocol.Type == OperationType.Absorbance)
                Guide.GuidePlatePad.ReferenceWellMap = RunWizard.Protocol.ReferenceWellMap;
            Guide.GuidePlatePad.ShowPad();
            ((RunWizard) Parent).TitleMessage = Guide.Resources.GetString("plateWellsMessage");
        }

        private void ShowMessage() {
            Dialog dialog = new Dialog("DialogLarge.png");
            dialog.YesLabel = "Continue";
            dialog.NoLabel = "OpenDoor";
            dialog.SetParent(Parent);
            dialog.Modal = true;

            // msgDialog must be assigned before GetPlateAdapterMessages runs, because that method
            // styles msgDialog's control as well as choosing the text.
            msgDialog = new DialogFrm(dialog);
            string msg = GetPlateAdapterMessages();

            msgDialog.Show("Plate Adapter", msg, -1, DialogButtons.YesNo, null);

            // The button labelled OpenDoor returns No. Continue (Yes) leaves the door alone and
            // the method ends.
            if (msgDialog.DialogResult == DialogResult.No) {
                Instrument.CloseDoor(false);

                // We do not want to send any commands until the door opens,
                // so disable the navigation buttons.
                ((WizardBase) Parent).CmdBack.State = true;
                ((WizardBase) Parent).CmdNext.State = true;
                ((WizardBase) Parent).CmdCancel.State = true;
                ((WizardBase) Parent).CmdBack.Enabled = false;
                ((WizardBase) Parent).CmdNext.Enabled = false;
                ((WizardBase) Parent).CmdCancel.Enabled = false;

                // Wait for door to open (indicated when the instrument becomes not busy).
                while (Instrument.Busy) {
                    // Upon motor error, exit the loop.
                    if (Instrument.Status.RunState == RunState.NotDetected)
                        break;
                    // DoEvents keeps the touch screen repainting and responsive during the wait,
                    // and the 100 ms sleep limits how often Busy is polled.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                // Restore the navigation buttons.
                ((WizardBase) Parent).CmdBack.State = false;
                ((WizardBase) Parent).CmdNext.State = false;
                ((WizardBase) Parent).CmdCancel.State = false;
                ((WizardBase) Parent).CmdBack.Enabled = true;
                ((WizardBase) Parent).CmdNext.Enabled = true;
                ((WizardBase) Parent).CmdCancel.Enabled = true;

                // A fresh single-button dialog follows the adapter check. The door is commanded
                // closed only if OK comes back.
                dialog = new Dialog("DialogLarge.png");
                dialog.OKLabel = "Close Door";
                dialog.SetParent(Parent);
                dialog.Modal = true;

                msgDialog = new DialogFrm(dialog);
                msg = GetPlateAdapterMessages();

                msgDialog.Show("Plate Adapter", msg, -1, DialogButtons.OK, null);

                if (dialog.DialogResult == DialogResult.OK)
                    Instrument.CloseDoor(true);
            }
        }

        private string GetPlateAdapterMessages() {
            string retstring = "";
            // Column count picks the adapter: 3, 4, 6 or 8 columns get the blue message and 12
            // gets the green one. Any other count, such as 24, falls through to the 384 adapter
            // text with a smaller font.
            if ((RunWizard.Protocol.PlateColumns == 3) || (RunWizard.Protocol.PlateColumns == 4)
                || (RunWizard.Protocol.PlateColumns == 6) || (RunWizard.Protocol.PlateColumns == 8)) {
                msgDialog.DialogControl.MessageFont = new Font("Tahoma", 14, FontStyle.Regular);
                msgDialog.DialogControl.ButtonFont = new Font("Tahoma", 12, FontStyle.Regular);
                msgDialog.DialogControl.MessageLabel.BackColor = Color.CornflowerBlue;
                msgDialog.DialogControl.MessageLabel.ForeColor = Color.White;
                retstring = "Please verify that arrow on Blue 6-48 plate well adapter label is facing up and pointed towards the interior of the instrument.";
            }

            else if (RunWizard.Protocol.PlateColumns == 12) {
                msgDialog.DialogControl.MessageFont = new Font("Tahoma", 12, FontStyle.Regular);
                msgDialog.DialogControl.ButtonFont = new Font("Tahoma", 12, FontStyle.Regular);
                msgDialog.DialogControl.MessageLabel.BackColor = Color.Green;
                msgDialog.DialogControl.MessageLabel.ForeColor = Color.Black;
                retstring = "Please verify that arrow on Green 96 plate well adapter label is facing up and pointed towards the interior of the instrument.";
            }
            else {
                msgDialog.DialogControl.MessageFont = new Font("Tahoma", 10, FontStyle.Regular);
                msgDialog.DialogControl.ButtonFont = new Font("Tahoma", 10, FontStyle.Regular);
                msgDialog.DialogControl.MessageLabel.BackColor = Color.Yellow;
                msgDialog.DialogControl.MessageLabel.ForeColor = Color.Black;
                retstring = "Please verify that arrow on Gold 384 STD plate well adapter label is facing up and pointed towards the interior of the instrument. If using 384-well short plate, please verify that arrow on Red 384 Short plate well adapter label is facing up and pointed towards the interior of the instrument.";
            }

            return retstring;
        }

        private void HidePlatePad() {
            Guide.GuidePlatePad.Close();
            RunWizard.Protocol.WellMap = Guide.GuidePlatePad.WellMap;
            if (RunWizard.Protocol.Type == OperationType.Absorbance)
                RunWizard.Protocol.ReferenceWellMap = Guide.GuidePlatePad.ReferenceWellMap;

            // WellMapTotal(0) is compared with the plate's well count. For example, 96 selected
            // wells on a 12 × 8 plate yields the fullPlate result, and 95 yields partialPlate.
            if (RunWizard.Protocol.WellMapTotal(0) ==
                RunWizard.Protocol.PlateColumns * RunWizard.Protocol.PlateRows)
                Result = Guide.Resources.GetString("fullPlate");
            else
                Result = Guide.Resources.GetString("partialPlate");
        }
    }
}
