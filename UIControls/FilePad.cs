/*
 * Lists the data files of a directory in a scrolling list box. Repeating up and down buttons and
 * the arrow keys move the selection one item at a time. Initialize must run before use: it builds
 * the base skin, adds the buttons to SkinPanel and places the list, and the parameterless
 * constructor does not call it. Showing the pad rebuilds the list from Directory with extensions
 * stripped and selects a given name, and SelectedProtocol reads the selection back. CSVformat
 * chooses whether .csv or .xml files are listed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace UIControls
{
    // Summary:
    //     File list pad
    public class FilePad : EditPad
    {
        #region Data

        protected const int buttonWidth = 70;
        protected const int buttonHeight = 53;
        protected const int buttonGap = 12;
        protected const int btnsTop = 9;

        protected ScrollListBox fileListBox = new ScrollListBox();

        private TouchButton cmdUp;
        private TouchButton cmdDown;

        // Directory for files
        protected DirectoryInfo directory;

        private Dialog deleteDialog = new Dialog();

        private Font listFont;

        public bool CSVformat = true;

        #endregion Data

        #region Properties

        public DirectoryInfo Directory
        {
            get { return directory; }
            set { directory = value; }
        }

        // Summary:
        //     Return the currently selected protocol
        public string SelectedProtocol
        {
            get
            {
                return fileListBox.SelectedItemName;
            }
        }

        #endregion Properties

        #region Methods

        public FilePad()
        {
        }

        /// <summary>
        /// Toggles each direct child of the pad, for example to block input while a dialog is open.
        /// </summary>
        protected void EnablePad(bool state)
        {
            foreach (Control control in Controls)
                control.Enabled = state;
        }

        public override void Initialize(string normalArt, string downArt, bool OKButton)
        {
            base.Initialize(normalArt, downArt, OKButton);
            CreateButtons();

            fileListBox.Location = new Point(31, 15);

            listFont = new Font("Tahoma", 12, FontStyle.Regular);
            fileListBox.Font = listFont;
            Controls.Add(fileListBox);
            fileListBox.BringToFront();

            fileListBox.TabStop = false;
            fileListBox.KeyDown += new KeyEventHandler(fileListBox_KeyDown);
            KeyDown += new KeyEventHandler(FilePad_KeyDown);
        }

        private void FilePad_KeyDown(object sender, KeyEventArgs e)
        {
            // Only keys forwarded from the list box get the base Enter handling here, because
            // EditPad_KeyDown is subscribed on the pad and not on the list.
            if (sender == fileListBox)
                base.EditPad_KeyDown(sender, e);

            if (e.KeyCode == Keys.Up)
                cmdUp_Action(null, null);
            else if (e.KeyCode == Keys.Down)
                cmdDown_Action(null, null);
        }

        private void fileListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key handled and passes it on with the list box as sender, which is how
            // Enter pressed in the list reaches the OK action.
            e.Handled = true;
            FilePad_KeyDown(sender, e);
        }

        private void CreateButtons()
        {
            cmdUp = CreateButton();
            // The up button sits at the pad's right edge, btnsTop down, and the down button
            // follows directly below it.
            cmdUp.Location = new Point(Width - buttonWidth, btnsTop);
            cmdUp.Action += new EventHandler(cmdUp_Action);

            cmdDown = CreateButton();
            cmdDown.Location = new Point(Width - buttonWidth, cmdUp.Bottom);
            cmdDown.Action += new EventHandler(cmdDown_Action);
        }

        protected TouchButton CreateButton()
        {
            TouchButton button = new TouchButton();
            // The button acts on press, with Repeat and Momentary on; SkinPanel holds it and draws
            // it.
            button.Activation = TouchButton.ActivationState.OnPress;
            button.Repeat = true;
            button.Momentary = true;
            button.Size = new Size(buttonWidth, buttonHeight);
            button.Notify = false;
            button.Draw += new EventHandler(SkinPanel.TouchButton_Draw);
            SkinPanel.Controls.Add(button);
            return button;
        }

        // Summary:
        //     Show this EditPad for the given EditArea setting.
        // Parameters:
        //   setting:
        //		The EditArea setting that is triggering the edit action
        public override void ShowPad(SettingControl setting)
        {
            // The list is rebuilt unfiltered (-1) each time and the setting's Text is selected, so
            // setting must not be null. Focus moves to the list after base.ShowPad has focused the
            // pad, so arrow and Enter keys arrive through fileListBox_KeyDown.
            CreateFileList(-1);
            fileListBox.ShowCurrentItem(setting.Text);
            base.ShowPad(setting);
            fileListBox.Focus();
        }
        // Summary:
        //     Show this EditPad without a setting, listing files for the given operation type.
        public virtual void ShowWithoutSetting(int operationType)
        {
            // No setting is recorded here. EditPad.ShowPad places the pad from whichever setting
            // an earlier ShowPad(setting) stored, and leaves it where it is if none was stored.
            CreateFileList(operationType);
            fileListBox.ShowCurrentItem(string.Empty);
            base.ShowPad();
            fileListBox.Focus();

        }
        public override void Close()
        {
            CloseDialogs();
            base.Close();
        }
        private void CloseDialogs()
        {
            deleteDialog.ForceClose();
        }
        public void ShowCurrentFile(string filename)
        {
            fileListBox.ShowCurrentItem(filename);
        }

        // Fill the list with the files in the directory, sorted by date.
        public virtual void CreateFileList(int operationType)
        {
            // The base version ignores operationType and clears the list box's own item list
            // before refilling it.
            ArrayList itemsList = fileListBox.ItemsList;
            itemsList.Clear();

            FileInfo[] logFiles;
            
            logFiles = GetDateSortedFiles();
            

            for (int i = 0; i < logFiles.Length; i++)
            {
                // Drops the last four characters, so "Run1.csv" is listed as "Run1".
                itemsList.Add(logFiles[i].Name.Substring(0, logFiles[i].Name.Length - 4));
                
            }
        }
        // Summary:
        //     Get the data files in the directory sorted by date.
        public FileInfo[] GetDateSortedFiles()
        {
            string filter;
            FileInfo[] dataFiles;
            DateTime[] sortfiles;

            // Directory must be set before this runs.
            if (CSVformat == true)
                filter = "*.csv";
            else
                filter = "*.xml";
            dataFiles = directory.GetFiles(filter);
            sortfiles = new DateTime[dataFiles.Length];
            for (int i = 0; i < dataFiles.Length; i++)
                sortfiles[i] = dataFiles[i].LastWriteTime;
            // Array.Sort with a key array reorders dataFiles in step with the sorted write times,
            // in the order DateComparer gives.
            Array.Sort(sortfiles, dataFiles, new DateComparer());

            return dataFiles;
        }
        // Summary:
        //     Get the files sort latest modified the first
        public FileInfo[] GetDateSortedFiles(FileInfo[] dataFiles)
        {
            // Sorts the given array in place and returns that same array.
            DateTime[] sortfiles = new DateTime[dataFiles.Length];
            for (int i = dataFiles.Length - 1; i >= 0; i--)
                sortfiles[i] = dataFiles[i].LastWriteTime;
            Array.Sort(sortfiles, dataFiles, new DateComparer());
            return dataFiles;
        }
        protected void cmdUp_Action(object sender, EventArgs e)
        {
            fileListBox.MoveSelection(-1);
        }

        protected void cmdDown_Action(object sender, EventArgs e)
        {
            fileListBox.MoveSelection(+1);
        }

        #endregion Methods
    }
}
