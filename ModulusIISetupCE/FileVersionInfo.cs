using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;

namespace ModulusIISetupCE
{
	/// <summary>
	/// Provides access to version information for a file.
	/// </summary>
	internal class FileVersionInfo
	{
		public readonly string FileName;
		public readonly string FileVersion;
		public readonly string Comments;

		/// <summary>
		/// infoPtr points into a pinned buffer that GetVersionInfo frees after this call, so every
		/// value is copied into managed strings here.
		/// </summary>
		private FileVersionInfo(string fileName, IntPtr infoPtr)
		{
			// Read the locale code
			IntPtr translationPtr;
			int translationLen;

			// Default to US English, code page 1252
			int localeCode = (1033 << 16) + 1252;

			if (Win32.VerQueryValue(infoPtr, @"\VarFileInfo\Translation", out translationPtr, out translationLen))
			{
				// The Translation entry starts with a 16-bit language followed by a 16-bit code
				// page. Only the first pair is used.
				localeCode = (Marshal.ReadInt16(translationPtr) << 16) + Marshal.ReadInt16(translationPtr, 2);
			}

			// Save the name
			FileName = fileName;

			// Extract some values with the locale
			FileVersion = QueryVersionString(infoPtr, localeCode, "FileVersion", FileVersion);
			Comments = QueryVersionString(infoPtr, localeCode, "Comments", null);
		}

		private static string QueryVersionString(IntPtr infoPtr, int localeCode, string valueName, string defaultValue)
		{
			int versionValueLen = 0;
			IntPtr versionValuePtr = IntPtr.Zero;

			// For example, this builds \StringFileInfo\040904E4\Comments. X8 keeps the leading
			// zeros.
			string name = string.Format(CultureInfo.InvariantCulture, @"\StringFileInfo\{0:X8}\{1}", localeCode, valueName);

			if (Win32.VerQueryValue(infoPtr, name, out versionValuePtr, out versionValueLen) && (versionValuePtr != IntPtr.Zero))
			{
				return Marshal.PtrToStringUni(versionValuePtr);
			}
			else
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Returns the version information for the specified file.
		/// </summary>
		public static FileVersionInfo GetVersionInfo(string fileName)
		{
			// Determine the size of the info block
			int handle;
			// The size is 0 when the file is missing or has no version resource, and the method
			// then returns null.
			int infoSize = Win32.GetFileVersionInfoSize(fileName, out handle);

			if (infoSize > 0)
			{
				// Allocate the buffer and pin it
				byte[] infoBlock = new byte[infoSize];
				// The buffer is pinned so its address stays fixed while native code writes into
				// it.
				GCHandle infoHandle = GCHandle.Alloc(infoBlock, GCHandleType.Pinned);

				try
				{
					IntPtr infoPtr = infoHandle.AddrOfPinnedObject();

					// Read the data
					if (Win32.GetFileVersionInfo(fileName, 0, infoSize, infoPtr))
					{
						// Create the instance
						return new FileVersionInfo(fileName, infoPtr);
					}
				}
				finally
				{
					infoHandle.Free();
				}
			}

			return null;
		}

		// P/Invoke declarations for functions used in implementation
		private class Win32
		{
			[DllImport("coredll.dll", SetLastError = true)]
			public static extern int GetFileVersionInfoSize(string lptstrFilename, out int handle);
	
			[DllImport("coredll.dll")]
			public static extern bool GetFileVersionInfo(string lptstrFilename, int dwHandle, int dwLen, IntPtr lpData);

			[DllImport("coredll.dll")]
			public static extern bool VerQueryValue(IntPtr pBlock, string lpSubBlock, out IntPtr lplpBuffer, out int len);

		}
	}
}
