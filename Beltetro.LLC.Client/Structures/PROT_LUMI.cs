namespace Beltetro.LLC.Structures
{
	using System;
	using Beltetro.SerialProtocol;

	/// <summary>
	/// Protocol parameters for a measurement with an initial integration time and two injection
	/// stages. Each stage has a volume, a delay, an integration time, an aspiration rate and an
	/// injection rate. The record also holds a kinetic integration time and count, and an
	/// integration mode. The two delays are 32-bit, so they can exceed the 16-bit limit of 32767
	/// ms.
	/// </summary>
	public class PROT_LUMI
	{
		[DescriptionAttribute("integration time 0 (ms)")]
		public System.Int16 ti0;
		[DescriptionAttribute("injection volume 1 (ul)")]
		public System.Int16 vj1;
		[DescriptionAttribute("delay 1 (ms)")]
		public System.Int32 td1;
		[DescriptionAttribute("integration time 1 (ms)")]
		public System.Int16 ti1;
		/// <summary>
		/// Rates are full-stroke times in milliseconds, so a larger value means slower aspiration
		/// or injection.
		/// </summary>
		[DescriptionAttribute("aspiration rate 1 (full aspiration time - ms)")]
		public System.Int16 ra1;
		[DescriptionAttribute("injection rate 1 (full injection time - ms)")]
		public System.Int16 rj1;
		[DescriptionAttribute("injection volume 2 (ul)")]
		public System.Int16 vj2;
		[DescriptionAttribute("delay 2 (ms)")]
		public System.Int32 td2;
		[DescriptionAttribute("integration time 2 (ms)")]
		public System.Int16 ti2;
		[DescriptionAttribute("aspiration rate 1 (full aspiration time - ms)")]
		public System.Int16 ra2;
		[DescriptionAttribute("injection rate 2 (full injection time - ms)")]
		public System.Int16 rj2;
		[DescriptionAttribute("kinetic integration time (ms)")]
		public System.Int16 tik;
		[DescriptionAttribute("number of kinetic measurements per well")]
		public System.Int16 nk;
		[DescriptionAttribute("integration mode (0 - count first; 1 - current first; 2 - current only; 3 - count only)")]
		public System.Int16 im;
		[DescriptionAttribute("status")]
		public System.Int16 sts;

		public override string ToString()
		{
			return "PROT_LUMI";
		}
	}
}
