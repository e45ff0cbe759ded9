/*
 * Installs an embedded application image on Windows CE into one of two alternating program
 * folders, then switches shortcut files to point at it, so the installed version stays intact
 * until the new one is complete. On load, LoadCurrentVersion reads the Active, Backup and Shadow
 * shortcuts and the Startup folder to find the installed version. StartInstaller then runs
 * BeginInstallation, which cleans up stale images and writes a temp shortcut; it clears the target
 * folder, sums file sizes into totalFilesSize and checks free space. It then copies the embedded
 * resources and the old settings files, and commits by renaming shortcuts. All work runs on the UI
 * thread, and VerifyInstallStatus pumps messages so Cancel can stop the copy between chunks. The
 * Finish, Revert or Exit button goes through CloseInstaller, which can add a startup shortcut and
 * launch the chosen version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SetupFileBuilder;


namespace ModulusIISetupCE
{
    public class SetupForm : Form
    {
        #region WinCE functions imported from coredll.dll
        /// <summary>
        /// P/Invoke declarations for coredll.dll, the Windows CE system library.
        /// </summary>
        private class WinCE
        {
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool GetDiskFreeSpaceEx(string directoryName,
                out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool SHCreateShortcut(string szShortcut, string szTarget);

            [DllImport("coredll.dll")]
            public static extern bool SHGetShortcutTarget(string szShortcut, StringBuilder szTarget, int cbMax);

            /// <summary>
            /// Targets are written wrapped in quotes, so callers Trim('"') the result. On failure
            /// the empty string makes later prefix, suffix and equality tests fail instead of
            /// throwing. The 260-character buffer matches the usual MAX_PATH limit.
            /// </summary>
            public static string SHGetShortcutTarget(string szShortcut)
            {
                StringBuilder target = new StringBuilder(260);
                if (SHGetShortcutTarget(szShortcut, target, target.Capacity))
                    return target.ToString();
                else
                    return string.Empty;
            }
        }
        #endregion

        
        private const string ResourceFolder = "SourceFiles";
        private const string ProductFolder = @"\Hard Disk\Modulus Microplate";
        private const string StartupFolder = @"\Hard Disk\Startup";
        private const string MainProgramName = "Glomax Multi Plus CE.exe";
        /// <summary>
        /// Bytes kept free beyond the payload; VerifyFreeSpace adds this to totalFilesSize.
        /// </summary>
        private const long MinimumFreeSpace = 40000;

        /// <summary>
        /// These shortcuts record install state: Temp marks an unfinished install, Shadow holds the
        /// new version during commit, Active is the current version and Backup the previous one.
        /// </summary>
        private readonly string TempLink = Path.Combine(ProductFolder, @"_Temp_ Version.lnk");
        private readonly string ActiveLink = Path.Combine(ProductFolder, @"Active Version.lnk");
        private readonly string BackupLink = Path.Combine(ProductFolder, @"Backup Version.lnk");
        private readonly string ShadowLink = Path.Combine(ProductFolder, @"Shadow Version.lnk");
        /// <summary>
        /// Installs alternate between these two folders, so the folder of the installed version is
        /// never the target.
        /// </summary>
        private readonly string ProgramFolder1 = Path.Combine(ProductFolder, @"Program Files\Image 1");
        private readonly string ProgramFolder2 = Path.Combine(ProductFolder, @"Program Files\Image 2");

        /// <summary>
        /// Startup-folder shortcut that launches the program at power up; it may name a file that
        /// does not exist yet.
        /// </summary>
        private string bootupLink;
        /// <summary>
        /// Whichever of the Active, Backup or Shadow shortcuts names the installed version, or
        /// null.
        /// </summary>
        private string currentLink;
        /// <summary>
        /// Null when nothing is installed; set to ProductFolder itself for the flat layout with the
        /// program directly in it.
        /// </summary>
        private string currentFolder;
        private string installFolder;

        private bool isInstalling;
        private bool isCancelled;
        /// <summary>
        /// totalFilesSize is the progress denominator, summed by PrepareResourceFiles and
        /// PrepareCurrentFiles; totalBytesCopied advances as files are written.
        /// </summary>
        private long totalFilesSize;
        private long totalBytesCopied;

        #region Windows Form Designer fields (auto-generated code)
        private System.Windows.Forms.Button cmdInstall;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.CheckBox bootRunCheckBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox installIcon;
        private System.Windows.Forms.CheckBox exitRunCheckBox;
        #endregion

        private Rectangle controlPanel = new Rectangle(119, 121, 400, 190);

        public SetupForm(string[] args)
        {
            //
            // Windows Form Designer support
            //
            InitializeComponent();
            statusLabel.Visible = false;
            this.Text = String.Format(this.Text, "2.2.0 (Rev 3325)");

            // "/auto" as the first argument installs without waiting for the Install button;
            // SetupForm_Load starts it from a timer.
            if (args.Length > 0 && args[0] == "/auto")
            {
                autoInstall = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        private long GetFreeSpaceAvailable(string targetFolder)
        {
            long bytesAvailable;
            long totalBytes;
            long totalFreeBytes;
            if (!WinCE.GetDiskFreeSpaceEx(targetFolder, out bytesAvailable, out totalBytes, out totalFreeBytes))
            {
                // Reduces the path to its volume for the message: in "\Hard Disk\..." the second
                // backslash is at index 10, giving "\Hard Disk".
                int index = targetFolder.IndexOf('\\', 1);
                string targetRoot = index > 0 ? targetFolder.Substring(0, index) : targetFolder;
                string message = string.Format("Can't find free space on \"{0}\" (error {1:X8}).",
                    targetRoot, Marshal.GetLastWin32Error());
                throw new IOException(message);
            }
            // Returns the free bytes available to the caller, not the volume total.
            return bytesAvailable;
        }

        /// <summary>
        /// Reads the version text of an existing install from VersionInfo.dll, falling back to
        /// UIControls.dll. Comments is preferred over FileVersion. "(None)" means no folder or no
        /// version info, and "(Unknown)" means both fields are blank.
        /// </summary>
        private string GetAppVersion(string targetFolder)
        {
            FileVersionInfo version = null;
            if (targetFolder != null)
            {
                string fileName;
                fileName = Path.Combine(targetFolder, "VersionInfo.dll");
                version = FileVersionInfo.GetVersionInfo(fileName);
                if (version == null)
                {
                    fileName = Path.Combine(targetFolder, "UIControls.dll");
                    version = FileVersionInfo.GetVersionInfo(fileName);
                }
            }

            if (version == null)
                return "(None)";

            string comments = version.Comments;
            if (comments == null || comments.Trim().Length == 0)
                comments = version.FileVersion;

            if (comments == null || comments.Trim().Length == 0)
                return "(Unknown)";

            return comments;
        }
        
        private void UpdateProgressBar(long bytesCopied)
        {
            // Maps bytes onto the bar's 0..Maximum range, multiplying before dividing so long
            // arithmetic keeps precision: with Maximum 1000, 500,000 of 2,000,000 bytes gives 250.
            progressBar.Value = (int)(bytesCopied * progressBar.Maximum / totalFilesSize);
        }
        
        private string GetResourceName(string folderName, string resourceName)
        {
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            // With a null resourceName this yields the folder prefix ending in a dot, such as
            // "<assembly>.SourceFiles.", which GetResourceFiles matches against.
            return string.Format("{0}.{1}.{2}", appName, folderName, resourceName);
        }

        /// <summary>
        /// Returns the embedded files under the folder with the prefix stripped, so
        /// "&lt;assembly&gt;.SourceFiles.Main.exe" becomes "Main.exe". The list is sorted, which
        /// keeps the install order stable.
        /// </summary>
        private string[] GetResourceFiles(string folderName)
        {
            string prefix = GetResourceName(folderName, null);
            string[] list = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            List<string> matching = new List<string>(list.Length);
            foreach (string fullName in list)
            {
                if (fullName.StartsWith(prefix))
                    matching.Add(fullName.Substring(prefix.Length));
            }
            matching.Sort();
            return matching.ToArray();
        }

        private long GetResourceLength(string folderName, string fileName)
        {
            string resourceName = GetResourceName(folderName, fileName);
            using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                return input.Length;
            }
        }

        /// <summary>
        /// Empties the install folder before copying. All top-level files are deleted, and every
        /// subfolder except one named Data (in any case) is removed with its contents. A file that
        /// can't be deleted aborts the install, and the message shows its short name.
        /// </summary>
        private void PrepareTargetFolder(string targetFolder)
        {
            Directory.CreateDirectory(targetFolder);

            string[] oldFiles = Directory.GetFiles(targetFolder);
            foreach (string oldFile in oldFiles)
            {
                try
                {
                    File.Delete(oldFile);
                }
                catch (IOException)
                {
                    string shortName = Path.GetFileName(oldFile);
                    string message = string.Format("\"{0}\" can't be deleted; file may be in use.", shortName);
                    throw new IOException(message);
                }
            }

            string[] oldSubdirs = Directory.GetDirectories(targetFolder);
            foreach (string oldSubdir in oldSubdirs)
            {
                string folderName = Path.GetFileName(oldSubdir);
                if (string.Compare(folderName, "Data", true) != 0)
                    Directory.Delete(oldSubdir, true);
            }
        }


        /// <summary>
        /// Must run after BeginInstallation resets totalFilesSize and before VerifyFreeSpace reads
        /// the sum.
        /// </summary>
        string[] PrepareResourceFiles(string resourceFolder)
        {
            string[] sourceFiles = GetResourceFiles(resourceFolder);
            foreach (string sourceFile in sourceFiles)
                totalFilesSize += GetResourceLength(resourceFolder, sourceFile);
            return sourceFiles;
        }

        /// <summary>
        /// Copies one embedded file in 8 KB chunks, checking for cancel before each write and
        /// advancing progress by the bytes written; an existing target is overwritten.
        /// </summary>
        private void InstallResourceDataFile(string targetFolder, string sourceFolder, string fileName)
        {
            string targetPath = Path.Combine(targetFolder, fileName);
            string resourceName = GetResourceName(sourceFolder, fileName);

            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (Stream output = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                int bytesRead;
                byte[] buffer = new byte[8192];
                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    VerifyInstallStatus();
                    output.Write(buffer, 0, bytesRead);
                    totalBytesCopied += bytesRead;
                    UpdateProgressBar(totalBytesCopied);
                }
            }
        }

        /// <summary>
        /// A .setup resource packs several files read through SetupFileReader. BeginRead yields
        /// each entry's relative save path until none remain, ReadData streams that entry's bytes,
        /// and EndRead finishes it.
        /// </summary>
        private void InstallResourceSetupFile(string targetFolder, string sourceFolder, string fileName)
        {
            string resourceName = GetResourceName(sourceFolder, fileName);
            using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (SetupFileReader reader = new SetupFileReader(input))
            {
                int totalSize;
                string savePath;
                while (reader.BeginRead(out savePath, out totalSize))
                {
                    string targetPath = Path.Combine(targetFolder, savePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    using (Stream output = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        int bytesRead;
                        byte[] buffer = new byte[8192];
                        while ((bytesRead = reader.ReadData(buffer, 0, buffer.Length)) > 0)
                        {
                            VerifyInstallStatus();
                            output.Write(buffer, 0, bytesRead);
                            // Progress follows the package stream position rather than unpacked
                            // bytes, because totalFilesSize counted the resource's own length. The
                            // final position is added once after the package is done.
                            UpdateProgressBar(totalBytesCopied + input.Position);
                        }
                    }
                    reader.EndRead();
                }

                totalBytesCopied += input.Position;
                UpdateProgressBar(totalBytesCopied);
            }
        }

        private void InstallResourceFiles(string targetFolder, string sourceFolder, string[] fileNames)
        {
            foreach (string fileName in fileNames)
            {
                VerifyInstallStatus();

                // The extension decides the path: ".setup" (in any case) is unpacked, and anything
                // else is copied as-is under its resource name.
                if (fileName.EndsWith(".setup", StringComparison.OrdinalIgnoreCase))
                    InstallResourceSetupFile(targetFolder, sourceFolder, fileName);
                else
                    InstallResourceDataFile(targetFolder, sourceFolder, fileName);
            }
        }

        /// <summary>
        /// Collects the names of "*Settings.xml" files in the existing install so settings carry
        /// over into the new folder, and adds their sizes to totalFilesSize. With no current
        /// install the list is empty.
        /// </summary>
        string[] PrepareCurrentFiles(string currentFolder)
        {
            List<string> fileNames = new List<string>();

            if (currentFolder != null)
            {
                string[] sourceFiles = Directory.GetFiles(currentFolder, "*Settings.xml");
                foreach (string sourceFile in sourceFiles)
                {
                    FileInfo info = new FileInfo(sourceFile);
                    totalFilesSize += info.Length;
                    fileNames.Add(info.Name);
                }
            }

            return fileNames.ToArray();
        }

        private void InstallCurrentFiles(string targetFolder, string sourceFolder, string[] fileNames)
        {
            foreach (string fileName in fileNames)
            {
                VerifyInstallStatus();

                string targetPath = Path.Combine(targetFolder, fileName);
                string sourcePath = Path.Combine(sourceFolder, fileName);

                Directory.CreateDirectory(targetFolder);

                FileInfo info = new FileInfo(sourcePath);
                // Overwrites any same-named file already installed from the resources, so the
                // carried-over settings take precedence.
                info.CopyTo(targetPath, true);
                totalBytesCopied += info.Length;
                UpdateProgressBar(totalBytesCopied);
            }
        }

        void VerifyFreeSpace(string targetFolder)
        {
            long bytesAvailable = GetFreeSpaceAvailable(targetFolder);

            // The payload plus MinimumFreeSpace must fit: 3,000,000 bytes of files needs 3,040,000
            // bytes free.
            long bytesRequired = totalFilesSize + MinimumFreeSpace;
            if (bytesRequired > bytesAvailable)
            {
                int index = targetFolder.IndexOf('\\', 1);
                string targetRoot = index > 0 ? targetFolder.Substring(0, index) : targetFolder;
                string message = string.Format("Insufficient free space on \"{0}\" ({1} bytes required).",
                    targetRoot, bytesRequired, bytesAvailable);
                throw new IOException(message);
            }
        }

        /// <summary>
        /// Removes a folder tree only where it is empty. Children are visited first, and the
        /// non-recursive Delete fails on any folder still holding files; that failure is ignored,
        /// so the folder stays.
        /// </summary>
        private void DeleteEmptyFolders(string emptyFolder)
        {
            if (emptyFolder != null)
            {
                foreach (string subFolder in Directory.GetDirectories(emptyFolder))
                {
                    DeleteEmptyFolders(subFolder);
                }
                try { Directory.Delete(emptyFolder, false); }
                catch { }
            }
        }

        /// <summary>
        /// Clears the flat layout in ProductFolder once files live in an image folder. Matching
        /// files and the Protocols tree are removed, and each failure is ignored so leftovers don't
        /// fail a completed install.
        /// </summary>
        private void DeleteLegacyFiles(string legacyFolder)
        {
            string[] filePatterns = { "*.exe", "*.dll", "*.txt", "*.xml" };
            string[] folderNames = { "Protocols" };

            foreach (string filePattern in filePatterns)
            {
                string[] stagingFiles = Directory.GetFiles(legacyFolder, filePattern);
                foreach (string stagingFile in stagingFiles)
                {
                    try { File.Delete(stagingFile); }
                    catch { }
                }
            }

            foreach (string folderName in folderNames)
            {
                try { Directory.Delete(Path.Combine(legacyFolder, folderName), true); }
                catch { }
            }
        }

        private void LoadCurrentVersion()
        {
            string legacyStartupLink = Path.Combine(StartupFolder, "Modulus 96 CE.lnk");
            if (File.Exists(legacyStartupLink))
                File.Delete(legacyStartupLink);
                
            currentLink = null;

            string[] shortcutPaths = { ActiveLink, BackupLink, ShadowLink };
            // Default boot shortcut name, replaced below by the first existing startup shortcut
            // whose target is an .exe under ProductFolder.
            bootupLink = Path.Combine(StartupFolder, Path.GetFileNameWithoutExtension(MainProgramName)+".lnk");
            if (Directory.Exists(StartupFolder))
            {
                foreach (string startupPath in Directory.GetFiles(StartupFolder, "*.lnk"))
                {
                    string targetPath = WinCE.SHGetShortcutTarget(startupPath).Trim('"');
                    if (targetPath.StartsWith(ProductFolder, StringComparison.OrdinalIgnoreCase) &&
                        targetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        bootupLink = startupPath;
                        break;
                    }
                }
            }

            // Prefers the version shortcut whose target equals what the boot shortcut launches,
            // since that is the version that runs at power up.
            if (File.Exists(bootupLink))
            {
                string bootupPath = WinCE.SHGetShortcutTarget(bootupLink).Trim('"');
                foreach (string shortcutPath in shortcutPaths)
                {
                    if (File.Exists(shortcutPath))
                    {
                        string shortcutTarget = WinCE.SHGetShortcutTarget(shortcutPath).Trim('"');
                        if (shortcutTarget.Length > 0 &&
                            shortcutTarget.Equals(bootupPath, StringComparison.OrdinalIgnoreCase))
                        {
                            currentLink = shortcutPath;
                            break;
                        }
                    }
                }
            }
            
            // Otherwise takes the first existing shortcut in Active, Backup, Shadow order.
            if (currentLink == null)
            {
                foreach (string shortcutPath in shortcutPaths)
                {
                    if (File.Exists(shortcutPath))
                    {
                        currentLink = shortcutPath;
                        break;
                    }
                }
            }
            
            if (currentLink != null)
            {
                string targetPath = WinCE.SHGetShortcutTarget(currentLink).Trim('"');
                currentFolder = Path.GetDirectoryName(targetPath);
            }
            else if (File.Exists(Path.Combine(ProductFolder, MainProgramName)))
            {
                currentFolder = ProductFolder;
            }
            else
            {
                currentFolder = null;
            }
        }
        
        /// <summary>
        /// Removes leftovers of earlier installs, picks the install folder and marks the install as
        /// unfinished with TempLink. Any of the four shortcuts whose target folder differs from
        /// currentFolder is stale: it is moved to TempLink, its folder is deleted (never
        /// ProductFolder itself), then TempLink is removed. If the delete throws, either the
        /// shortcut or TempLink remains, so the next run finds that folder again.
        /// </summary>
        private void StartTransaction()
        {
            string[] shortcutPaths = { TempLink, ActiveLink, BackupLink, ShadowLink };
            foreach (string shortcutPath in shortcutPaths)
            {
                if (File.Exists(shortcutPath))
                {
                    // Clean up any old files ignored from commit/rollback
                    string targetPath = WinCE.SHGetShortcutTarget(shortcutPath).Trim('"');
                    string folderName = Path.GetDirectoryName(targetPath);
                    if (folderName == null || !folderName.Equals(currentFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        if (shortcutPath != TempLink)
                        {
                            if (!File.Exists(TempLink))
                                File.Move(shortcutPath, TempLink);
                        }
                        if (folderName != null && !folderName.Equals(ProductFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                if (Directory.Exists(folderName))
                                    Directory.Delete(folderName, true);
                            }
                            catch (IOException)
                            {
                                string shortName = Path.GetFileName(folderName);
                                if (folderName.StartsWith(ProductFolder+"\\", StringComparison.OrdinalIgnoreCase))
                                    shortName = folderName.Substring(ProductFolder.Length + 1);
                                string message = string.Format("\"{0}\" can't be deleted; files may be in use.", shortName);
                                throw new IOException(message);
                            }
                        }

                        File.Delete(TempLink);
                    }
                }
            }

            // Remove any empty folders left behind
            if (Directory.Exists(ProductFolder))
            {
                string[] subFolders = Directory.GetDirectories(ProductFolder);
                foreach (string subFolder in subFolders)
                {
                    DeleteEmptyFolders(subFolder);
                }
            }
            
            // Choose which folder to install in
            if (currentFolder == null ||
                !currentFolder.Equals(ProgramFolder1, StringComparison.OrdinalIgnoreCase))
            {
                installFolder = ProgramFolder1;
            }
            else
            {
                installFolder = ProgramFolder2;
            }
            Directory.CreateDirectory(installFolder);
            // The target ends with a backslash, so after Trim('"') Path.GetDirectoryName returns
            // installFolder itself. A later run then sees it differs from currentFolder and
            // deletes the interrupted install.
            if (!WinCE.SHCreateShortcut(TempLink, "\"" + installFolder + "\\\""))
            {
                throw new IOException(string.Format("Can't create shortcut file \"{0}\" (error {1:X8}).",
                    Path.GetFileName(TempLink), Marshal.GetLastWin32Error()));
            }
        }

        /// <summary>
        /// Switches the shortcuts to the new version. Shadow is created first, pointing at the new
        /// program, and TempLink is dropped. The old link then becomes BackupLink and an existing
        /// boot shortcut is overwritten with the new target. Shadow is renamed to Active last;
        /// LoadCurrentVersion also accepts Shadow, so a stop before that rename still leaves a
        /// findable version.
        /// </summary>
        private void CommitTransaction()
        {
            string path = "\"" + Path.Combine(installFolder, MainProgramName) + "\"";
            if (!WinCE.SHCreateShortcut(ShadowLink, path))
            {
                throw new IOException(string.Format("Can't create shortcut file \"{0}\" (error {1:X8}).",
                    Path.GetFileName(ShadowLink), Marshal.GetLastWin32Error()));
            }

            File.Delete(TempLink);

            if (currentLink != null && currentLink != BackupLink)
                File.Move(currentLink, BackupLink);
                
            // Only an existing boot shortcut is updated; CloseInstaller creates one when
            // bootRunCheckBox is checked.
            if (File.Exists(bootupLink))
                File.Copy(ShadowLink, bootupLink, true);
                
            File.Move(ShadowLink, ActiveLink);
        }

        private bool autoInstall;

        /// <summary>
        /// Resets the size total and disables Install before StartTransaction; its exceptions reach
        /// StartInstaller's handlers.
        /// </summary>
        private void BeginInstallation()
        {
            totalFilesSize = 0;
            progressBar.Value = 0;
            cmdInstall.Enabled = false;
            statusLabel.Text = string.Format("Installing version {0}", "2.2.0 (Rev 3325)");
            statusLabel.Visible = true;
            statusLabel.Update();
            
            StartTransaction();
        }

        private void EndInstallation()
        {
            CommitTransaction();
            isInstalling = false;

            // currentLink and currentFolder now name the new version, so CloseInstaller launches
            // it.
            string oldFolder = currentFolder;
            currentLink = ActiveLink;
            currentFolder = installFolder;

            // Only the flat layout, where currentFolder was ProductFolder, has legacy files to
            // remove.
            if (oldFolder == ProductFolder)
                DeleteLegacyFiles(oldFolder);

            statusLabel.Text = "Installation succeeded.";

            // With a boot shortcut already present, the checkboxes stay hidden but launch-on-close
            // is still checked, and an automatic install closes right away. Without one, both
            // options are shown checked.
            if (File.Exists(bootupLink))
            {
                exitRunCheckBox.Checked = true;
                if (autoInstall)
                {
                    CloseInstaller();
                    return;
                }
            }
            else
            {
                bootRunCheckBox.Checked = true;
                exitRunCheckBox.Checked = true;
                bootRunCheckBox.Visible = true;
                exitRunCheckBox.Visible = true;
            }

            cmdCancel.Text = "Finish";
            cmdCancel.Enabled = true;
        }

        /// <summary>
        /// Installation runs on the UI thread, so DoEvents lets a Cancel click reach
        /// cmdCancel_Click and set isCancelled. The next call then throws UserCancelException,
        /// which unwinds out of any copy loop to StartInstaller.
        /// </summary>
        private void VerifyInstallStatus()
        {
            Application.DoEvents();

            if (isInstalling && isCancelled)
            {
                throw new UserCancelException();
            }
        }

        private class UserCancelException : ApplicationException
        {
            public UserCancelException() : base()
            {
            }
        }

        /// <summary>
        /// Drives one install, and the order matters. BeginInstallation chooses installFolder,
        /// which PrepareTargetFolder needs. Each Prepare call adds to totalFilesSize, which
        /// VerifyFreeSpace and the progress bar read.
        /// </summary>
        private void StartInstaller()
        {
            bool failed = false;
            try
            {
                isInstalling = true;
                isCancelled = false;

                BeginInstallation();

                PrepareTargetFolder(installFolder);
                string[] resourceFiles = PrepareResourceFiles(ResourceFolder);
                string[] currentFiles = PrepareCurrentFiles(currentFolder);
                
                VerifyFreeSpace(installFolder);

                InstallResourceFiles(installFolder, ResourceFolder, resourceFiles);
                InstallCurrentFiles(installFolder, currentFolder, currentFiles);
                
                EndInstallation();
                isInstalling = false;
            }
            catch (UserCancelException)
            {
                statusLabel.Text = "Installation cancelled.";
                statusLabel.Update();
                failed = true;
            }
            catch (Exception ex)
            {
                statusLabel.Text = string.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                statusLabel.Update();
                failed = true;
            }

            // On failure no shortcuts have been switched, so the previous version stays current.
            // Files already written stay behind TempLink, and StartTransaction removes them on the
            // next run.
            if (!failed)
                return;

            isInstalling = false;
            
            // Revert closes through CloseInstaller, which launches the old version only if
            // exitRunCheckBox is checked, as auto mode sets below; Exit is shown when nothing was
            // installed before.
            if (currentFolder != null)
                cmdCancel.Text = "Revert";
            else
                cmdCancel.Text = "Exit";
            cmdCancel.Enabled = true;
            
            if (autoInstall)
            {
                exitRunCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Applies the finish options: bootRun copies ActiveLink to the startup shortcut, and
        /// exitRun launches currentLink's target or the main program in currentFolder. Every error
        /// is swallowed, so the form always closes.
        /// </summary>
        private void CloseInstaller()
        {
            try
            {
                if (bootRunCheckBox.Checked)
                {
                    Directory.CreateDirectory(StartupFolder);
                    File.Copy(ActiveLink, bootupLink, true);
                }

                if (exitRunCheckBox.Checked)
                {
                    string exitPath = null;
                    if (currentLink != null)
                    {
                        exitPath = WinCE.SHGetShortcutTarget(currentLink).Trim('"');
                    }
                    else if (currentFolder != null)
                    {
                        exitPath = Path.Combine(currentFolder, MainProgramName);
                    }

                    if (exitPath != null)
                    {
                        cmdCancel.Enabled = false;
                        exitRunCheckBox.Enabled = false;
                        bootRunCheckBox.Enabled = false;
                        statusLabel.Text = string.Format("Launching {0} software...", "Modulus II Microplate");
                        statusLabel.Update();
                                                            
                        Process.Start(exitPath, string.Empty);
                        // Keep the setup app open for a while so the user knows what happened
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
            catch { }

            Close();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources
                = new System.ComponentModel.ComponentResourceManager(typeof(SetupForm));
            this.cmdInstall = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.exitRunCheckBox = new System.Windows.Forms.CheckBox();
            this.bootRunCheckBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.installIcon = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdInstall
            // 
            this.cmdInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdInstall.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(222)))), ((int)(((byte)(173)))));
            this.cmdInstall.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular);
            this.cmdInstall.Location = new System.Drawing.Point(17, 142);
            this.cmdInstall.Name = "cmdInstall";
            this.cmdInstall.Size = new System.Drawing.Size(92, 36);
            this.cmdInstall.TabIndex = 3;
            this.cmdInstall.Text = "Install";
            this.cmdInstall.Visible = false;
            this.cmdInstall.Click += new System.EventHandler(this.cmdInstall_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(222)))), ((int)(((byte)(173)))));
            this.cmdCancel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular);
            this.cmdCancel.Location = new System.Drawing.Point(329, 142);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(92, 36);
            this.cmdCancel.TabIndex = 0;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.statusLabel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular);
            this.statusLabel.Location = new System.Drawing.Point(91, 22);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(355, 47);
            this.statusLabel.Text = "Install Version:   1.0.21 (Rev 488+) ?\r\nOld version\r\n";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Enabled = false;
            this.progressBar.Location = new System.Drawing.Point(91, 74);
            this.progressBar.Maximum = 1000;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(330, 17);
            // 
            // exitRunCheckBox
            // 
            this.exitRunCheckBox.Location = new System.Drawing.Point(91, 118);
            this.exitRunCheckBox.Name = "exitRunCheckBox";
            this.exitRunCheckBox.Size = new System.Drawing.Size(330, 20);
            this.exitRunCheckBox.TabIndex = 2;
            this.exitRunCheckBox.Text = "Launch Glomax Multi Plus";
            this.exitRunCheckBox.Visible = false;
            // 
            // bootRunCheckBox
            // 
            this.bootRunCheckBox.Location = new System.Drawing.Point(91, 97);
            this.bootRunCheckBox.Name = "bootRunCheckBox";
            this.bootRunCheckBox.Size = new System.Drawing.Size(330, 20);
            this.bootRunCheckBox.TabIndex = 1;
            this.bootRunCheckBox.Text = "Automatically run Glomax Multi Plus at power up";
            this.bootRunCheckBox.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(222)))), ((int)(((byte)(173)))));
            this.panel1.Controls.Add(this.installIcon);
            this.panel1.Controls.Add(this.cmdInstall);
            this.panel1.Controls.Add(this.cmdCancel);
            this.panel1.Controls.Add(this.progressBar);
            this.panel1.Controls.Add(this.bootRunCheckBox);
            this.panel1.Controls.Add(this.exitRunCheckBox);
            this.panel1.Controls.Add(this.statusLabel);
            this.panel1.Location = new System.Drawing.Point(88, 121);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(449, 190);
            // 
            // installIcon
            // 
            this.installIcon.Image = ((System.Drawing.Image)(resources.GetObject("installIcon.Image")));
            this.installIcon.Location = new System.Drawing.Point(17, 24);
            this.installIcon.Name = "installIcon";
            this.installIcon.Size = new System.Drawing.Size(68, 67);
            // 
            // SetupForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "SetupForm";
            this.Text = "Glomax Multi Plus Embedded Software";
            this.Load += new System.EventHandler(this.SetupForm_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Entry point; off Windows CE it only shows install instructions and exits.
        /// </summary>
        private static void Main(string[] args)
        {
            // If not running on Windows CE, show installation instructions instead
            if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                const string title = "Glomax Multi Plus Embedded Software";
                string text = String.Format(
"To install the Glomax Multi Plus embedded software, please copy this file to a USB \"thumb drive\"  \r\n" +
"and plug it into the USB slot on the upper left front panel of your instrument.  Open the\r\n" +
"file there to begin installation.  \r\n"+
"\r\n"+
"Version:\t{0}", "2.2.0 (Rev 3325)");
                MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }

            Application.Run(new SetupForm(args));
        }

        private void SetupForm_Load(object sender, EventArgs e)
        {
            LoadCurrentVersion();

            if (autoInstall)
            {
                // A 100 ms timer lets the form appear and paint before the install, which blocks
                // the UI thread, begins.
                startTimer = new Timer();
                startTimer.Interval = 100;
                startTimer.Tick += new EventHandler(startTimer_Tick);
                startTimer.Enabled = true;
            }
            else
            {
                statusLabel.Text = string.Format("Install new version: {0} ?\r\nOld version: {1}",
                        "2.2.0 (Rev 3325)", GetAppVersion(currentFolder));
                statusLabel.Visible = true;
                statusLabel.Update();
                
                cmdInstall.Visible = true;
            }
        }

        private Timer startTimer;

        private void startTimer_Tick(object sender, EventArgs e)
        {
            // Disabled first, so the install runs only once.
            startTimer.Enabled = false;
            StartInstaller();
        }

        private void cmdInstall_Click(object sender, EventArgs e)
        {
            StartInstaller();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // During installation Cancel only raises the flag; VerifyInstallStatus acts on it at
            // the next chunk or file.
            if (isInstalling)
            {
                isCancelled = true;
                statusLabel.Text = "Installation cancelled.";
                statusLabel.Update();
            }
            else
            {
                CloseInstaller();
            }
        }

        /// <summary>
        /// Paints the gradient into an off-screen bitmap, then draws that bitmap in one step, from
        /// darker green at the top to a pale tint at the bottom.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Bitmap bitmap = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bitmap);
            GradientFill.Fill(g, this.ClientRectangle,
                Color.FromArgb(0x96, 0xc5, 0x6f),
                Color.FromArgb(0xf2, 0xf8, 0xed),
                GradientFill.FillDirection.TopToBottom);
            e.Graphics.DrawImage(bitmap, 0, 0);
            g.Dispose();
            bitmap.Dispose();
        }
    }

}
