/*
 * Orders boxed DateTime values newest first by comparing the second argument against the first.
 */
using System;
using System.Collections;

namespace UIControls
{
	public class DateComparer : IComparer 
	{
		public int Compare(Object info1, Object info2) 
		{
			DateTime date1 = (DateTime)info2;
			DateTime date2 = (DateTime)info1;
			return DateTime.Compare(date1, date2);
		}
	}
}
