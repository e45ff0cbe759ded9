/*
 * Exercises the Tools (Service) tab and the USB stick features through the program that
 * RunTests.Ready starts. The stick is a folder at FlashDrive.Root: Stick deletes it and, when
 * plugged, creates it again empty, and the tests that plug it remove it in finally. Message and
 * Answer wait for a DialogFrm whose message contains a text and press a button, while
 * WaitForDialog polls the main UI's own dialog for an exact message. Several handlers show dialogs
 * and wait inside, so they are started through UiHelper.Begin and answered from the test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Beltetro.LLC.Client;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class ToolsTests
    {
        private static Control Tools(UIManager ui)
        {
            // Activates the Service tab first; its panel is the main form's serviceTabPanel.
            UiHelper.Run(delegate { ui.ActivateTab(TabSelector.Tabs.Service); });
            return (Control)UiHelper.Field(ui.mainForm, "serviceTabPanel");
        }

        private static Form Message(string text)
        {
            // Matches on part of the message, since some messages carry more text around it.
            return UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm && ((DialogFrm)f).DialogControl.Message.Contains(text); });
        }

        private static void Answer(string text, string button)
        {
            UiHelper.Press(Message(text), button);
        }

        private static void WaitForDialog(UIManager ui, string text)
        {
            // Both the visibility and the message are read inside UiHelper.Run, on the screen's
            // thread.
            ProgramHelper.WaitFor(delegate { return UiHelper.Run(delegate { return ui.Dialog.Visible && ui.Dialog.Message == text; }); });
        }

        /// <summary>The USB stick: plugged in (an empty folder) or not.</summary>
        private static void Stick(bool plugged)
        {
            // Deleting first means a plugged stick always starts empty, whatever an earlier test
            // left on it.
            if (Directory.Exists(FlashDrive.Root))
                Directory.Delete(FlashDrive.Root, true);
            if (plugged)
                Directory.CreateDirectory(FlashDrive.Root);
        }

        [Fact]
        public void ResultsCopyToTheStickOnceItIsPluggedIn()
        {
            UIManager ui = RunTests.Ready();
            RunTests.OpenFactory(ui, "Fluorometer Protocol", delegate(Protocol p) { p.WellMap = "800000000000000000000000"; });
            // Produces one fresh result file to copy.
            string file = RunTests.StartRun(ui, "Usb", null);
            string data = Path.Combine(Path.Combine(FlashDrive.Root, "Promega"), "Data");
            Control results = (Control)UiHelper.Field(ui.mainForm, "resultsTabPanel");
            Control copy = (Control)UiHelper.Field(UiHelper.Field(results, "resultsHeader"), "cmdFlashCopy");
            Control choice = (Control)UiHelper.Field(results, "flashCopyDlg");
            // Unplugged before the copy so the program first asks for the stick.
            Stick(false);
            try
            {
                UiHelper.Run(delegate { ui.ActivateTab(TabSelector.Tabs.Results); });
                UiHelper.Touch(copy);
                UiHelper.Touch(UiHelper.Find<PlainButton>(choice, "This File"));
                WaitForDialog(ui, "Plug in USB flash drive");
                // Plugging in while the dialog waits lets the copy go on by itself.
                Stick(true);
                WaitForDialog(ui, "Results copied to USB flash drive");
                // This File copies only the result just written into the stick's data folder.
                Assert.Equal(new string[] { Path.GetFileName(file) }, Array.ConvertAll(new DirectoryInfo(data).GetFiles(), delegate(FileInfo f) { return f.Name; }));
                UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "OK"));

                UiHelper.Touch(copy);
                UiHelper.Touch(UiHelper.Find<PlainButton>(choice, "All"));
                WaitForDialog(ui, "Results copied to USB flash drive");
                // All copies every data file the program lists.
                foreach (FileInfo result in ui.ProtocolFiles.GetDataFiles())
                    Assert.True(File.Exists(Path.Combine(data, result.Name)));
                UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "OK"));
            }
            finally
            {
                Stick(false);
            }
        }

        [Fact]
        public void ToolsTabShowsCopiesDeletesAndSets()
        {
            UIManager ui = RunTests.Ready();
            Control tools = Tools(ui);

            // information on the connected instrument
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdDetails"));
            SerialNoPad details = (SerialNoPad)UiHelper.Field(tools, "detailsPad");
            // The details pad opens on the first touch and closes on the second below.
            Assert.True(details.Visible);
            Assert.StartsWith("2.2.0 (Rev 3325)", details.UIValue.Text);
            // The serial numbers of the three heads come from the calibrations that Ready stored.
            Assert.Equal("SN:930000118", details.ModulusValue.Text);
            Assert.Equal("LLC-MP (Rev 3.3.2)  LDR 1.2", details.FWValue.Text);
            Assert.Equal("SN:PMT0871", details.LumValue.Text);
            Assert.Equal("SN:KIT0516 BLUE", details.FilterValue.Text);
            Assert.Equal("SN:ABS0209", details.AbsValue.Text);
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdDetails"));

            Stick(true);
            try
            {
                // the program's event log and the settings land on the stick
                UiHelper.Begin(delegate { UiHelper.Call(UiHelper.Field(tools, "cmdCopyLog"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); });
                Answer("EventLog.txt copied to flash drive", "OK");
                // The event log on the stick carries the instrument's serial number.
                Assert.Contains("Instrument SN: 930000118", File.ReadAllText(Path.Combine(FlashDrive.Root, "EventLog.txt")));
                Assert.True(File.Exists(Path.Combine(FlashDrive.Root, "ConfigSettings.xml")));

                // delete the archive, first copying it to the stick, then straight away
                string archived = Path.Combine(ui.ProtocolFiles.GetArchiveDirectory().FullName, "Old result.csv");
                // Yes copies the archive to the stick before deleting it; No asks a second time
                // and deletes without copying.
                foreach (string copyFirst in new string[] { "Yes", "No" })
                {
                    // Written again on each pass because the previous pass deleted it.
                    File.WriteAllText(archived, ";version,4");
                    UiHelper.Begin(delegate { UiHelper.Call(UiHelper.Field(tools, "cmdDelete"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); });
                    Answer("archived files will be PERMANENTLY deleted", copyFirst);
                    if (copyFirst == "No")
                        Answer("Permanently delete all Archived Results Files", "OK");
                    WaitForDialog(ui, "Archived results deleted.");
                    UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "OK"));
                    Assert.False(File.Exists(archived));
                }
                // Only the Yes pass copies, so the file on the stick comes from that pass.
                Assert.True(File.Exists(Path.Combine(Path.Combine(Path.Combine(FlashDrive.Root, "Promega"), "Data"), "Old result.csv")));
            }
            finally
            {
                Stick(false);
            }

            // heater: on at the target temperature; a target outside 5-45 is changed
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdHeater"));
            Assert.Equal(HeaterState.Activated, Instrument.Status.HeaterState);
            // The precision argument 0 compares after rounding to whole degrees.
            Assert.Equal(20f, Instrument.GetTemperature(), 0);
            NumberSettingControl target = (NumberSettingControl)UiHelper.Field(tools, "cmdTargetTemp");
            UiHelper.Touch(target);
            // 50 is past the top of the range, so the program changes it to 45 and says so.
            UiHelper.Begin(delegate { target.Text = "50"; target.EditComplete(); });
            Answer("Changed 50 to 45", "OK");
            // Waits until the heater has brought the reading within half a degree of 45 before
            // turning it off.
            ProgramHelper.WaitFor(delegate { return Math.Abs(Instrument.GetTemperature() - 45f) < 0.5f; });
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdHeater"));
            Assert.Equal(HeaterState.Deactivated, Instrument.Status.HeaterState);

            // sound off is kept in the settings
            Control sound = (Control)UiHelper.Field(tools, "cmdSound");
            UiHelper.Touch(sound);
            Assert.True(Sounds.SoundsOff);
            // Touching sound off sets Sounds.SoundsOff and saves SoundOff true; the second touch
            // saves it false, each default chosen so it cannot pass unread.
            Assert.True((bool)ConfigSettings.Application.GetValue("UserInterface", "SoundOff", false));
            UiHelper.Touch(sound);
            Assert.False((bool)ConfigSettings.Application.GetValue("UserInterface", "SoundOff", true));

            // set time and date
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdAdjust"));
            DateTimeDialog clock = null;
            // The clock is the visible DateTimeDialog among the main form's children; OK must hide
            // it.
            foreach (Control child in ui.mainForm.Controls)
                if (child is DateTimeDialog && child.Visible)
                    clock = (DateTimeDialog)child;
            UiHelper.Touch(UiHelper.Find<PlainButton>(clock, "OK"));
            Assert.False(clock.Visible);

            // external PC control, and back to the touch screen
            UiHelper.Touch((Control)UiHelper.Field(tools, "cmdExternal"));
            Form external = UiHelper.WaitForForm(delegate(Form f) { return f is ExternalDialog; });
            // While the external dialog is shown the touch screen is disabled in the settings.
            Assert.False((bool)ConfigSettings.Application.GetValue("UserInterface", "Enabled", true));
            UiHelper.Touch(UiHelper.Find<PlainButton>(external, "Touch Screen Control"));
            // Back on the touch screen, the setting is true again and the instrument reaches
            // Ready.
            ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready && (bool)ConfigSettings.Application.GetValue("UserInterface", "Enabled", false); });
        }

        [Fact]
        public void SoftwareUpdateFromTheStick()
        {
            UIManager ui = RunTests.Ready();
            // The PMT is turned off and the instrument restarted before the update, which restarts
            // the instrument itself.
            UiHelper.Run(delegate { Instrument.ActivatePMT(false); Instrument.Initialize(); });     // the update restarts the instrument
            ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready && Instrument.Status.PMTState == PMTState.Deactivated; });
            Control update = (Control)UiHelper.Field(Tools(ui), "cmdUpdate");
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            // Where the firmware file is copied from the stick; removed in finally.
            string copied = Path.Combine(ConfigSettings.ConfigPath, "LLC_3_3_4.ldf");
            Stick(true);
            try
            {
                System.Threading.Thread.Sleep(1000);        // the stick is seen
                // Three bytes are enough here; only the copy and the update messages are checked.
                File.WriteAllBytes(Path.Combine(FlashDrive.Root, "LLC_3_3_4.ldf"), new byte[] { 1, 2, 3 });
                UiHelper.Begin(delegate { UiHelper.Call(update, "OnMouseDown", press); });
                PlainButton ok = UiHelper.Find<PlainButton>(Message("Update the firmware?"), "OK");
                // Down and up are both sent through Begin because the next message waits inside
                // the OK handler.
                UiHelper.Begin(delegate { UiHelper.Call(ok, "OnMouseDown", press); UiHelper.Call(ok, "OnMouseUp", press); });   // the next message waits inside
                Form restart = Message("To start the firmware update, turn the instrument off");
                // The firmware is copied and LDFUpdate is set, so the next start sends it.
                Assert.True(File.Exists(copied));
                Assert.True((bool)ConfigSettings.Application.GetValue("UserInterface", "LDFUpdate", false));

                // turned off and on: the start sends the firmware
                UiHelper.Run<object>(restart, delegate { restart.Close(); return null; });
                // Closing the message and running Initialize stands for turning the instrument off
                // and on; the start then sends the firmware and clears the flag.
                UiHelper.Run(delegate { Instrument.Initialize(); });
                WaitForDialog(ui, "Preparing to update firmware");
                WaitForDialog(ui, "Firmware update complete, turn instrument off then on");
                Assert.False((bool)ConfigSettings.Application.GetValue("UserInterface", "LDFUpdate", true));
                UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "Close"));
                // Restarted once more so the instrument is Ready before the installer check.
                UiHelper.Run(delegate { Instrument.Initialize(); });
                ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready; });

                // a Modulus SetupCE installer on the stick is offered with its version
                Stick(true);
                string installer = Path.Combine(FlashDrive.Root, "ModulusIISetupCE.exe");
                File.Copy(Path.Combine(ConfigSettings.ConfigPath, "ModulusIISetupCE.exe"), installer);
                // Version.ToString gives all four parts, e.g. a file version of 2.2.0.3325 asks
                // "Install software version 2.2.0.3325?".
                Version version = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(installer).FileVersion);
                UiHelper.Begin(delegate { UiHelper.Call(update, "OnMouseDown", press); });
                // Cancel leaves the installed software as it is.
                Answer("Install software version " + version + "?", "Cancel");
            }
            finally
            {
                Stick(false);
                File.Delete(copied);
            }
        }

        [Fact]
        public void AdvancedPanelFromTheStickSettings()
        {
            UIManager ui = RunTests.Ready();
            Control tools = Tools(ui);
            Stick(true);
            try
            {
                // Enabled is saved into the settings on the stick.
                FlashSettings.Advanced.SetValue("Advanced", "Enabled", true);
                FlashSettings.Advanced.Save();
                // Moving the folder away makes the program see the stick unplugged (lastFlashState
                // false); moving it back makes it see a stick plugged in that already carries the
                // settings.
                Directory.Move(FlashDrive.Root, FlashDrive.Root + "~");    // plugged in with its settings already on it
                ProgramHelper.WaitFor(delegate { return !(bool)UiHelper.Field(ui, "lastFlashState"); });
                Directory.Move(FlashDrive.Root + "~", FlashDrive.Root);
                // The Advanced button exists only once the settings on the stick enable it.
                ProgramHelper.WaitFor(delegate { return UiHelper.Field(tools, "cmdAdvanced") != null; });
                UiHelper.Touch((Control)UiHelper.Field(tools, "cmdAdvanced"));
                Control panel = (Control)UiHelper.Field(ui.mainForm, "advancedPanel");
                Assert.True(panel.Visible);

                // Monitor shows the client's form: the port traffic, or the simulator once its box is ticked
                Button monitor = (Button)UiHelper.Field(ui.mainForm, "cmdSimulator");
                UiHelper.Run(delegate { UiHelper.Call(monitor, "OnClick", EventArgs.Empty); });
                // With the simulator off, the client form is the monitor of port traffic.
                Form shown = UiHelper.WaitForForm(delegate(Form f) { return f.GetType().Name == "MonitorForm"; });
                UiHelper.Run(delegate { Instrument.ShowClientForm(false); });
                CheckBox simulator = (CheckBox)UiHelper.Field(ui.mainForm, "chkSimulator");
                UiHelper.Run(delegate { UiHelper.Call(simulator, "OnClick", EventArgs.Empty); });
                // Ticking the box saves Simulator true, and the client form becomes the
                // simulator's.
                Assert.True((bool)FlashSettings.Advanced.GetValue("Advanced", "Simulator", false));
                UiHelper.Run(delegate { UiHelper.Call(monitor, "OnClick", EventArgs.Empty); });
                shown = UiHelper.WaitForForm(delegate(Form f) { return f.GetType().Name == "SimulatorForm"; });
                UiHelper.Run(delegate { Instrument.ShowClientForm(false); UiHelper.Call(simulator, "OnClick", EventArgs.Empty); });
                Assert.False((bool)FlashSettings.Advanced.GetValue("Advanced", "Simulator", true));
                // Unticking switches back to the port client; the wait holds until the instrument
                // is Ready and idle.
                ProgramHelper.WaitFor(delegate { return Instrument.Status.RunState == RunState.Ready && !Instrument.Busy; });

                // hide the mouse cursor, and show it again
                Button cursor = (Button)UiHelper.Field(ui.mainForm, "mouseCursorButton");
                UiHelper.Run(delegate { UiHelper.Call(cursor, "OnClick", EventArgs.Empty); });
                Assert.False(MouseCursor.Visible);
                UiHelper.Run(delegate { UiHelper.Call(cursor, "OnClick", EventArgs.Empty); });
                Assert.True(MouseCursor.Visible);

                // PMT Active shows the PMT and turns it off
                RunTests.Ready();
                RunTests.OpenFactory(ui, "Luminescence Protocol", null);
                RunTests.ActivatePMT(ui);
                Tools(ui);
                UiHelper.Touch((Control)UiHelper.Field(tools, "cmdAdvanced"));       // leaving the tab closed it
                CheckBox pmt = (CheckBox)UiHelper.Field(ui.mainForm, "chkPMTActive");
                // The box shows the PMT as on after ActivatePMT; unticking it turns the PMT off.
                Assert.True(pmt.Checked);
                UiHelper.Run(delegate { UiHelper.Call(pmt, "OnClick", EventArgs.Empty); });
                ProgramHelper.WaitFor(delegate { return Instrument.Status.PMTState == PMTState.Deactivated; });
                UiHelper.Touch((Control)UiHelper.Field(tools, "cmdAdvanced"));
                // A third touch of Advanced hides the panel.
                Assert.False(panel.Visible);
            }
            finally
            {
                // Disabled and saved before the stick folder is deleted, so later tests start
                // without the panel.
                FlashSettings.Advanced.SetValue("Advanced", "Enabled", false);
                FlashSettings.Advanced.Save();
                Stick(false);
            }
        }

        [Fact]
        public void SleepScreenAfterTheInactiveTimeAndATouchWakes()
        {
            UIManager ui = RunTests.Ready();
            Form sleep = (Form)UiHelper.Field(ui, "sleepScreen");
            // The heater is on when the screen sleeps, so sleep can be seen turning it off.
            UiHelper.Touch((Control)UiHelper.Field(Tools(ui), "cmdHeater"));      // the heater is on when the screen sleeps
            Assert.Equal(HeaterState.Activated, Instrument.Status.HeaterState);
            try
            {
                // One second of inactivity brings on the sleep screen.
                Sleep.StartTimer(TimeSpan.FromSeconds(1));
                ProgramHelper.WaitFor(delegate { return UiHelper.Run(delegate { return sleep.Visible; }); });
                Assert.True(Sleep.SleepMode);
                Assert.Equal(HeaterState.Deactivated, Instrument.Status.HeaterState);
                // A touch on the sleep screen wakes the program and hides it.
                UiHelper.Touch(sleep);
                ProgramHelper.WaitFor(delegate { return !UiHelper.Run(delegate { return sleep.Visible; }); });
                Assert.False(Sleep.SleepMode);
            }
            finally
            {
                // Restores a two-hour timer so the screen does not sleep during later tests.
                Sleep.StartTimer(TimeSpan.FromMinutes(120));
            }
        }
    }
}
