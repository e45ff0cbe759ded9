/*
 * Drives the running program through its screens to check whole reads from start to result file.
 * Ready starts the UI, writes the head calibrations into the non-volatile dictionary once per
 * process by reaching Instrument's private client through reflection, and shortens the PMT's
 * activation to two seconds. OpenFactory, ActivatePMT, Start and StartRun then follow the user's
 * path: open a factory protocol and change it, activate the PMT, touch Start and name the result,
 * and wait for IsRunningScript to rise and fall while an optional callback answers the run's
 * dialogs. Pump walks the injector setup wizard page by page. The tests share one instrument and
 * its static state, so several put back what they change in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using Modulus.InjectorSetup;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Set after the first Ready; without it every later call would prepend the Uid and Sig
        /// entries to the dictionary again.
        /// </summary>
        private static bool calibrated;

        /// <summary>The program with the heads' position calibrations stored and a PMT that activates in 2 seconds.</summary>
        internal static UIManager Ready()
        {
            UIManager ui = ProgramHelper.Start();
            ConfigSettings.Application.SetValue("Communications", "SerialPort", "COM1");    // the client tests use other ports
            if (!calibrated)
            {
                // The client is a private static field, so GetValue takes null; the same lookup
                // recurs in other tests that need the client itself.
                InstrumentClient client = (InstrumentClient)typeof(Instrument).GetField("instrumentClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                client.WriteNonVolatileDictionary("Uid=1234;Sig=172.80F;" + client.ReadNonVolatileDictionary());     // entries written as key=value
                // These keys come back as the head serial numbers on the Tools details pad, and
                // the PMT entry is read back in the first test.
                Instrument.WriteDataToNonVolatileDictionary("PMT0871", "4847,4259");
                Instrument.WriteDataToNonVolatileDictionary("KIT0516", "4797,6935");
                Instrument.WriteDataToNonVolatileDictionary("ABS0209", "3340,6662");
                calibrated = true;
            }
            // Applied on every call rather than only in the once-only block, and again after
            // Instrument.Initialize in UseSimulator, so the two-second activation holds for
            // whatever object the PMT field holds at that moment.
            QuickPMT();
            // Leaves every test on the Read tab with the guide hidden, which is where ReadTab's
            // buttons are touched.
            UiHelper.Run(delegate { ui.ShowGuide(false); ui.ActivateTab(TabSelector.Tabs.Read); });
            return ui;
        }

        /// <summary>
        /// Overwrites the private activationSpan of the PMT object with two seconds, so
        /// ActivatePMT's waits and the door countdown finish quickly.
        /// </summary>
        private static void QuickPMT()
        {
            object pmt = typeof(Instrument).GetField("instrumentPMT", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            pmt.GetType().GetField("activationSpan", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pmt, new TimeSpan(0, 0, 2));
        }

        /// <summary>
        /// The Read tab panel is a private field of the main form; most Read buttons and dialogs
        /// are looked up under it.
        /// </summary>
        internal static Control ReadTab(UIManager ui)
        {
            return (Control)UiHelper.Field(ui.mainForm, "readTabPanel");
        }

        /// <summary>
        /// Opens a factory protocol by name, applies change to the opened protocol and only then
        /// displays it, so the screen shows the changed settings. All of this happens in one
        /// UiHelper.Run; a null change opens the protocol as stored.
        /// </summary>
        internal static void OpenFactory(UIManager ui, string name, Action<Protocol> change)
        {
            ProtocolInfo info = new ProtocolInfo();
            info.Name = name;
            info.Category = ProtocolCat.Factory;
            UiHelper.Run(delegate { ui.OpenProtocol(info); if (change != null) change(ui.CurrentProtocol); ui.DisplayCurrentProtocol(); });
        }

        /// <summary>
        /// Returns at once when the PMT is already on, since the activate button and its dialog
        /// would not then lead through Activating. Otherwise it touches the button, confirms
        /// Activate in the UI dialog and waits for Activating and then Activated, about two seconds
        /// after QuickPMT.
        /// </summary>
        internal static void ActivatePMT(UIManager ui)
        {
            if (Instrument.Status.PMTState == PMTState.Activated)
                return;
            UiHelper.Touch((Control)UiHelper.Field(ReadTab(ui), "cmdPMTActivate"));
            UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "Activate"));
            ProgramHelper.WaitFor(delegate { return Instrument.Status.PMTState == PMTState.Activating; });
            ProgramHelper.WaitFor(delegate { return Instrument.Status.PMTState == PMTState.Activated; });
        }

        /// <summary>Touch Start and name the result: the script runs inside the OK touch.</summary>
        internal static void Start(UIManager ui, string prefix)
        {
            Control read = ReadTab(ui);
            UiHelper.Touch((Control)UiHelper.Field(read, "cmdStart"));
            // Touching Start must show the naming dialog; the assert fails early when it stays
            // hidden, for example when no protocol is open.
            PrefixDlg name = (PrefixDlg)UiHelper.Field(read, "resultsDlg");
            Assert.True(name.Visible);
            UiHelper.Run(delegate { name.EditText = prefix; });
            PlainButton ok = UiHelper.Find<PlainButton>(name, "OK");
            // Read before OK is touched, because the touch starts a new run and the state changes;
            // a finished previous run makes the program ask whether to read the same plate again.
            bool again = Instrument.Status.RunState == RunState.RunComplete;
            // Begin is used rather than Run so this method can go on to answer the repeat question
            // while the OK handler is still running the script.
            UiHelper.Begin(delegate { UiHelper.Call(ok, "DoAction"); });      // the script runs inside this touch
            if (again)
            {
                // Only looked for when the state was RunComplete; the OK answer lets the script go
                // on.
                Form plate = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message == "Read the same plate again?"; });
                UiHelper.Touch(UiHelper.Find<PlainButton>(plate, "OK"));
            }
        }

        /// <summary>Start and wait for the script to end, doing what the user does while it runs; returns the result file.</summary>
        internal static string StartRun(UIManager ui, string prefix, MethodInvoker during)
        {
            // Start returns while the script is still running inside the OK touch, so the waits
            // below follow its flags.
            Start(ui, prefix);
            // Waiting for the script to start first means the during callback only begins once its
            // dialogs can appear, and the end wait below cannot pass before the run has begun.
            ProgramHelper.WaitFor(delegate { return Instrument.Status.IsRunningScript; });
            if (during != null)
                during();
            ProgramHelper.WaitFor(delegate { return !Instrument.Status.IsRunningScript; });
            // The result file is named by the program; only its folder and the .csv extension are
            // added here.
            return Path.Combine(ui.ProtocolFiles.GetResultPath(), Instrument.Status.ResultsFilename + ".csv");
        }

        /// <summary>Runs the injector setup wizard to its finish page: action and injectors by their radio index, chosen or left as shown.</summary>
        internal static WizardPage Pump(UIManager ui, int action, int injectors, string flushCycles, bool choose)
        {
            // The wizard button sits two levels below the Read tab, in readLumBody.
            UiHelper.Touch((Control)UiHelper.Field(UiHelper.Field(ReadTab(ui), "readLumBody"), "cmdSetupWizard"));
            WizardBase wizard = (WizardBase)UiHelper.Field(UiHelper.Field(ui, "setupForm"), "setupWizard");
            // Each Next leaves one page; the first page has nothing to choose.
            ProtocolTests.Next(wizard, null);
            // With choose false the radios are left as the pages show them, which repeats the
            // previous choice.
            ProtocolTests.Next(wizard, choose ? ProtocolTests.Radio(action) : null);
            ProtocolTests.Next(wizard, choose ? ProtocolTests.Radio(injectors) : null);
            // A flush-cycles value takes the custom flush path with its extra pages; priming
            // (action 0) has only the tray page, and other actions go straight to the pump page.
            if (flushCycles != null)
            {
                ProtocolTests.Next(wizard, ProtocolTests.Radio(1));     // custom flush
                ProtocolTests.Next(wizard, null);                       // the tray is in
                // The cycle count is typed into cmdCycles on that page before Next leaves it.
                ProtocolTests.Next(wizard, delegate(WizardPage page) { ((Control)UiHelper.Field(page, "cmdCycles")).Text = flushCycles; });
            }
            else if (action == 0)
                ProtocolTests.Next(wizard, null);                       // the tray is in
            // The page reached now is the pump page; it is kept to tell when pumping has moved the
            // wizard on.
            WizardPage pump = ProtocolTests.ActivePage(wizard);
            // Action 2 uses the long pump button, the others the plain one.
            UiHelper.Touch((Control)UiHelper.Field(pump, action == 2 ? "cmdLongPump" : "cmdPump"));
            WizardPage finish = null;
            // The active page is read inside UiHelper.Run on each poll; once it differs from the
            // pump page, pumping has ended and that page is the finish page.
            ProgramHelper.WaitFor(delegate { finish = UiHelper.Run(delegate { return ProtocolTests.ActivePage(wizard); }); return finish != pump; });
            // The finish handler is called directly with a null sender to close the wizard.
            UiHelper.Run(delegate { UiHelper.Call(wizard, "cmdFinish_Action", null, EventArgs.Empty); });
            // Returned so callers can read the finish text the pump ended with.
            return finish;
        }

        internal static void PrimeInjectors(UIManager ui)
        {
            // Priming is skipped when the pumps are already set up, so a later test in the same
            // process does not pump again.
            if (!Instrument.PumpsInitialized)
                Pump(ui, 0, 2, null, true);
        }

        [Fact]
        public void ReadsOfEachKindWriteTheirResults()
        {
            UIManager ui = Ready();
            // Proves the calibration written by Ready is still found after the Uid and Sig entries
            // added in front of it.
            Assert.Equal("4847,4259", Instrument.ReadDataFromNonVolatileDictionary("PMT0871"));    // the stored calibration, past key=value entries
            OpenFactory(ui, "Luminescence Protocol", delegate(Protocol p) { p.WellMap = "F00F00000000000000000000"; });
            ActivatePMT(ui);
            string file = StartRun(ui, "Lumi", null);
            // The file name starts with the typed prefix followed by the protocol's name.
            Assert.StartsWith("Lumi_Luminescence Protocol_", Path.GetFileName(file));     // named by the prefix the user typed
            Assert.Equal(RunState.RunComplete, Instrument.Status.RunState);
            Assert.Equal(0, Instrument.Status.RunError);
            string text = File.ReadAllText(file);
            // The CSV rows hold one value per column; the two rows give eight values, 1000 to 2750
            // in steps of 250.
            Assert.Contains(",A,1000,1250,1500,1750,X", text);
            Assert.Contains(",B,2000,2250,2500,2750,X", text);
            Control results = (Control)UiHelper.Field(ui.mainForm, "resultsTabPanel");
            Protocol shown = (Protocol)UiHelper.Field(UiHelper.Field(results, "resultPanel"), "protocol");
            // The results tab shows the run just read: eight values in map 0, the last (index 7)
            // being 2750, the end of the B row.
            Assert.Equal(8, shown.GetValueCount(0));
            Assert.Equal(2750f, shown.GetMapValueRead(0, 7));

            OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p) { p.WellMap = "C00000000000000000000000"; });
            // Opening another factory protocol after a finished run makes Start ask to read the
            // same plate again, which Start answers.
            text = File.ReadAllText(StartRun(ui, "Fluo", null));
            Assert.Contains(",A,5000,5180,X", text);

            OpenFactory(ui, "Absorbance Protocol", delegate(Protocol p)
            {
                p.WellMap = "E00000000000000000000000";
                // Two wavelengths, the second at 600, change the absorbance values written per
                // well.
                p.SetWavelengthCount(InjectorID.Left, 2);
                p.SetWavelength2(InjectorID.Left, "600");
            });
            text = File.ReadAllText(StartRun(ui, "Abs", null));
            Assert.Contains("Ref1(on),40000", text);
            Assert.Contains("Ref2(off),200", text);
            shown = (Protocol)UiHelper.Field(UiHelper.Field(results, "resultPanel"), "protocol");
            // Written as 2 * 2 + 3 * 2, giving 10 values for this map and two wavelengths.
            Assert.Equal(2 * 2 + 3 * 2, shown.GetValueCount(0));
            // The last argument is the precision, so the OD need only round to 0 at two decimal
            // places.
            Assert.Equal(0f, shown.GetMapValueRead(0, 0), 2);      // OD of the first well at the first wavelength
        }

        [Fact]
        public void InjectorSetupPumpsTheChosenInjector()
        {
            UIManager ui = Ready();
            // The client's form holds the monitor text box where each command sent to the
            // instrument is logged.
            InstrumentClient client = (InstrumentClient)typeof(Instrument).GetField("instrumentClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            UiHelper.Run(delegate { Instrument.ShowClientForm(true); });
            TextBox monitor = (TextBox)UiHelper.Field(client.Form, "monitorTextBox");
            // prime injector 1, again as the pages show it, a custom flush of injector 2, purge both
            int[] actions = { 0, 0, 1, 2 };
            int[] injectors = { 0, 0, 1, 2 };
            // Indexed by loop pass; each is looked for in the finish page's body text.
            string[] finished = { "Priming completed", "Priming completed", "custom flush is complete", "Reverse purge completed" };
            // Indexed by action: regular-expression patterns for the stroke part of each PUMP
            // line, with alternatives in parentheses and square brackets.
            string[] strokes = { "(act=A vol=(300|25) rate=9000|act=D vol=(300|25) rate=3000)", "act=[AD] vol=900", "act=[ad] vol=400" };
            // Indexed by action: how many PUMP lines each action must send.
            int[] counts = { 12, 4, 2 };
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    int action = actions[i];
                    // The monitor's length before this pass, so only the lines this pass sends are
                    // counted.
                    int start = UiHelper.Run(delegate { return monitor.TextLength; });
                    // Only action 1 gets the flush count "2"; pass 1 leaves the pages as shown,
                    // repeating pass 0's prime of injector 1.
                    WizardPage finish = Pump(ui, action, injectors[i], action == 1 ? "2" : null, i != 1);
                    Assert.Contains(finished[i], ((Control)UiHelper.Field(finish, "bodyText")).Text);
                    string sent = "";
                    // Polls up to 50 times at 100 ms, about five seconds, until the expected
                    // number of PUMP lines has arrived; a shortfall is left for the assert below
                    // to report.
                    for (int wait = 0; wait < 50 && Regex.Matches(sent, "> PUMP ").Count < counts[action]; wait++)
                    {
                        Thread.Sleep(100);
                        sent = UiHelper.Run(delegate { return monitor.Text.Substring(start); });
                    }
                    // Injector radio index plus one is the ix in each line: pass 2 (action 1,
                    // index 1) expects 4 lines matching "> PUMP ix=2 act=[AD] vol=900".
                    Assert.Equal(counts[action], Regex.Matches(sent, "> PUMP ix=" + (injectors[i] + 1) + " " + strokes[action]).Count);
                    // the progress bar counted every stroke (and the purge's pause)
                    Assert.Equal(Regex.Matches(sent, "> PUMP ").Count + (action == 2 ? 1 : 0), SetupWizard.progressDialog.progressBar.Maximum);
                }
            }
            finally
            {
                // Hides the client form even when an assert fails, so later tests do not run with
                // it open.
                UiHelper.Run(delegate { Instrument.ShowClientForm(false); });
            }
        }

        [Fact]
        public void LuminescenceWithInjectorAndKineticsReadsEachWellRepeatedly()
        {
            UIManager ui = Ready();
            // The read injects, so the injectors are primed first if they are not already.
            PrimeInjectors(ui);
            OpenFactory(ui, "Luminescence Protocol", delegate(Protocol p)
            {
                p.WellMap = "C00000000000000000000000";
                p.Kinetics = true;
                p.KineticCount = 3;
                p.SetInject(InjectorID.Left, true);
            });
            ActivatePMT(ui);
            string text = File.ReadAllText(StartRun(ui, "Kinetic", null));
            Assert.Equal(0, Instrument.Status.RunError);
            Assert.Contains(",Inject,True,False,", text);
            Assert.Contains(",Well,Read 1,Read 2,Read 3", text);
            // The line break may be \r\n or \n; three reads per well run across the rows in order,
            // A1 then A2.
            Assert.Matches(",A1,1000,1250,1500\r?\n,A2,1750,2000,2250", text);
        }

        /// <summary>
        /// Waits for the script's prompt dialog, presses the given button and returns the form so a
        /// caller can tell a later prompt from this one.
        /// </summary>
        private static Form Prompt(string button)
        {
            Form prompt = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message == "Add the reagent"; });
            UiHelper.Press(prompt, button);
            return prompt;
        }

        [Fact]
        public void ScriptRunsEachStepToTheEnd()
        {
            UIManager ui = Ready();
            PrimeInjectors(ui);
            OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p) { p.WellMap = "800000000000000000000000"; });
            // The PMT is deactivated and the wait below ensures it is fully off before the run
            // starts.
            UiHelper.Run(delegate { Instrument.ActivatePMT(false); });        // the prompt opens the door
            ProgramHelper.WaitFor(delegate { return Instrument.Status.PMTState == PMTState.Deactivated; });
            Control read = ReadTab(ui);
            // Each step button is touched with an offset that drops it into the script list,
            // appending it in this order.
            foreach (string name in new string[] { "cmdShake", "cmdIncubate", "cmdDispense", "cmdUserPrompt" })
            {
                Control button = (Control)UiHelper.Field(read, name);
                UiHelper.Touch(button, 100 - 11, 150 - button.Top);        // dragged into the script list
            }
            ArrayList script = ui.ProtocolFiles.Script;
            // Five entries: the opened protocol at index 0, then shake, incubate, dispense and
            // prompt at 1 to 4, which the next lines set.
            Assert.Equal(5, script.Count);
            ((Protocol)script[1]).ShakeTime = 1;
            ((Protocol)script[2]).IncubateTime = 1;
            ((Protocol)script[4]).PromptText = "Add the reagent";
            string file = StartRun(ui, "Script", delegate
            {
                // The first prompt is answered with Open Door; the door must then read open, and
                // the same prompt comes back as a new form, answered OK.
                Form first = Prompt("Open Door");
                ProgramHelper.WaitFor(delegate { return !Instrument.Status.DoorClosed; });
                UiHelper.WaitForForm(delegate(Form f) { return f != first && f is DialogFrm && ((DialogFrm)f).DialogControl.Message == "Add the reagent"; });
                Prompt("OK");
            });
            Assert.Equal(RunState.RunComplete, Instrument.Status.RunState);
            // The door reads closed again once the run ends.
            Assert.True(Instrument.Status.DoorClosed);
            string text = File.ReadAllText(file);
            // One Result part per script entry, five in all.
            Assert.Equal(5, Regex.Matches(text, "Result,0,").Count);      // each step appends its part
            Assert.Contains(",A,5000,X,", text);
            Assert.Contains(",ShakeTime,1,", text);
            Assert.Contains(",IncubateTime,1,", text);
            Assert.Contains(",DispenseVolume,100,", text);
            Assert.Contains(",PromptText,Add the reagent,", text);
        }

        [Fact]
        public void HeatedIncubationAtAnotherTemperatureAsksOnTheScreensThread()
        {
            // No PrimeInjectors here: the script only adds an incubation to the read.
            UIManager ui = Ready();
            OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p) { p.WellMap = "800000000000000000000000"; });
            Control button = (Control)UiHelper.Field(ReadTab(ui), "cmdIncubate");
            // One drop puts the incubation at index 1 of the script.
            UiHelper.Touch(button, 100 - 11, 150 - button.Top);
            Protocol incubation = (Protocol)ui.ProtocolFiles.Script[1];
            incubation.IncubateTime = 1;
            incubation.IsHeatedIncubation = true;
            incubation.IncubateTemp = 37f;          // the heater is off: the plate is at 25 °C
            StartRun(ui, "Warm", delegate
            {
                Form question = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message.StartsWith("Instrument temperature is different"); });
                // The temperature question must be shown on the screen's thread, not the script's.
                Assert.False(UiHelper.Run(delegate { return question.InvokeRequired; }));
                UiHelper.Press(question, "Continue");
            });
            // Continuing at the other temperature still completes the run but leaves this error
            // code.
            Assert.Equal(-3, Instrument.Status.RunError);      // read at another temperature
        }

        [Fact]
        public void RepeatedRunReadsAgainAfterThePeriod()
        {
            UIManager ui = Ready();
            OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p)
            {
                p.WellMap = "800000000000000000000000";
                p.RunCount = 2;
                p.RunPeriod = 2;
            });
            // Timed from before Start, so the two-second period between the two runs must show in
            // the elapsed time.
            DateTime start = DateTime.Now;
            string text = File.ReadAllText(StartRun(ui, "Repeat", null));
            Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(2));
            Assert.Contains(",Run 1,0,5000,X,", text);
            // The second run's time column may read 1 or 2, depending on how the period's seconds
            // fall.
            Assert.Matches(",Run 2,[12],5000,X,", text);
        }

        [Fact]
        public void StopEndsTheRunAndNoPlateStopsTheStart()
        {
            UIManager ui = Ready();
            OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p) { p.WellMap = "800000000000000000000000"; });
            foreach (string name in new string[] { "cmdShake", "cmdIncubate" })
            {
                Control button = (Control)UiHelper.Field(ReadTab(ui), name);
                UiHelper.Touch(button, 100 - 11, 150 - button.Top);
            }
            ((Protocol)ui.ProtocolFiles.Script[1]).ShakeTime = 1;         // a step that the status sees running
            ((Protocol)ui.ProtocolFiles.Script[2]).IncubateTime = 60;
            DateTime start = DateTime.Now;
            Control stop = (Control)UiHelper.Field(ui.Footer, "cmdStop");
            StartRun(ui, "Stopped", delegate
            {
                // Stop is touched only once the incubation is running and the button is visible on
                // the screen.
                ProgramHelper.WaitFor(delegate { return Instrument.Status.IsIncubating && UiHelper.Run(delegate { return stop.Visible; }); });    // Stop shows in every step
                UiHelper.Touch(stop);
                // The stop is confirmed in the UI dialog before it takes effect.
                UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "Yes"));
            });
            Assert.Equal(-2, Instrument.Status.RunError);      // stopped by the user
            // Well under the incubation's 60 seconds, so the incubation did not run out.
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(30));

            OpenFactory(ui, "Fluorometer Protocol", null);       // one step: each step of a script would find no plate
            // Plate detection off makes the instrument report no plate; the setting is saved so
            // the run reads it.
            ConfigSettings.Application.SetValue("Communications", "PlateDetect", false);
            ConfigSettings.Application.Save();
            try
            {
                Start(ui, "NoPlate");
                Form message = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message == "No plate in instrument"; });
                UiHelper.Press(message, "OK");
                ProgramHelper.WaitFor(delegate { return !Instrument.Status.IsRunningScript; });
                // After the no-plate message the script ends and the state goes back to Ready, not
                // RunComplete.
                Assert.Equal(RunState.Ready, Instrument.Status.RunState);
            }
            finally
            {
                // Set back to an empty value and saved, so later tests use the sensor again.
                ConfigSettings.Application.SetValue("Communications", "PlateDetect", "");     // back to the sensor
                ConfigSettings.Application.Save();
            }
        }

        [Fact]
        public void OpeningTheDoorWithThePMTOnWarnsAndCountsDown()
        {
            UIManager ui = Ready();
            OpenFactory(ui, "Luminescence Protocol", null);
            ActivatePMT(ui);
            Control door = (Control)UiHelper.Field(ui.Footer, "cmdDoor");
            // Two passes: opening the door with the PMT on brings up the countdown; Close keeps
            // the PMT activated, and the second pass lets it deactivate.
            foreach (string button in new string[] { "Close", "Deactivate" })
            {
                UiHelper.Touch(door);
                DialogFrm warning = (DialogFrm)UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message == "Close Door, or PMT will deactivate"; });
                ProgressBar countdown = ((ProgressDialog)warning.DialogControl).progressBar;
                // The countdown is allowed to reach at least 2 before answering, so the dialog is
                // seen counting.
                ProgramHelper.WaitFor(delegate { return UiHelper.Run(delegate { return countdown.Value; }) >= 2; });
                UiHelper.Touch(UiHelper.Find<PlainButton>(warning, button));
                if (button == "Close")
                {
                    ProgramHelper.WaitFor(delegate { return Instrument.Status.DoorClosed; });
                    Assert.Equal(PMTState.Activated, Instrument.Status.PMTState);
                }
            }
            // After Deactivate the door is still open; it is closed once the PMT is off so later
            // tests start with it shut.
            ProgramHelper.WaitFor(delegate { return Instrument.Status.PMTState == PMTState.Deactivated; });
            UiHelper.Touch(door);
            ProgramHelper.WaitFor(delegate { return Instrument.Status.DoorClosed; });
        }

        /// <summary>
        /// Stores the Simulator flag in the advanced settings and saves it before
        /// Instrument.Initialize, so the instrument starts again with the client that the flag
        /// selects, then shortens the new PMT's activation.
        /// </summary>
        private static void UseSimulator(bool simulator)
        {
            FlashSettings.Advanced.SetValue("Advanced", "Simulator", simulator);
            FlashSettings.Advanced.Save();
            UiHelper.Run(delegate { Instrument.Initialize(); });
            QuickPMT();
        }

        [Fact]
        public void ReadThroughTheSimulator()
        {
            UIManager ui = Ready();
            // The advanced settings are kept on the stick, so its folder must exist before
            // UseSimulator saves to it.
            Directory.CreateDirectory(FlashDrive.Root);
            UseSimulator(true);
            try
            {
                InstrumentClient client = (InstrumentClient)typeof(Instrument).GetField("instrumentClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.IsType<SimulatorClient>(client);
                UiHelper.Run(delegate
                {
                    Instrument.ShowClientForm(true);
                    // Ticking the simulator form's Connection box through OnClick connects the
                    // simulated instrument; the wait below holds until it reports Ready.
                    UiHelper.Call(UiHelper.Find<CheckBox>(client.Form, "Connection"), "OnClick", EventArgs.Empty);
                });
                ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready; });
                OpenFactory(ui, "Luminescence Protocol", delegate(Protocol p) { p.WellMap = "C00000000000000000000000"; });
                ActivatePMT(ui);
                string text = File.ReadAllText(StartRun(ui, "Simulated", delegate
                {
                    // the simulated head is new to the program: the user skips its position calibration
                    Form calibration = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Title == "Position Calibration"; });
                    Assert.False(UiHelper.Run(delegate { return calibration.InvokeRequired; }));     // shown on the screen's thread
                    UiHelper.Touch(UiHelper.Find<PlainButton>(calibration, "Skip"));
                }));
                Assert.Equal(0, Instrument.Status.RunError);
                Assert.Matches(",A,[0-9.]+,[0-9.]+,X,", text);

                // The absorbance head also asks for its position calibration on its first read,
                // answered the same way.
                OpenFactory(ui, "Absorbance Protocol", delegate(Protocol p) { p.WellMap = "800000000000000000000000"; });
                StartRun(ui, "Simulated", delegate
                {
                    Form calibration = UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Title == "Position Calibration"; });
                    Assert.False(UiHelper.Run(delegate { return calibration.InvokeRequired; }));     // the absorbance head's too
                    UiHelper.Touch(UiHelper.Find<PlainButton>(calibration, "Skip"));
                });
                Assert.Equal(0, Instrument.Status.RunError);
            }
            finally
            {
                UiHelper.Run(delegate { Instrument.ShowClientForm(false); });
                // Switched back before the stick folder is deleted, since the setting is saved
                // there; the last wait leaves the real client Ready for later tests.
                UseSimulator(false);
                Directory.Delete(FlashDrive.Root, true);
                ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready; });
            }
        }
    }
}
