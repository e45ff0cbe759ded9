namespace Beltetro.LLC.Structures
{
	using System;
	using Beltetro.SerialProtocol;


	/// <summary>
	/// Two-channel temperature record in tenths of a degree Fahrenheit, so 985 means 98.5 F. Each
	/// channel has a setting, a reading and a correction, and the record ends with a status.
	/// </summary>
	public class TCS
	{
		[DescriptionAttribute("temperature 0 setting in 0.1F")]
		public System.Int16 s0;
		[DescriptionAttribute("temperature 1 setting in 0.1F")]
		public System.Int16 s1;
		[DescriptionAttribute("temperature 0 reading in 0.1F")]
		public System.Int16 r0;
		[DescriptionAttribute("temperature 1 reading in 0.1F")]
		public System.Int16 r1;
		[DescriptionAttribute("temperature 0 correction in 0.1F")]
		public System.Int16 c0;
		[DescriptionAttribute("temperature 1 correction in 0.1F")]
		public System.Int16 c1;
		[DescriptionAttribute("status")]
		public System.Int16 sts;
	}
}
