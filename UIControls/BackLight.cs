using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration.Assemblies;

namespace UIControls
{
	// Summary:
	//     Access to display backlight
	public class BackLight
	{
		[DllImport("coredll.dll")]
		private static extern int SetDevicePower(string device, int deviceFlags,
					   DevicePowerState deviceState);

		private enum DevicePowerState
		{
			Unspecified = -1,
			D0,    // Full On: full power, full functionality
			D1,    // Low Power On: fully functional at low power/performance
			D2,    // Standby: partially powered with automatic wake
			D3,    // Sleep: partially powered with device initiated wake
			D4,    // Off: unpowered
		}
		private const int POWER_NAME = 0x00000001;

		/// <summary>
		/// Cached state only. It starts true whatever the backlight is actually doing, and the
		/// getter never queries the device.
		/// </summary>
		private static bool powerOn = true;

		public static bool PowerOn
		{
			get { return powerOn; }
			
			set
			{
				if (Environment.OSVersion.Platform != PlatformID.WinCE)
					throw new PlatformNotSupportedException();

				DevicePowerState state = value ? DevicePowerState.D0 : DevicePowerState.D4;	// Set on or off
				int error = SetDevicePower("BKL1:", POWER_NAME, state);
				if (error != 0)
					throw new Win32Exception(error, "SetDevicePower failed: Error " + error);
				// Reached only when SetDevicePower returned 0, so a failed call leaves the cached
				// value unchanged.
				powerOn = value;
			}
		}
	}
}
