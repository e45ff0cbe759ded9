/*
 * Orders FileInfo objects by file name, using a culture-sensitive string comparison of their Name
 * values.
 */
using System.Collections;
using System.IO;

namespace UIControls
{
	public class NameComparer : IComparer
	{
		public int Compare(object info1, object info2)
		{
			FileInfo f1 = (FileInfo)info1;
			FileInfo f2 = (FileInfo)info2;

			return string.Compare(f1.Name, f2.Name);
		}  
	} // class NameComparer
} // namespace UIControls
