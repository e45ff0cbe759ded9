using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace Modulus
{
	/// <summary>
	/// The program's start: splash, event log, settings, screens, instrument, then the Guide.
	/// </summary>
	public static class App
	{
		private static Form splash;

		[STAThread]
		public static void Main()
		{
			UIManager mgr = Start();
			Application.Run(mgr.StartForm);
			// Runs only after the start form closes and the message loop ends.
			Instrument.Dispose();
		}

		/// <summary>
		/// Everything before the Guide runs; returns the screens' manager.
		/// </summary>
		public static UIManager Start()
		{
			// Reached on Mono only; it turns off the X input method before any form is created.
			if (Environment.OSVersion.Platform != PlatformID.WinCE && Environment.OSVersion.Platform != PlatformID.Win32NT)
				Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");	// Mono's X input method

			ShowSplash();
			ConfigureLog();
			ConfigSettings.Application.Load();

			UIManager mgr = UIManager.Instance();
			mgr.Initialize();
			Instrument.Initialize();
			mgr.CheckCalibration();
			UIControls.Sleep.StartTimer();
			CloseSplash();
			return mgr;
		}

		private static void ShowSplash()
		{
			splash = new Form();
			splash.FormBorderStyle = FormBorderStyle.None;
			splash.StartPosition = FormStartPosition.Manual;
			splash.Location = new Point(0, 0);
			splash.ClientSize = new Size(640, 480);
			splash.BackColor = Guide.WizBackColor;
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Font = Guide.BannerFont;
			label.Text = VersionInfo.Product + "\r\n\r\n" + VersionInfo.DisplayVersion + "\r\n\r\nStarting...";
			splash.Controls.Add(label);
			splash.Show();
			// Application.Run has not started yet, so Refresh forces the splash to paint now.
			splash.Refresh();
		}

		/// <summary>
		/// Calling this more than once does nothing, because splash is nulled after closing.
		/// </summary>
		public static void CloseSplash()
		{
			if (splash != null)
			{
				splash.Close();
				splash = null;
			}
		}

		/// <summary>
		/// The event log (EventLog.txt) lives in the program folder, where Tools > Copy Event Log finds it.
		/// </summary>
		private static void ConfigureLog()
		{
			// CodeBase is a URI; LocalPath turns it into a file path beside the executable.
			Uri exe = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
			RollingFileAppender appender = new RollingFileAppender();
			appender.File = Path.Combine(Path.GetDirectoryName(exe.LocalPath), "EventLog.txt");
			appender.AppendToFile = true;
			// This keeps at most the current 500KB file plus two backups, about 1.5MB.
			appender.MaxSizeRollBackups = 2;
			appender.MaximumFileSize = "500KB";
			appender.Layout = new PatternLayout("%date %-5level %logger - %message%newline%exception");
			// ActivateOptions must follow the property settings and come before Configure, or the
			// settings are not applied.
			appender.ActivateOptions();
			log4net.Config.BasicConfigurator.Configure(appender);
		}
	}
}
