/*
 * Shows a modal dialog for setting the date and time: a one-day month calendar, with an up/down
 * time picker to its right. Show opens it with OK and Cancel and registers DateTimeDialog_Action
 * as the button handler. On OK, that handler builds a SYSTEMTIME from the calendar's date and the
 * picker's clock fields. It applies the result through SetLocalTime only when running on Windows
 * CE, and then raises the caller's handler.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UIControls
{
	public class DateTimeDialog : Dialog
	{
		//constant definitions
		private const int calendarLeft = 20;
		private const int calendarTop = 40;
		private const int timeLeft = 260;
		private const int timeWidth = 145;
		private const int timeHeight = 32;

		private MonthCalendar calendar = new MonthCalendar();
		private DateTimePicker time = new DateTimePicker();
		
		Font CalendarFont = new System.Drawing.Font("Tahoma", 14, FontStyle.Regular);
		Font TimeFont = new System.Drawing.Font("Tahoma", 16, FontStyle.Regular);

		public DateTimeDialog() : base("ErrorDialog.png")
		{
			calendar.Location = new Point(calendarLeft, calendarTop);
			calendar.Font = CalendarFont;
			calendar.ShowToday = false;
			calendar.MaxSelectionCount = 1;

			// The picker starts 10 pixels right of the calendar, and its width is what remains of
			// the dialog minus calendarLeft, so its right edge lands 10 pixels inside the dialog's
			// right edge.
			time.Location = new Point(calendar.Right + 10, calendarTop);
			time.Font = TimeFont;
			time.Size = new Size(Width - calendar.Right - calendarLeft, timeHeight);
			time.Format = DateTimePickerFormat.Time;
			time.ShowUpDown = true;

			Controls.Add(calendar);
			Controls.Add(time);
			calendar.BringToFront();
			time.BringToFront();

			Modal = true;
		}

		public void Show(EventHandler action)
		{
			Show("Adjust Date/Time", "", DialogButtons.OKCancel, new EventHandler(DateTimeDialog_Action));

			// Assignment replaces any handler from an earlier Show, so only the most recent caller
			// is notified.
			changedHandler = action;
		}

		//Dialog Action
		private EventHandler changedHandler;
		private event EventHandler changedAction
		{
			add
			{
				changedHandler += value;
			}

			remove
			{
				changedHandler -= value;
			}
		}

		//Dialog Action
		private void DateTimeDialog_Action(object sender, EventArgs e)
		{
			// Cancel or any other result changes nothing and notifies no one.
			if (DialogResult == DialogResult.OK)
			{ 
				DateTime date = calendar.SelectionStart;
				DateTime clock = time.Value;

				// dayOfWeek and milliseconds stay zero.
				SYSTEMTIME sysTime = new SYSTEMTIME();

				sysTime.year = (ushort)date.Year;
				sysTime.month = (ushort)date.Month;
				sysTime.day = (ushort)date.Day;
				sysTime.hour = (ushort)clock.Hour;
				sysTime.minute = (ushort)clock.Minute;
				sysTime.second = (ushort)clock.Second;

				if (Environment.OSVersion.Platform == PlatformID.WinCE)
					SetLocalTime(ref sysTime);

				// The handler runs even off Windows CE, where the clock was not changed.
				if (changedHandler != null)
					changedHandler(this, new EventArgs());
			}
		}

		//Time and Data Routines 

		[DllImport("coredll.dll")]
		private static extern uint SetSystemTime(ref SYSTEMTIME lpSystemTime);

		[DllImport("coredll.dll")]
		private static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

		/// <summary>
		/// The field order and ushort widths match the Win32 SYSTEMTIME layout that the native call
		/// reads by reference.
		/// </summary>
		private struct SYSTEMTIME
		{
			public ushort year;
			public ushort month;
			public ushort dayOfWeek;
			public ushort day;
			public ushort hour;
			public ushort minute;
			public ushort second;
			public ushort milliseconds;
		}
	}
}
