/*
 * Hides or shows the cursor and remembers the last state requested. On Windows CE, it calls
 * ShowCursor repeatedly to drive the display counter to a fixed value: -5 when hidden, 0 when
 * shown. Elsewhere it uses the Forms Cursor class.
 */
using System;
using System.Runtime.InteropServices;

namespace UIControls
{
	public class MouseCursor
	{
		private static bool visible = true;

		[DllImport("coredll.dll", CharSet=CharSet.Auto)]
		extern static int ShowCursor(bool show);

		/// <summary>
		/// Hide the mouse cursor.
		/// </summary>
		public static void Hide()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				int handles = ShowCursor(false);

				// Step down until the counter is at most -5, then step up if it went below, ending
				// at exactly -5.
				while (handles > -5)
					handles = ShowCursor(false);

				while (handles < -5)
					handles = ShowCursor(true);

				visible = false;
			}
			else
			{
				System.Windows.Forms.Cursor.Hide();
				visible = false;
			}
		}

		public static void Show()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				int handles = ShowCursor(true);

				// Step up until the counter is non-negative, then back down, ending at exactly 0.
				while (handles < 0)
					handles = ShowCursor(true);

				while (handles > 0)
					handles = ShowCursor(false);

				visible = true;
			}
			else
			{
				System.Windows.Forms.Cursor.Show();
				visible = true;
			}
		}

		public static bool Visible
		{
			get
			{
				return visible;
			}

			set
			{
				if (value == true)
					Show();
				else
					Hide();
			}
		}

		/// <summary>
		/// Re-applies the remembered state, restoring the counter if something else changed it.
		/// </summary>
		public static void Reset()
		{
			Visible = visible;
		}
	}
}
