using System;
using System.IO;
using Beltetro.LLC.Client;

namespace Modulus
{
	/// <summary>
	/// The USB flash drive; the setting Global/FlashDrive names the folder it is mounted at.
	/// </summary>
	public static class FlashDrive
	{
		/// <summary>Set when results were written to the drive since it was plugged in.</summary>
		public static bool DataWritten;

		public static string Root
		{
			get
			{
				// The default is "\Hard Disk2" on Windows CE and a "USB" folder under the config
				// path elsewhere. The FlashDrive setting overrides both.
				string root = Environment.OSVersion.Platform == PlatformID.WinCE ? @"\Hard Disk2" : Path.Combine(ConfigSettings.ConfigPath, "USB");
				return (string)ConfigSettings.Application.GetValue("Global", "FlashDrive", root);
			}
		}

		public static bool Detected
		{
			get
			{
				bool detected = Directory.Exists(Root);
				// A missing drive clears DataWritten, so a drive plugged in again starts unmarked.
				if (!detected)
					DataWritten = false;
				return detected;
			}
		}
	}
}
