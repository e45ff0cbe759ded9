using System;

namespace Modulus
{
	/// <summary>
	/// The settings of one protocol of a result file that holds several protocol runs.
	/// </summary>
	public class MultiplexProtocol
	{
		/// <summary>
		/// Per-run copy of the protocol settings. Protocol looks these up by run index in its
		/// multiplex list instead of reading the header row.
		/// </summary>
		public string wellMap;
		public string label;
		public DateTime dateRead;
		public int runCount;
		public int valuesPerWell;
		public string version;
		public OperationType operationType;
		public bool kinetics;
		public int result;
		public string refWellMap;
		public int kineticCount;
		public bool multiReadsPerWell;
		public ShakeIntensities shakeIntensity;
		public int shakeTime;
		public ShakeTypes shakeType;
		public float incubateTemp;
		public int incubateTime;
		public short dispenseVolume;
	}
}
