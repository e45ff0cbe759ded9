// Stand-in for the serial link library Beltetro.SerialProtocol (not available): the firmware loader.
using System.IO;

namespace Beltetro.SerialProtocol
{
	/// <summary>Sends firmware (LDF) files to the instrument's loader.</summary>
	public class Loader
	{
		private LinkedInstrument instrument;

		public Loader()
		{
		}

		internal Loader(LinkedInstrument instrument)
		{
			this.instrument = instrument;
		}

		public string LoaderVersion
		{
			get { return instrument != null ? instrument.LoaderVersion : null; }
		}

		public void SendFiles(string port, FileInfo[] files)
		{
			instrument = LinkedInstrument.At(port);
			foreach (FileInfo file in files)
				instrument.LoadFirmware(file.Name, File.ReadAllBytes(file.FullName));
		}

		public void Disconnect()
		{
			instrument = null;
		}
	}
}
