using System;
using System.IO;

namespace SetupFileBuilder
{
	/// <summary>
	/// Packs the files of a folder into a setup file: SetupFileBuilder &lt;setup file&gt; &lt;folder&gt;.
	/// Each entry is named "&lt;folder name&gt;\&lt;file name&gt;", the path the installer unpacks it to on Windows CE.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: SetupFileBuilder <setup file> <folder>");
				return 1;
			}

			DirectoryInfo folder = new DirectoryInfo(args[1]);
			string[] files = Directory.GetFiles(folder.FullName);
			// Ordinal sort keeps the entry order the same under any culture.
			Array.Sort(files, StringComparer.Ordinal);

			using (SetupFileWriter writer = new SetupFileWriter(args[0]))
			{
				foreach (string file in files)
				{
					byte[] data = File.ReadAllBytes(file);
					// Only files at the top level are packed. Each entry name uses the folder's
					// own name, not its full path.
					writer.BeginWrite(folder.Name + "\\" + Path.GetFileName(file), data.Length);
					writer.WriteData(data, 0, data.Length);
					writer.EndWrite();
				}
			}
			return 0;
		}
	}
}
