/*
 * Instrument action that keeps trying to connect the presentation client, pausing half a second
 * before each attempt. Each attempt checks for abort, reloads the application settings, applies
 * error detection and the retry limit to the transport, chooses a port and calls Connect.
 */
using System;
using Beltetro.SerialProtocol;
using System.Threading;

namespace Beltetro.LLC.Client
{
	internal class InitializeAction : LLCAction
	{
		string portName;
		bool wait;

		public InitializeAction(string port, bool waitSetting)
		{
			this.portName = port;
			this.wait = waitSetting;
			}

		protected override void Execute()
		{

			while (!this.presentationClient.Connected)
			{
				try
				{
					Thread.Sleep(500);
					this.CheckAbort();
					ConfigSettings.Application.Load();
					DataLink dataLink = presentationClient.SessionClient.TransportClient.DataLink;
					// ManualMode is the inverse of the ErrorDetection setting. The default passed
					// in is the current inverse, so a missing setting leaves ManualMode unchanged.
					dataLink.ManualMode = !(bool)ConfigSettings.Application.GetValue("Communications", "ErrorDetection", !dataLink.ManualMode);
					TransportClient tc = this.presentationClient.SessionClient.TransportClient;
					tc.RetryMaximum = (int)ConfigSettings.Application.GetValue("Communications", "MaximumRetries", tc.RetryMaximum);
					System.String port = portName;
					if (port == null) {
						// A port given to the constructor is used first. Otherwise the setting is
						// used, defaulting to COM2 on Windows CE and COM1 elsewhere.
						port = (String)ConfigSettings.Application.GetValue ("Communications", "SerialPort", System.Environment.OSVersion.Platform == System.PlatformID.WinCE ? "COM2" : "COM1");
					}
					if (port == "None")
					{
						throw new System.Exception("No port selected");
					}
					this.presentationClient.Connect(port);
					}
				catch (InstrumentAbortException)
				{
					throw;
				}
				catch (Exception)
				{
					// With wait set, any failure other than an abort is swallowed and the loop
					// tries again. Without it, the exception propagates out of Execute.
					if (this.wait)
					{
						continue;
					}
					throw;
				}
			}

			}
		}
}
