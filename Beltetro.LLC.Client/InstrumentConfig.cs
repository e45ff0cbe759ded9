/*
 * Holds instrument configuration in public fields. The four structure fields start as new
 * instances and HeadTypes as an empty array, while the two strings start null.
 */
using Beltetro.LLC.Structures;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Configuration information for instrument
	/// </summary>
	public class InstrumentConfig
	{
        public string LoaderVersion;

        public string NVDValue;

        public Structures.LLC Controller = new Structures.LLC();
        public INSTRUM Instrument = new INSTRUM();
        public PLATE_REF plateRef = new PLATE_REF();
        public PLATE_MOVE plateMove = new PLATE_MOVE();

        public string[] HeadTypes = new string[0];
	}
}
