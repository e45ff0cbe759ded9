using System;
using System.IO;

namespace SetupFileBuilder
{
	/// <summary>
	/// Writes entries to a setup file.
	/// </summary>
	public class SetupFileWriter : SetupFile, IDisposable
	{
		//
		//	Variables
		//

		private int dataIndex;
		private int dataLength;
		private BinaryWriter writer;

		//
		//	Constructors
		//

		public SetupFileWriter(string pathName) : this(new FileStream(pathName, FileMode.Create))
		{
		}
	
		public SetupFileWriter(Stream stream)
		{
			// Truncate so a shorter output keeps no old bytes after its end.
			stream.SetLength(0);
			writer = new BinaryWriter(stream);
		}


		///	<summary>
		///	Starts new setup entry
		///	</summary>
		public void BeginWrite(string name, int length)
		{
			// Write header
			writer.Write(name);
			writer.Write(length);

			dataIndex = 0;
			dataLength = length;

			InitChecksum();
		}


		public int WriteData(byte[] buffer, int index, int count)
		{
			// Write the data
			count = Math.Min(count, dataLength - dataIndex);
			// Bytes beyond the declared length are dropped; the return value tells the caller how
			// many were kept.
			if (count > 0)
			{
				writer.Write(buffer, index, count);
				CalcChecksum(buffer, index, count);
				dataIndex += count;
			}

			return count;
		}

		public void EndWrite()
		{
			// Pad unwritten data
			if (dataIndex < dataLength)
			{
				// Zero padding keeps the declared length without changing the checksum: length 10
				// with 6 written adds 4 zeros.
				byte[] dummy = new byte[dataLength - dataIndex];
				this.WriteData(dummy, 0, dummy.Length);
			}
		
			// Write the checksum
			writer.Write(CurrChecksum());
		}

		public override void Close()
		{
			writer.Close();
		}
	}
}
