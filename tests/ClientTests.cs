/*
 * xUnit tests that drive LLCClient and SimulatorClient against the in-memory LinkedInstrument
 * reached through PresentationClient. Each test connects on a new port name, so
 * LinkedInstrument.At gives it an instrument with fresh state. The expected figures follow from
 * that instrument's preset records and its queue of read results. Tests that change shared
 * ConfigSettings.Application values put them back in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using Beltetro.LLC.Structures;
using Beltetro.SerialProtocol;
using Xunit;

namespace Modulus.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Incremented with Interlocked, so each Connect gets a distinct name (COM101, COM102 and
        /// so on). LinkedInstrument.At keeps one instrument per port name for the whole process, so
        /// door, PMT or NVD state from another test never carries over.
        /// </summary>
        private static int port;

        /// <summary>An LLCClient on its own port of the serial link, initialized.</summary>
        private static LLCClient Connect(List<string> traffic)
        {
            PresentationClient link = new PresentationClient();
            // Collects sent lines such as "> ? RESULT r". The list is locked because a move test
            // sends from a second thread.
            if (traffic != null)
                link.DataSent += delegate(object s, string data) { lock (traffic) traffic.Add(data); };
            LLCClient client = new LLCClient(link);
            // The serial port is chosen in the shared settings before Initialize.
            // NoPortSelectedFailsTheInitialize sets this same key to "None".
            ConfigSettings.Application.SetValue("Communications", "SerialPort", "COM" + (100 + Interlocked.Increment(ref port)));
            client.Initialize(null, true);
            return client;
        }

        private static List<RESULT> Results(InstrumentClient client)
        {
            List<RESULT> results = new List<RESULT>();
            RESULT result;
            // Drains the results a read left behind. The loop stops at the first null.
            while ((result = client.GetReadResult()) != null)
                results.Add(result);
            return results;
        }

        [Fact]
        public void InitializeDetectsTheInstrument()
        {
            LLCClient client = Connect(null);
            InstrumentConfig config = client.DetectConfig();
            // Serial number and pump count come from the instrument's preset INSTRUM record.
            Assert.Equal("930000118", config.Instrument.sn);
            Assert.Equal((short)3, config.Instrument.pump);
            Assert.Equal(new string[] { "HD_LPMT", "HD_FLUO", "HD_ABSB" }, config.HeadTypes);
            Assert.Equal("LDR 1.2", config.LoaderVersion);
            Assert.Equal("BLUE", ((HD_FLUO)client.DetectHead("HD_FLUO")).fsg);
            Assert.Equal("ABS0209", ((HD_ABSB)client.DetectHead(typeof(HD_ABSB))).sn);
            // The plate starts at -1; the PLATE_DET protocol sets it to 1.
            Assert.Equal(1, client.DetectPlate());
            // The preset reading is 770 in tenths of °F, which is 77.0 °F, or 25 °C; the check
            // allows one decimal place.
            Assert.Equal(25f, client.ReadTemperature(), 1);

            // CloseDoor(false) leaves the door open, so it returns false and the sensors read
            // door_closed 0 and y_door 1.
            Assert.False(client.CloseDoor(false));
            OINT sensors = client.ReadSensors();
            Assert.Equal((short)0, sensors.door_closed);
            Assert.Equal((short)1, sensors.y_door);
            Assert.True(client.CloseDoor(true));
            Assert.Equal((short)1, client.ReadSensors().door_closed);

            client.Uninitialize(true);
            Assert.False(client.Initialized);
            client.Dispose();
        }

        [Fact]
        public void ShakesIncubatesAndPumps()
        {
            LLCClient client = Connect(null);
            List<long> ticks = new List<long>();
            client.BeginShakePlate(PlateTargets.ShakerOrb, 10, 10, 400, 2, delegate(long elapsed) { ticks.Add(elapsed); }, null);
            client.EndShakePlate();
            // Progress arrives as elapsed milliseconds, one call per whole second of the requested
            // duration: 2 gives 1000 and 2000.
            Assert.Equal(new long[] { 1000, 2000 }, ticks.ToArray());
            ticks.Clear();
            client.BeginIncubate(1, delegate(long elapsed) { ticks.Add(elapsed); }, null);
            client.EndIncubate();
            Assert.Equal(new long[] { 1000 }, ticks.ToArray());

            PUMP pump = new PUMP();
            pump.ix = 2;
            pump.act = "A";
            Assert.Throws<InvalidOperationException>(delegate { client.Pump(pump); });    // not initialized yet
            pump.act = "I";
            client.Pump(pump);
            Assert.True(client.PumpsInitialized);
            client.Dispose();
        }

        [Fact]
        public void ReadsLuminescenceFluorescenceAndAbsorbance()
        {
            LLCClient client = Connect(null);
            BitArray wells = new BitArray(96);
            wells[0] = wells[1] = wells[13] = true;
            int callbacks = 0;

            PROT_LUMI lumi = new PROT_LUMI();
            lumi.ti1 = 1000;
            // The PMT is off, so the lumi read makes the instrument raise exception code 0x0010,
            // and the client reports it as InstrumentErrorException.
            Assert.Throws<InstrumentErrorException>(delegate { client.ReadLumi(0, wells, lumi, false, null); });
            client.ActivatePMT(true);
            // Three wells are set, so there are three results numbered 0 to 2 and one callback
            // each.
            client.ReadLumi(0, wells, lumi, false, delegate { callbacks++; });
            List<RESULT> results = Results(client);
            Assert.Equal(3, callbacks);
            Assert.Equal(new int[] { 0, 1, 2 }, results.ConvertAll(delegate(RESULT r) { return r.si; }).ToArray());

            lumi.ti1 = 0;
            lumi.tik = 100;
            lumi.nk = 4;
            // nk = 4 multiplies the 3 wells into 12 readings. ti1 is now 0, so the ti1/ti2 pair
            // does not double the count.
            client.ReadLumi(0, wells, lumi, false, null);
            Assert.Equal(12, Results(client).Count);

            PROT_FLUO fluo = new PROT_FLUO();
            fluo.ti = 500;
            client.ReadFluo(1, wells, fluo, false, null);
            // No vj1/vj2 pair is set, so fluorescence gives one reading per well.
            Assert.Equal(3, Results(client).Count);

            PROT_ABSB abs = new PROT_ABSB();
            abs.ti = 500;
            abs.flt1 = 1;
            abs.flt2 = 3;
            client.ReadAbs(2, wells, abs, false, null);
            results = Results(client);
            // Count = 3 wells + 2 = 5, doubled to 10 because flt1 and flt2 are both above zero.
            Assert.Equal(10, results.Count);            // two references and three wells at two wavelengths
            // The reference readings alternate between 40000 with the lamp on and 200 dark.
            Assert.True(results[0].r > results[1].r);    // lamp on above the dark reading

            BitArray sixWells = new BitArray(6);
            sixWells[0] = sixWells[4] = true;
            client.ReadAbs(2, sixWells, abs, true, null);
            Assert.Equal(2 + 2 * 9 * 2, Results(client).Count);    // reference, then 9 points per well at two wavelengths

            BitArray oneWell = new BitArray(1, true);                  // several reads in a one-well map
            client.ReadFluo(1, oneWell, fluo, true, null);
            Assert.Equal(5, Results(client).Count);
            client.ReadLumi(0, oneWell, lumi, true, null);
            Assert.Equal(5, Results(client).Count);                    // a reading at each of five points
            client.Dispose();
        }

        [Fact]
        public void PositionCalibrationFindsTheWellCentre()
        {
            LLCClient client = Connect(null);
            PROT_FLUO fluo = new PROT_FLUO();
            fluo.ti = 100;
            // Calibration should settle on the preset fluorescence reference (rf 4797, cf 6935).
            // There a single reading's offset from the well centre is 0, and the Gaussian aperture
            // (300-step width) peaks.
            PLATE_REF reference = client.PositionCalibration(PlateTargets.Fluo, 7, 11, fluo, 5, 200, null);
            Assert.Equal(4797, reference.rf);
            Assert.Equal(6935, reference.cf);
            client.Dispose();
        }

        [Fact]
        public void NonVolatileDictionaryAndFirmwareUpdate()
        {
            LLCClient client = Connect(null);
            // The 148 characters become 296 hex characters, so reading back takes four NVD
            // segments of at most 96.
            string contents = "Uid:1234;KIT0516:4797,6935;" + new string('x', 120) + ";";
            client.ActivatePMT(true);
            client.WriteNonVolatileDictionary(contents);
            Assert.Equal(contents, client.ReadNonVolatileDictionary());
            client.WriteNonVolatileDictionary("P\n");                 // hex 50 0A holds 00 across two characters
            Assert.Equal("P\n", client.ReadNonVolatileDictionary());

            string file = Path.Combine(Path.GetTempPath(), "LLC_3_3_3.ldf");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            client.BeginLDFUpdate(new FileInfo[] { new FileInfo(file) }, null);
            client.EndLDFUpdate();
            // A successful update sets FWUpdated. The flag is reset so the next assertion can't
            // pass on a stale value.
            Assert.True((bool)ConfigSettings.Application.GetValue("NVRam", "FWUpdated", false));
            ConfigSettings.Application.SetValue("NVRam", "FWUpdated", false);
            client.BeginLDFUpdate(new FileInfo[] { new FileInfo(file + ".missing") }, null);
            // The missing file fails inside the update started by Begin; the error surfaces only
            // at EndLDFUpdate.
            Assert.Throws<FileNotFoundException>(delegate { client.EndLDFUpdate(); });
            client.Dispose();
        }

        private static bool Moves(ThreadStart move)
        {
            Thread thread = new Thread(move);
            thread.IsBackground = true;
            thread.Start();
            // The 10-second Join turns a move that never returns into a test failure instead of a
            // hang. A background thread does not keep the process alive.
            return thread.Join(10000);
        }

        [Fact]
        public void MovesAskForMotionFiguresOnlyWhenTheyAreLogged()
        {
            List<string> traffic = new List<string>();
            LLCClient client = Connect(traffic);
            Assert.True(Moves(delegate { client.CloseDoor(false); }), "the move did not return");
            lock (traffic)
                Assert.DoesNotContain("> ? RESULT r", traffic);
            ConfigSettings.Application.SetValue("Communications", "LogMotionDiagnosticData", true);
            try
            {
                Assert.True(Moves(delegate { client.CloseDoor(true); }), "the move did not return");
                lock (traffic)
                    Assert.Contains("> ? RESULT r", traffic);
            }
            finally
            {
                // Put back in finally because the setting is shared by every test in the process.
                ConfigSettings.Application.SetValue("Communications", "LogMotionDiagnosticData", false);
            }
            client.Dispose();
        }

        [Fact]
        public void AbortEndsARunningAction()
        {
            LLCClient client = Connect(null);
            client.BeginIncubate(30, null, null);
            // Gives the 30-second incubation time to start before it is aborted.
            Thread.Sleep(300);
            Assert.True(client.ActionRunning);
            client.AbortAction(false);
            // The abort surfaces at End as InstrumentAbortException, and only after that is
            // ActionRunning false.
            Assert.Throws<InstrumentAbortException>(delegate { client.EndIncubate(); });
            Assert.False(client.ActionRunning);
            client.Dispose();
        }

        [Fact]
        public void NoPortSelectedFailsTheInitialize()
        {
            ConfigSettings.Application.SetValue("Communications", "SerialPort", "None");
            try
            {
                LLCClient client = new LLCClient();
                client.BeginInitialize(null, false, null);
                Exception error = Assert.ThrowsAny<Exception>(delegate { client.EndInitialize(); });
                Assert.Equal("No port selected", error.Message);
                Assert.False(client.Initialized);
                client.Dispose();
            }
            finally
            {
                // A real port name is restored so later tests do not inherit "None".
                ConfigSettings.Application.SetValue("Communications", "SerialPort", "COM99");
            }
        }

        [Fact]
        public void SimulatorBoxesChangeTheSimulatorAndMonitorShowsTraffic()
        {
            // The simulator owns a form, so it is created and disposed on the UI thread through
            // UiHelper.Run.
            SimulatorClient simulator = UiHelper.Run(delegate { return new SimulatorClient(); });
            simulator.BeginInitialize(null);
            Thread.Sleep(300);
            // Initialize is still waiting 300 ms later. Clicking Connection on the simulator form
            // lets it finish, and the earlier Absorbance click leaves the third head slot null.
            Assert.False(simulator.Initialized);
            UiHelper.Run(delegate
            {
                simulator.ShowForm(true);
                UiHelper.Call(UiHelper.Find<CheckBox>(simulator.Form, "Absorbance"), "OnClick", EventArgs.Empty);
                UiHelper.Call(UiHelper.Find<CheckBox>(simulator.Form, "Connection"), "OnClick", EventArgs.Empty);
            });
            simulator.EndInitialize();
            InstrumentConfig config = simulator.DetectConfig();
            Assert.Equal(new string[] { "HD_LPD", "HD_FLUO", null }, config.HeadTypes);
            UiHelper.Run(delegate { simulator.Dispose(); });

            LLCClient client = Connect(null);
            UiHelper.Run(delegate { client.ShowForm(true); });
            client.DetectPlate();
            TextBox monitor = (TextBox)UiHelper.Field(client.Form, "monitorTextBox");
            string text = "";
            // The monitor box updates after the call returns, so this polls up to 50 × 100 ms,
            // reading the text on the UI thread. "< 0 plate=1" is the reply format: status 0, then
            // field=value.
            for (int i = 0; i < 50 && !text.Contains("< 0 plate=1"); i++)
            {
                Thread.Sleep(100);
                text = UiHelper.Run(delegate { return monitor.Text; });
            }
            Assert.Contains("> ? INSTRUM plate", text);
            Assert.Contains("< 0 plate=1", text);
            UiHelper.Run(delegate { client.ShowForm(false); client.Dispose(); });
        }

        [Fact]
        public void SettingsReadEnumsBackAndFallBackToTheDefault()
        {
            string path = Path.Combine(Path.GetTempPath(), "ConfigSettings" + Guid.NewGuid().ToString("N") + ".xml");
            ConfigSettings settings = new ConfigSettings(path);
            // The enum is stored as its int value (Friday) and must come back typed as DayOfWeek.
            settings.SetValue("UserInterface", "ReaderType", (int)DayOfWeek.Friday);
            settings.SetValue("UserInterface", "Enabled", "maybe");
            settings.Save();
            ConfigSettings reloaded = new ConfigSettings(path);
            reloaded.Load();
            Assert.Equal(DayOfWeek.Friday, reloaded.GetValue("UserInterface", "ReaderType", DayOfWeek.Monday));
            // "maybe" is not a bool, so the default true is returned. A missing key likewise
            // returns its default, 7.
            Assert.Equal(true, reloaded.GetValue("UserInterface", "Enabled", true));
            Assert.Equal(7, reloaded.GetValue("UserInterface", "Missing", 7));
        }
    }
}
