/*
 * Lazily builds one ConfigSettings from ConfigSettings.xml in the "Modulus Microplate" folder of
 * the flash drive root. Later reads of Advanced return that cached instance even if the drive has
 * changed.
 */
namespace Modulus
{
	using System.IO;
	using Beltetro.LLC.Client;

	public class FlashSettings : ConfigSettings
	{
		#region public static properties
		public static ConfigSettings Advanced
		{
			get
			{
				if(	advSettings == null )
				{
					bool detected = FlashDrive.Detected;	// in case it's gone
					string advancedPath = Path.Combine(Path.Combine(FlashDrive.Root, "Modulus Microplate"), "ConfigSettings.xml");
					advSettings = new ConfigSettings(advancedPath);
				}
			return advSettings;
			}
		}
		#endregion

		#region static instance variables
		static	private	ConfigSettings advSettings = null;
		#endregion

		public FlashSettings(string path) : base(path) {}
	}
}
