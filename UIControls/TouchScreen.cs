using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;

namespace UIControls
{
  /// <summary>
  /// Represents management functionality for the touch screen drivers
  /// </summary>
  public class TouchScreen
  {
	#region Properties
	private const string CalibrationKeyName = @"\Software\Hampshire\CurrentVersion\Global";

	/// <summary>
	/// Windows CE only. Returns the 4-byte values sorted by name as comma-separated name=uint
	/// pairs, for example "a=1,b=2". Returns an empty string when none qualify. Returns null on
	/// other platforms or on any error, including a missing key.
	/// </summary>
	public static string CalibrationData
	{
	  get
	  {
		if (Environment.OSVersion.Platform == PlatformID.WinCE) // Windows CE only so far
		{
		  try
		  {
			StringBuilder builder = new StringBuilder();

			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CalibrationKeyName))
			{
			  string[] names = key.GetValueNames();
			  Array.Sort(names);
			  foreach (string name in names)
			  {
				byte[] value = key.GetValue(name) as byte[];
				// Values of other types or lengths are skipped.
				if (value != null && value.Length == 4)
				  builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1},", name, BitConverter.ToUInt32(value, 0));
			  }
			}

			string data = builder.ToString().TrimEnd(',');
			return data;
		  }
		  catch
		  {
		  }
		}

		return null;
	  }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Clears the touch screen calibration data
	/// </summary>
	public static void ClearCalibrationData()
	{
	  if (Environment.OSVersion.Platform == PlatformID.WinCE)  // Windows CE only so far
	  {
		// With false, a missing key does not throw. On other platforms this does nothing.
		Registry.LocalMachine.DeleteSubKey(CalibrationKeyName, false);
	  }
	}


	/// <summary>
	/// Flushes the registry to ensure the calibration data is saved even if the system 
	/// is reset. This should be called following any calibration, otherwise the data 
	/// may not be available until the system is shut down properly.
	/// Note that this flushes the entire registry, and hence may have some performance 
	/// impacts on the system. Care should be taken around the use of this method.
	/// </summary>
	public static void SaveCalibrationData()
	{
	  if (Environment.OSVersion.Platform == PlatformID.WinCE)  // Windows CE only so far
	  {
		WinCE.RegFlushKey(WinCE.HKEY_LOCAL_MACHINE);
	  }
	}


	/// <summary>
	/// Displays full screen calibration interface. The program which called this method is
	/// suspended until the user completes the calibration. Ensure this is called from
	/// the application main thread.
	/// </summary>
	public static void Calibrate()
	{
	  // Throws instead of returning quietly, unlike the other members here.
	  if (Environment.OSVersion.Platform != PlatformID.WinCE)  // Windows CE only so far
		throw new PlatformNotSupportedException();
	  using (TouchScreenForm form = new TouchScreenForm())
		form.ShowDialog();
	}

	#endregion

	class WinCE
	{
	  /// <summary>
	  /// Predefined Win32 handle value for HKEY_LOCAL_MACHINE, passed raw to RegFlushKey.
	  /// </summary>
	  public const uint HKEY_LOCAL_MACHINE = 0x80000002;

	  [DllImport("coredll.dll", EntryPoint = "RegFlushKey")]
	  public static extern int RegFlushKey(uint hKey);
	}
  }
}
