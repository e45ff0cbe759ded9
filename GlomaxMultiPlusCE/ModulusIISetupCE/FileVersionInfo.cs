/*
 * Reads a file's FileVersion and Comments strings. On desktop .NET it copies them from
 * System.Diagnostics.FileVersionInfo. On Windows CE it calls the coredll version API instead:
 * GetVersionInfo sizes and fills a pinned buffer, the private constructor finds the translation
 * entry, and QueryVersionString reads each named string from that block.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;

namespace ModulusIISetupCE
{
	/// <summary>
	/// Summary description for FileVersionInfo.
	/// </summary>
	class FileVersionInfo
	{
		#region Variables
		public readonly string FileName;
		public readonly string FileVersion;
		public readonly string Comments;
		#endregion

		#region Constructor
		private FileVersionInfo(string fileName, IntPtr infoPtr)
		{
			int len;
			IntPtr localeStr = IntPtr.Zero;
			//Default to US English
			int localeCode = (0x0409 << 16) + 0x04e4;
			if (Win32.VerQueryValue(infoPtr, @"\VarFileInfo\Translation", out localeStr, out len))
			{
				// The translation entry holds two 16-bit values; the first becomes the high word
				// and the second the low word, matching the eight-hex-digit key that
				// QueryVersionString formats with X8.
				localeCode = (Marshal.ReadInt16(localeStr)<<16)
					+ Marshal.ReadInt16(localeStr, 2);
			}

			FileName = fileName;
			FileVersion = (QueryVersionString(infoPtr, localeCode, "FileVersion", FileVersion));
			Comments = (QueryVersionString(infoPtr, localeCode, "Comments", null));
		}

		private FileVersionInfo(System.Diagnostics.FileVersionInfo info)
		{
			FileName = info.FileName;
			FileVersion = info.FileVersion;
			Comments = info.Comments;
		}
		#endregion

		#region Private Methods

		private static string QueryVersionString(IntPtr infoPtr, int localeCode,
			string valueName, string defaultValue)
		{
			int len = 0;
			IntPtr stringValue = IntPtr.Zero;
			
			// Invariant culture keeps the query path independent of the
			// system locale, which the WinCE query needs
			string query = string.Format(
				CultureInfo.InvariantCulture,
				@"\StringFileInfo\{0:X8}\{1}",
				localeCode, valueName);

			if (Win32.VerQueryValue(infoPtr, query, out stringValue, out len) &&
				stringValue != IntPtr.Zero)
			{
				// VerQueryValue returns a pointer into the caller's buffer, so the string is
				// copied out here while that buffer is still pinned.
				return Marshal.PtrToStringUni(stringValue);
			}

			return defaultValue;
		}
		#endregion

		#region Public Methods

		public static FileVersionInfo GetVersionInfo(string fileName)
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				return new FileVersionInfo(System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName));
			}

			int handle;
			int len = Win32.GetFileVersionInfoSize(fileName, out handle);
			// A size of zero means no version resource could be read, and the method returns null;
			// it also returns null when GetFileVersionInfo fails.
			if (len > 0)
			{
				byte[] buf = new byte[len];
				GCHandle pinnedBuf = GCHandle.Alloc(buf, GCHandleType.Pinned);
				try
				{
					IntPtr infoPtr = pinnedBuf.AddrOfPinnedObject();
					if (Win32.GetFileVersionInfo(fileName, 0, len, infoPtr))
					{
						return new FileVersionInfo(fileName, infoPtr);
					}
				}
				finally
				{
					// The buffer is unpinned only after the constructor has copied every string
					// out of it, since the pointers from VerQueryValue point into this buffer.
					pinnedBuf.Free();
				}
			}
			return null;
		}
		#endregion

		#region Win CE Stuff
		// On Desktop .NET all this is available from Version info class
		private class Win32
		{
			[DllImport("coredll.dll", SetLastError=true)]
			public static extern int GetFileVersionInfoSize(string lptstrFilename,
				out int handle);

			[DllImport("coredll.dll")]
			public static extern bool GetFileVersionInfo(string lptstrFilename,
				int dwHandle, int dwLen, IntPtr lpData);

			[DllImport("coredll.dll")]
			public static extern bool VerQueryValue(IntPtr pBlock, string lpSubBlock,
				out IntPtr lplpBuffer, out int len);
		}
		#endregion
	}
}
