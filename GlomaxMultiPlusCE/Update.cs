/*
 * Looks in the root of a USB flash drive for firmware (.ldf) files and a software installer, and
 * offers each one through DialogFrm prompts. ConfirmUpdate checks at once if a drive is present;
 * if none is present, a user-started check waits for one first. Firmware is offered when the drive
 * holds .ldf files and either the user asked or the copy in the config folder differs. Otherwise,
 * unless the LDFUpdate flag is set in config, the installer is checked. Accepting firmware copies
 * the files and sets that flag, and accepting the installer starts it with "/auto" and exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Beltetro.LLC.Client;

using ModulusIISetupCE;
using UIControls;

namespace Modulus
{
	internal class Update
	{
		private const string installerPrefix = "Modulus";

		private const string installerID = "SetupCE";

		private const string dialogTitle = "Update";

		private DialogFrm updateDialog;

		private string installerName = string.Empty;

		private bool userUpdate;

		public void ConfirmUpdate(bool user)
		{
			// The callbacks read this flag. A user-started check offers firmware again even if
			// already copied, offers installers that are not newer, and reports a missing
			// installer.
			userUpdate = user;
			if (FlashDrive.Detected)
			{
				TestUpdates();
			}
			else if (user)
			{
				WaitForFlash waitForFlash = new WaitForFlash(dialogTitle, "");
				waitForFlash.ShowDialog(TestUpdates);
			}
		}

		private void TestUpdates()
		{
			if (GetUSBLDFFiles() != null)
			{
				// An automatic check shows no firmware prompt when the drive's files already match
				// the copied ones.
				if (userUpdate || !LDFCopied())
				{
					LDFUpdateOptions();
					return;
				}
			}
			ConfigSettings.Application.Load();
			// The LDFUpdate flag, written by cmdUpdate_Action, stops the installer check. If the
			// key is absent, false is passed as the default.
			if ((bool)ConfigSettings.Application.GetValue("UserInterface", "LDFUpdate", false))
			{
				return;
			}
			TestInstaller();
		}

		private FileInfo[] GetUSBLDFFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(FlashDrive.Root);
			// Only files directly in the drive root are scanned. Subfolders are not searched.
			FileInfo[] files = Array.FindAll(dir.GetFiles(), IsLDFFile);
			if (files.Length > 0)
			{
				return files;
			}
			// Returns null instead of an empty array when nothing matches, so callers test for
			// null.
			return null;
		}

		public FileInfo[] GetLDFFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(ConfigSettings.ConfigPath);
			FileInfo[] files = Array.FindAll(dir.GetFiles(), IsLDFFile);
			if (files.Length > 0)
			{
				return files;
			}
			return null;
		}

		private static bool IsLDFFile(FileInfo file)
		{
			return file.Extension.Equals(".ldf", StringComparison.OrdinalIgnoreCase);	// as the stick's FAT file system
		}

		private void LDFUpdateOptions()
		{
            updateDialog = new DialogFrm();
            updateDialog.Show(dialogTitle, "Update the firmware?", -1, DialogButtons.OKCancel, cmdUpdate_Action);
		}

		/// <summary>
		/// Compares only the first ten lines of the first file found in each folder. A differing
		/// line or any exception counts as not copied. For example, with no .ldf file in the config
		/// folder, GetLDFFiles returns null, indexing it throws, and the catch returns false. Two
		/// files shorter than ten lines both read null past their end, so those lines compare
		/// equal.
		/// </summary>
		private bool LDFCopied()
		{
			try
			{
				FileInfo[] usbLDFFiles = GetUSBLDFFiles();
				FileInfo[] ldfFiles = GetLDFFiles();
				FileStream usbFile = usbLDFFiles[0].OpenRead();
				using (StreamReader usbReader = new StreamReader(usbFile))
				{
					FileStream ldfFile = ldfFiles[0].OpenRead();
					using (StreamReader ldfReader = new StreamReader(ldfFile))
					{
						for (int i = 0; i < 10; i++)
						{
							string ldfLine = ldfReader.ReadLine();
							if (usbReader.ReadLine() != ldfLine)
							{
								return false;
							}
						}
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void cmdUpdate_Action(object sender, EventArgs e)
		{
			// Any result other than OK skips the firmware and goes on to the installer check.
			if (updateDialog.DialogResult != DialogResult.OK)
			{
				TestInstaller();
				return;
			}
			CopyLDFFiles();
			ConfigSettings.Application.Load();
			// Once this is saved, later calls to TestUpdates stop before offering an installer.
			ConfigSettings.Application.SetValue("UserInterface", "LDFUpdate", true);
			ConfigSettings.Application.Save();
			DialogFrm dialogFrm = new DialogFrm();
			// Shown with no buttons and no callback.
			dialogFrm.Show(dialogTitle, "To start the firmware update, turn the instrument off, remove USB memory stick, then turn the instrument on.", -1, DialogButtons.None, null);
		}

		private void CopyLDFFiles()
		{
			string configPath = ConfigSettings.ConfigPath;
			FileInfo[] usbLDFFiles = GetUSBLDFFiles();
			for (int i = 0; i < usbLDFFiles.Length; i++)
			{
				string destFileName = Path.Combine(configPath, usbLDFFiles[i].Name);
				// The true argument overwrites copies already in the config folder.
				usbLDFFiles[i].CopyTo(destFileName, true);
			}
		}

		public void FlashStatusHandler(object sender, EventArgs e)
		{
			// Checks only when the instrument is neither running nor updating, and treats the
			// check as automatic.
			if (Instrument.Status.RunState != RunState.Running && Instrument.Status.RunState != RunState.Updating)
			{
				ConfirmUpdate(user: false);
			}
		}

		private void TestInstaller()
		{
			FileInfo fileInfo = null;
			DirectoryInfo dir = new DirectoryInfo(FlashDrive.Root);
			// Matches names that start with "Modulus" and end in ".exe", ignoring case.
			FileInfo[] files = Array.FindAll(dir.GetFiles(), delegate(FileInfo file) { return file.Name.StartsWith(installerPrefix, StringComparison.OrdinalIgnoreCase) && file.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase); });
			foreach (FileInfo candidate in files)
			{
				// The name must contain "SetupCE" after its first character. This test is
				// case-sensitive, and the first match wins.
				if (candidate.Name.IndexOf(installerID) > 0)
				{
					installerName = candidate.Name;
					fileInfo = candidate;
					break;
				}
			}
			if (fileInfo != null)
			{
				InstallerOptions(fileInfo);
			}
			else if (userUpdate)
			{
				NoInstaller();
			}
		}

		private void NoInstaller()
		{
			UIManager ui = UIManager.Instance();
			ui.MessageDialog(dialogTitle, "Installer file not found", MessageBoxIcon.Exclamation);
		}

		private void InstallerOptions(FileInfo installer)
		{
			Version installerVersion = GetInstallerVersion(installer);
			// An automatic check prompts only for a version strictly greater than the running
			// assembly's version. A user check prompts for any version.
			if (NewerVersion(installerVersion) || userUpdate)
			{
                string text = "Install software version " + installerVersion + "?";
				updateDialog = new DialogFrm();
                updateDialog.Show(dialogTitle, text, -1, DialogButtons.OKCancel, cmdInstall_Action);
			}
		}

		private bool NewerVersion(Version newVersion)
		{
			Version version = new Version(VersionInfo.AssemblyVersion);
			return newVersion > version;
		}

		private Version GetInstallerVersion(FileInfo installer)
		{
			ModulusIISetupCE.FileVersionInfo versionInfo = ModulusIISetupCE.FileVersionInfo.GetVersionInfo(installer.FullName);
			return new Version(versionInfo.FileVersion);
		}

		private void cmdInstall_Action(object sender, EventArgs e)
		{
			switch (updateDialog.DialogResult)
			{
			case DialogResult.OK:
			{
				// installerName was set by TestInstaller when it found this file.
				Process.Start(Path.Combine(FlashDrive.Root, installerName), "/auto");
				// After the installer process starts, the instrument is disposed and the
				// application exits.
				Instrument.Dispose();
				Application.Exit();
				break;
			}
			case DialogResult.Cancel:
				break;
			}
		}
	}
}
