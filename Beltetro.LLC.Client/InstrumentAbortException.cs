using System;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for InstrumentAbortException.
	/// </summary>
	public class InstrumentAbortException : ApplicationException
	{
		/// <summary>
		/// The message is fixed; no constructor takes a custom message or an inner exception.
		/// </summary>
		public InstrumentAbortException() : base("Operation was aborted.")
		{
		}
	}
}
