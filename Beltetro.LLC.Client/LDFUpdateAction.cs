/*
 * Sends the firmware files passed to the constructor to the instrument over a serial port through
 * SerialProtocol.Loader. On success it records in the application settings that the firmware was
 * updated.
 */
using System;
using Beltetro.LLC;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for LDFUpdate.
	/// </summary>
	internal class LDFUpdateAction : LLCAction
	{
		#region Private Members

		private System.IO.FileInfo[] LDFFiles;

		#endregion Private Members

		public LDFUpdateAction(System.IO.FileInfo[] LDFFiles)
		{
			this.LDFFiles = LDFFiles;
		}

		#region Protected Methods

		protected override void Execute()
		{
            // Declared outside the try so the catch can tell whether the loader was created before
            // the failure.
            SerialProtocol.Loader loader = null;
            // The port comes from the Communications/SerialPort setting, falling back to COM2 on
            // Windows CE and COM1 elsewhere.
            try
            {
                // Figure out which com port to use.
                string port = (string)ConfigSettings.Application.GetValue(
                    "Communications",
                    "SerialPort",
                    Environment.OSVersion.Platform == PlatformID.WinCE ? "COM2" : "COM1");

                loader = new SerialProtocol.Loader();

                loader.SendFiles(port, LDFFiles);

                // Modify the settings to indicate that firmware has been updated
                ConfigSettings.Application.SetValue("NVRam", "FWUpdated", true);
                // The FWUpdated flag is written and saved only after SendFiles returns without
                // throwing.
                ConfigSettings.Application.Save();
            }
            catch (Exception)
            {
                if (loader != null)
                {
                    loader.Disconnect();
                }
                throw;
            }
		}

		#endregion Protected Methods
	}
}
