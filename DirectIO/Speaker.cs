using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Beltetro.DirectIO
{
	public class Speaker
	{
		/// <summary>
		/// Sets the frucuncy of the beep.
		/// </summary>
		/// <param name="frequency">The frequency.</param>
		public static void SetFrequency (int frequency)
		{
			// 1193180 Hz is the PC timer input clock, so 1000 Hz gives a divisor of 1193. Below 19
			// Hz the quotient exceeds 65535 and Convert throws OverflowException, and zero throws
			// DivideByZeroException.
			ushort divisor = Convert.ToUInt16 (1193180 / frequency);
			// Command 0xb6 sets channel 2 to take its divisor low byte then high byte, so the two
			// writes below must stay in this order.
			IOPort.WriteByte (0x43, 0xb6);
			IOPort.WriteByte (0x42, (byte) divisor);
			IOPort.WriteByte (0x42, (byte) (divisor >> 8));
		}

		/// <summary>
		/// Turns the Speaker on.
		/// </summary>
		public static void TurnOn ()
		{
			byte state = IOPort.ReadByte (0x61);
			state = (byte) (state | 0x3);	// timer 2 gate and speaker data
			IOPort.WriteByte (0x61, state);
		}

		/// <summary>
		/// Turns the Speaker off.
		/// </summary>
		public static void TurnOff ()
		{
			byte state = IOPort.ReadByte (0x61);
			// Clears only bit 1 (speaker data); bit 0, the timer 2 gate, stays set.
			state = (byte) (state & 0xfD);
			IOPort.WriteByte (0x61, state);
		}

		/// <summary>
		/// Waits for the specified time.
		/// </summary>
		/// <param name="duration">The duration in milliseconds.</param>
		public static void Wait (int duration)
		{
			Thread.Sleep (duration);
		}

		/// <summary>
		/// Beeps the SPeaker at the specified frequency for the specified duration..
		/// </summary>
		/// <param name="frequency">The frequency of the beep.</param>
		/// <param name="duration">The duration in milliseconds.</param>
		public static void Beep (int frequency, int duration)
		{
			// Only Windows CE drives the speaker ports directly. NT uses kernel32 Beep and every
			// other platform uses Console.Beep.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				SetFrequency (frequency);
				TurnOn ();
				Wait (duration);
				TurnOff ();
			}
			else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				Win32.Beep (frequency, duration);
			}
			else
			{
				Console.Beep (frequency, duration);
			}
		}

		// Win32 Emulation
		private class Win32
		{
			[DllImport("kernel32.dll", EntryPoint = "Beep", SetLastError=true)]
			public static extern bool Beep(int frequency, int duration);
		}
	}
}
