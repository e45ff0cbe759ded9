/*
 * Extends the file pad with Preset and User tabs that switch Directory between FactoryDirectory
 * and UserDirectory, remembering the selected name separately for each tab. Rename and Delete
 * buttons act on the selected file in the current directory and are shown only on the User tab.
 * Their dialogs disable the pad until the dialog callbacks run. CreateFileList can keep only the
 * files whose ReaderType line carries a given operation type, and it lists names in NameComparer
 * order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;

namespace UIControls
{
    // Summary:
    //     Protocol file pad with preset and user tabs
    public class ProtocolFilePad : FilePad
    {
        #region Data

        const int factoryWidth = 96;
        const int userWidth = 112;
        const int tabHeight = 36;

        public bool Factory;

        private PlainButton cmdRename;
        private PlainButton cmdDelete;
        private TouchButton cmdFactory;
        private TouchButton cmdUser;
        private EditDialog renameDialog = new EditDialog();

        // Directory for files
        public DirectoryInfo FactoryDirectory;
        public DirectoryInfo UserDirectory;
        private string curFactoryProtocolName;
        private string curUserProtocolName;
        private Dialog confirmDlg;

        #endregion Data
        #region Methods

        // Default pad with OK button
        public ProtocolFilePad()
            : this("FilePadNormal.png", "FilePadDown.png", true)
        {
        }

        public ProtocolFilePad(string normalArt, string downArt, bool OKButton)
        {
            // FilePad's Initialize runs first, so the list box, skin and up and down buttons exist
            // before the list is resized and moved below the tabs.
            Initialize(normalArt, downArt, OKButton);
            fileListBox.Size = new Size(226, 253);
            fileListBox.Location = new Point(32, 41);
            fileListBox.ListBoxItemMax = 13;
            // Rename and Delete exist only when there is an OK button, which is why ShowEditBtns
            // checks for null.
            if (OKButton)
                CreateButtons();

            cmdFactory = CreateTabButton(new Point(27, 5));
            cmdFactory.Width = factoryWidth;
            cmdFactory.ButtonIndex = 0;
            cmdFactory.Text = "Preset";
            // The User tab starts at the Preset tab's right edge and keeps the 112-pixel width
            // from CreateTabButton. ButtonIndex 0 or 1 tells cmdTab_Action which tab was pressed.
            cmdUser = CreateTabButton(new Point(cmdFactory.Right, 5));
            cmdUser.ButtonIndex = 1;
            cmdUser.Text = "User";
        }

        private void CreateButtons()
        {
            // Delete sits directly under Rename at the pad's right edge. Both go into the pad's
            // own Controls, so EnablePad toggles them.
            Point location = new Point(Width - 70, 127);
            cmdRename = CreateButton("RenameBtnNormal.png", "RenameBtnDown.png", location, cmdRename_Action);
            location = new Point(cmdRename.Left, cmdRename.Bottom);
            cmdDelete = CreateButton("DeleteBtnNormal.png", "DeleteBtnDown.png", location, cmdDelete_Action);
        }

        private PlainButton CreateButton(string normalArt, string downArt, Point location, EventHandler action)
        {
            PlainButton button = new
            PlainButton(location, normalArt, downArt, "", action);
            Controls.Add(button);
            button.BringToFront();
            return button;
        }

        private TouchButton CreateTabButton(Point location)
        {
            TouchButton button = new TouchButton();
            button.Activation = TouchButton.ActivationState.OnPress;
            button.Momentary = false;
            button.Size = new Size(userWidth, tabHeight);
            button.Notify = false;
            button.Draw += new EventHandler(SkinPanel.TouchButton_Draw);
            SkinPanel.Controls.Add(button);
            button.Location = location;
            button.Action += new EventHandler(cmdTab_Action);
            return button;
        }

        private void cmdTab_Action(object sender, EventArgs e)
        {
            // Order matters. The selection is saved under the old tab before Factory changes. The
            // new tab's directory is then listed unfiltered and its remembered name selected,
            // which is null if that tab never saved one.
            SaveName(SelectedProtocol);
            Factory = ((TouchButton)sender).ButtonIndex == 0;
            SetDirectory();
            CreateFileList(-1);
            fileListBox.ShowCurrentItem(GetName());
        }

        private void ShowEditBtns(bool show)
        {
            if (cmdDelete != null)
                cmdDelete.Visible = show;
            if (cmdRename != null)
                cmdRename.Visible = show;
        }

        private void SetTabs()
        {
            // The current tab is made inactive and latched on, the other one active and off;
            // Rename and Delete show only on the User tab.
            cmdFactory.InActive = Factory;
            cmdFactory.State = Factory;
            cmdUser.InActive = !Factory;
            cmdUser.State = !Factory;
            ShowEditBtns(!Factory);
        }

        private void SetDirectory()
        {
            SetTabs();
            if (Factory)
                Directory = FactoryDirectory;
            else
                Directory = UserDirectory;
        }

        private void SaveName(string name)
        {
            if (Factory)
                curFactoryProtocolName = name;
            else
                curUserProtocolName = name;
        }

        private string GetName()
        {
            if (Factory)
                return curFactoryProtocolName;
            return curUserProtocolName;
        }

        public override void ShowPad(SettingControl setting)
        {
            // The setting's Name is remembered for the current tab. EditPad.ShowPad(setting) later
            // reaches the ShowPad() override through its virtual call, so SetDirectory runs again
            // with the same tab.
            SaveName(setting.Name);
            SetDirectory();
            base.ShowPad(setting);
        }

        public override void ShowWithoutSetting(int operationType)
        {
            SetDirectory();
            base.ShowWithoutSetting(operationType);
        }

        public override void ShowPad()
        {
            SetDirectory();
            base.ShowPad();
        }

        public override void Close()
        {
            base.Close();
            renameDialog.ForceClose();
        }

        protected void cmdRename_Action(object sender, EventArgs e)
        {
            // Only acts when there is a selection. The dialog is prefilled with the current name,
            // and the pad stays disabled until cmdRenameFile_Action re-enables it.
            if (SelectedProtocol != "")
            {
                renameDialog.SetParent(this.Parent);
                renameDialog.EditText = SelectedProtocol;
                renameDialog.Show("Rename Protocol", "", DialogButtons.OKCancel, new EventHandler(cmdRenameFile_Action));
                renameDialog.Editing = true;
                cmdRename.State = false;
                EnablePad(false);
            }

        }

        private void cmdRenameFile_Action(object sender, EventArgs e)
        {
            // The pad is re-enabled whatever the dialog result; only OK goes on to the rename.
            EnablePad(true);

            if (renameDialog.DialogResult != DialogResult.OK)
                return;
            try
            {
                RenameFile(renameDialog.EditText);
            }
            catch
            {
               // Any exception from RenameFile is reported with the same name-in-use message.
               Dialog edit = new Dialog();
               edit.SetParent(this.Parent);
               string editStr = "Name already in use.";
               edit.Show("Rename Protocol", editStr, DialogButtons.OK, null);
            }

        }
        // get the file with the selected protocol name in the given folder.
        private void RenameFile(string newName)
        {
            // Looks up the selected name with a .csv extension whatever CSVformat says; if no such
            // file exists, nothing changes.
            FileInfo[] fileInfo = directory.GetFiles(SelectedProtocol + ".csv");
            // Check first if file exists.
            if (fileInfo.GetLength(0) > 0)
            {
                string str = Path.Combine(fileInfo[0].DirectoryName, newName + ".csv");
                // Moves the file within the same directory, then rebuilds the list unfiltered and
                // selects the new name.
                fileInfo[0].MoveTo(str);
                CreateFileList(-1);
                ShowCurrentFile(newName);
            }
        }
        private void cmdDelete_Action(object sender, EventArgs e)
        {
            // A new modal dialog is made on each press. With no selection it is never shown, and
            // the pad stays enabled.
            confirmDlg = new Dialog("DialogLarge.png");
            confirmDlg.SetParent(this.Parent);
            confirmDlg.Modal = true;
            if (!string.IsNullOrEmpty(SelectedProtocol))
            {
                confirmDlg.Show("Confirm Delete", "Permanently delete protocol '" +
                    SelectedProtocol + "' ?", DialogButtons.OKCancel, new EventHandler(DeleteFile));
                EnablePad(false);
            }
        }

        private void DeleteFile(object sender, EventArgs e)
        {
            EnablePad(true);
            // The pad is re-enabled first. On OK the first matching file is deleted, the list is
            // rebuilt unfiltered and the selection is cleared with an empty name.
            if (confirmDlg.DialogResult == DialogResult.OK)
            {
                // get the file with the selected protocol name in the given folder.
                FileInfo[] fileInfo = directory.GetFiles(SelectedProtocol + ".csv");
                // Check first if file exists.
                if (fileInfo.GetLength(0) > 0)
                {
                    fileInfo[0].Delete();
                    CreateFileList(-1);
                    ShowCurrentFile("");
                }
            }
        }
        // Fill the list with the protocol files in the directory for the given operation type.
        public override void CreateFileList(int operationType)
        {
            string filter;
            ArrayList itemsList = fileListBox.ItemsList;
            if (CSVformat == true)
                filter = "*.csv";
            else
                filter = "*.xml";
            itemsList.Clear();

            // A null directory leaves the list empty.
            if (directory != null)
            {
                FileInfo[] dataFiles;
                dataFiles = directory.GetFiles(filter);

                // Filtering by operation type happens before the NameComparer sort. Four
                // characters are then trimmed from each name, so "Mix.csv" is listed as "Mix".
                dataFiles = GetProtocolFiles(dataFiles, operationType);

                Array.Sort(dataFiles, new NameComparer());

                for (int i = 0; i < dataFiles.Length; i++)
                {
                    itemsList.Add(dataFiles[i].Name.Substring(0, dataFiles[i].Name.Length - 4));
                }
            }


        }

        private FileInfo[] GetProtocolFiles(FileInfo[] dataFiles, int operationType)
        {
            // -1 means no filtering, and the array is returned as given.
            if (operationType == -1)
            {
                return dataFiles;
            }
            else
            {
                ArrayList tempList = new ArrayList();
                for (int file = 0; file < dataFiles.Length; file++)
                {
                    // Process each line of file
                    using (StreamReader reader = new StreamReader(dataFiles[file].FullName))
                    {
                        string line;
                        string[] item;
                        // Reads until the first line whose first field is ReaderType, or until the
                        // end of the file.
                        do
                        {
                            line = reader.ReadLine();
                            if (line != null)
                            {
                                // Leading commas are stripped before splitting. Example:
                                // ",,ReaderType,X,3" becomes "ReaderType,X,3", and its third field
                                // 3 keeps the file when operationType is 3.
                                line = line.TrimStart(',');
                            }

                            // At end of file, line is null and an empty string is split instead,
                            // so item[0] can still be read by the loop test.
                            item = (line ?? "").Split(',');

                        } while (line != null && item[0].ToString() != "ReaderType");

                        //  get the operational type.
                        if (line != null && Convert.ToInt16(item[2]) == operationType)
                        {

                            FileInfo finfo = new FileInfo(dataFiles[file].Name); ;
                            tempList.Add(finfo);

                        }
                    }

                }
                // The kept files are copied from the ArrayList into a FileInfo array of exactly
                // that size.
                dataFiles = new FileInfo[tempList.Count];

                for (int fileIndex = 0; fileIndex < tempList.Count; fileIndex++)
                {
                    dataFiles[fileIndex] = (FileInfo)tempList[fileIndex];
                }
                return dataFiles;

            }
        }
        #endregion Methods
    }
}
