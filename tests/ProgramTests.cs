/*
 * Starts the application once for the whole test run and records what that first start showed, so
 * tests that run later can still check it after they change the protocol or hide the guide. Start
 * writes and saves the serial port and an empty last protocol, then calls App.Start on the UI
 * thread. It copies the first protocol, the script length and the guide's visibility there, then
 * polls until the instrument reports Ready and keeps that status.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using Xunit;

namespace Modulus.Tests
{
    /// <summary>
    /// The program started by App, once for all tests, on the serial-link stand-in.
    /// </summary>
    public static class ProgramHelper
    {
        /// <summary>
        /// Null until the first Start; every later call returns this same manager instead of
        /// starting again.
        /// </summary>
        private static UIManager manager;

        /// <summary>What the start opened: protocol, script length, instrument status and the guide.</summary>
        public static string FirstProtocol;
        public static int FirstScriptLength;
        public static InstrumentStatus FirstStatus;
        public static bool FirstShowsGuide;

        public static UIManager Start()
        {
            if (manager == null)
            {
                UiHelper.Run(delegate
                {
                    // Saved before App.Start, so the start reads these values.
                    ConfigSettings.Application.SetValue("Communications", "SerialPort", "COM1");
                    ConfigSettings.Application.SetValue("UserInterface", "LastProtocol", "");
                    ConfigSettings.Application.Save();
                    manager = App.Start();
                    // Read in the same UI-thread call as the start, before any test can open
                    // another protocol or close the guide.
                    FirstProtocol = manager.CurrentProtocol.Label;
                    FirstScriptLength = manager.ProtocolFiles.Script.Count;
                    FirstShowsGuide = manager.StartForm.Visible;
                });
                // Polled from the test thread, outside UiHelper.Run, so the UI thread stays free
                // while the instrument starts.
                WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready; });
                FirstStatus = Instrument.Status;
            }
            return manager;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Up to 300 checks 100 ms apart, about 30 seconds. The final Assert checks once more,
            // so a condition that turns true after the last sleep still passes.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), "timed out in " + Instrument.Status.RunState + "; forms:" + UiHelper.OpenForms());
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void StartReachesAReadyInstrument()
        {
            // The First values are asserted rather than the current state, because other tests may
            // already have changed the shared manager.
            UIManager manager = ProgramHelper.Start();
            InstrumentStatus status = ProgramHelper.FirstStatus;
            Assert.Equal(RunState.Ready, status.RunState);
            Assert.True(status.LumoAvailable && status.FluoroAvailable && status.AbsAvailable);
            Assert.True(status.Injector1Available && status.Injector2Available);
            Assert.True(status.DoorClosed);
            Assert.True(status.Plate);
            Assert.Equal("930000118", Instrument.Config.Instrument.sn);
            Assert.True(ProgramHelper.FirstShowsGuide);
            Assert.Equal(PMTState.Deactivated, status.PMTState);
            Assert.Equal("Protocol", ProgramHelper.FirstProtocol);      // the factory protocol on the first start
            Assert.Equal(1, ProgramHelper.FirstScriptLength);
        }
    }
}
