/*
 * Reads entries written as a name string, a 32-bit data length, the data bytes and a 32-bit sum of
 * those bytes. Callers call BeginRead, then ReadData until it returns zero, then EndRead, which
 * compares the stored sum with the sum of the bytes ReadData delivered.
 */
using System;
using System.IO;

namespace SetupFileBuilder
{
	/// <summary>
	/// Reads entries from a setup file.
	/// </summary>
	public class SetupFileReader : SetupFile, IDisposable
	{
		//
		//	Variables
		//

		private int dataIndex;
		private int dataLength;
		private BinaryReader	reader;

		//
		//	Constructors
		//

		public SetupFileReader(string pathName) : this(new FileStream(pathName, FileMode.Open))
		{
		}

		public SetupFileReader(Stream stream)
		{
			reader = new BinaryReader(stream);
		}


		///	<summary>
		///	Starts to read next setup entry
		///	</summary>
		public bool BeginRead(out string name, out int length)
		{
			// A negative peek means end of stream, so no further entry exists.
			if (reader.PeekChar() < 0)
			{
				name = string.Empty;
				length = 0;
				return false;
			}

			name = reader.ReadString();
			length = reader.ReadInt32();
			dataIndex = 0;
			dataLength = length;

			InitChecksum();

			return true;
		}

		public int ReadData(byte[] buffer, int index, int count)
		{
			// Clamps to the bytes left in this entry: with length 10 and 8 read, a request for 5
			// reads 2.
			count = Math.Min(count, dataLength - dataIndex);
			
			if (count > 0)
			{
				count = reader.Read(buffer, index, count);
				CalcChecksum(buffer, index, count);
				dataIndex += count;
			}

			return count;
		}

		public void EndRead()
		{
			// Read checksum and verify
			int checkVal = reader.ReadInt32();
			// All entry data must have been read first, or this integer comes from the data bytes.
			if (checkVal != CurrChecksum())
			{
				throw new FormatException("Checksum error while reading setup file");
			}
		}

		public override void Close()
		{
			reader.Close();
		}
	}
}
