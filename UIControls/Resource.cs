using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace UIControls
{
	// Summary:
	//     Access the strings resource
	public class Resource
	{
		public static ResourceManager stringResMan;		// Resource manager for strings
		private static string stringResSource;

		static Resource()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The string table must be embedded under the assembly's simple name plus
			// ".GuideStrings".
			stringResSource = assembly.GetName().Name + ".GuideStrings";
			stringResMan = new ResourceManager(stringResSource, assembly);
		}

		// Summary:
		//     Get the data for the given resource
		// Parameters:
		//   resource:
		//     In the form "file.ext", where file is a resource in UIControls.Images.

		public static Stream ResourceImage(string resourceStr)
		{
			// Unlike the string table, this prefix is fixed and does not follow the assembly name.
			string resource = "UIControls.Images." + resourceStr;
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(resource);
			if (stream == null)
				throw new Exception("Image resource missing:\r\n" + resourceStr + " in UIControls.Images");
			return stream;
		}

		public static string ResourceString(string resourceStr)
		{
			// A missing name gives null and throws below. A non-string resource fails the cast
			// instead.
			string res = (string)stringResMan.GetObject(resourceStr);
			if (res == null)
				throw new Exception("Resource not found:\r\n" + resourceStr + " in " + stringResSource);
			return res;
		}

	}
}
