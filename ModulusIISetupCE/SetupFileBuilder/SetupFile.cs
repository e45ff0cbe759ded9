using System;
using System.Xml.Serialization;


namespace SetupFileBuilder
{
	/// <summary>
	/// Base class for setup file readers and writers.
	/// </summary>
	public class SetupFile : IDisposable
	{
		//
		//	Checksum support
		//

		private int checksum;
		
		protected void InitChecksum()
		{
			checksum = 0;
		}
		
		/// <summary>
		/// Adds each byte, as 0 to 255, to the running sum; overflow wraps silently in the default
		/// unchecked context.
		/// </summary>
		protected int CalcChecksum(byte[] buffer, int index, int count)
		{
			int end = index + count;
			while (index < end)
				checksum += buffer[index++];

			return checksum;
		}
		
		protected int CurrChecksum()
		{
			return checksum;
		}

		public virtual void Close()
		{
		}

		public void Dispose()
		{
			// Just call close
			Close();
		}
	}
}
