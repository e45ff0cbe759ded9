/*
 * Drives the protocol wizards, the help window, the read tab's composer and the protocol file pad
 * the way a user would, on the one application that ProgramHelper.Start shares between tests.
 * Private controls and handlers are reached by reflection through UiHelper.Field and
 * UiHelper.Call, and UI work runs on the UI thread through UiHelper.Run. Next, Radio and Setting
 * step a wizard page by page. NextWithDialog handles pages that answer with a modal dialog. Finish
 * names and saves the new protocol, then checks the file and the current protocol. Tests leave
 * files and a current protocol behind for whatever runs next.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Scans the wizard's private wizPages list for the page marked Active; returns null when
        /// no page is active.
        /// </summary>
        internal static WizardPage ActivePage(WizardBase wizard)
        {
            foreach (WizardPage page in (ArrayList)UiHelper.Field(wizard, "wizPages"))
                if (page.Active)
                    return page;
            return null;
        }

        /// <summary>Sets up the active page, then presses Next.</summary>
        internal static WizardPage Next(WizardBase wizard, Action<WizardPage> setup)
        {
            // Taken before Next, so the returned page is the one just set up and left. An IsType
            // check on the result tests the page that was showing, not the one that follows.
            WizardPage page = ActivePage(wizard);
            // Setup and the Next press share one UI-thread call, so nothing can change the page
            // between them.
            UiHelper.Run(delegate { if (setup != null) setup(page); wizard.NextPage(); });
            return page;
        }

        internal static Action<WizardPage> Radio(int index)
        {
            // Casts the active page to RadioWizPage, so using this on any other kind of page
            // throws an InvalidCastException inside the UI call.
            return delegate(WizardPage page) { ((RadioWizPage)page).ActivateRadio(index); };
        }

        private static Action<WizardPage> Setting(string text)
        {
            // Writes the text of the page's private cmdSetting control. The saved protocol's
            // values, such as a volume of 80, show that Next takes its value from this text.
            return delegate(WizardPage page) { ((Control)UiHelper.Field(page, "cmdSetting")).Text = text; };
        }

        /// <summary>Presses Next where the page answers with a dialog; returns the dialog's message after pressing its button.</summary>
        private static string NextWithDialog(WizardBase wizard, Action<WizardPage> setup, string button)
        {
            WizardPage page = ActivePage(wizard);
            // Begin rather than Run: Next opens a modal dialog on the UI thread and does not
            // return until that dialog closes, so a blocking call would hang the test thread.
            IAsyncResult next = UiHelper.Begin(delegate { if (setup != null) setup(page); wizard.NextPage(); });
            DialogFrm dialog = (DialogFrm)UiHelper.WaitForForm(delegate(Form f) { return f is DialogFrm; });
            // Read before the press, since the button closes the dialog.
            string message = dialog.DialogControl.Message;
            UiHelper.Press(dialog, button);
            Assert.True(next.AsyncWaitHandle.WaitOne(30000), "Next did not return");     // the page goes on once the dialog's modal loop ends
            return message;
        }

        private static Protocol Finish(WizardBase wizard, string name)
        {
            WizardPage finish = ActivePage(wizard);
            // The type check fails the test if the steps before it did not end on FinishPage.
            Assert.IsType<FinishPage>(finish);
            UiHelper.Run(delegate
            {
                ((Control)UiHelper.Field(finish, "cmdName")).Text = name;
                // Calls the private Finish handler by reflection, with a null sender, in the same
                // UI call that sets the name.
                UiHelper.Call(wizard, "cmdFinish_Action", null, EventArgs.Empty);
            });
            UIManager ui = UIManager.Instance();
            // A fresh ProtocolInfo is used only to find the folder where the named csv file is
            // expected.
            ProtocolInfo info = new ProtocolInfo();
            Assert.True(File.Exists(Path.Combine(ui.ProtocolFiles.GetProtocolDirectory(info).FullName, name + ".csv")));
            Assert.Equal(name, ui.CurrentProtocol.Label);
            // Visible is read on the UI thread and handed back through Run's return value.
            Assert.True(UiHelper.Run(delegate { return ui.mainForm.Visible; }));
            return ui.CurrentProtocol;
        }

        [Fact]
        public void NewProtocolWizardWritesAndOpensProtocols()
        {
            UIManager ui = ProgramHelper.Start();
            // The same RunWizard object is started four times below, and each run begins with
            // ShowGuide(true) and StartWizard.
            WizardBase wizard = (WizardBase)UiHelper.Field(ui.StartForm, "RunWizard");

            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            // No setup: this press only leaves the wizard's opening page.
            Next(wizard, null);
            Next(wizard, Radio(0));                 // luminescence
            Next(wizard, Radio(2));                 // kinetics
            // Next returns the page it left, so this checks that the page after the kinetics
            // choice was DarkAdaptPage.
            Assert.IsType<DarkAdaptPage>(Next(wizard, null));
            Next(wizard, Radio(3));                 // both injectors
            Next(wizard, Setting("80"));            // injector 1 volume
            Next(wizard, Setting("2"));             // injector 1 delay
            Next(wizard, null);
            Next(wizard, null);
            // This plate choice answers with a dialog naming the adapter; Continue accepts it and
            // the wizard moves on.
            Assert.Contains("Green 96 plate well adapter", NextWithDialog(wizard, Radio(4), "Continue"));  // 96 wells
            Next(wizard, null);                     // plate wells
            Next(wizard, Setting("0.5"));           // kinetic interval
            // 300 readings at the 0.5 interval are more than the page takes. The dialog reports
            // the change to 250, and after OK the wizard stays on KineticPage with a count other
            // than 300.
            string limit = NextWithDialog(wizard, Setting("300"), "OK");
            Assert.Contains("Changed 300 to 250", limit);
            Assert.IsType<KineticPage>(ActivePage(wizard));
            Assert.NotEqual(300, RunWizard.Protocol.KineticCount);
            // A count of 20 is accepted and reaches the saved protocol, as the KineticCount
            // assertion shows.
            Next(wizard, Setting("20"));
            Protocol lumi = Finish(wizard, "Lumi Kinetic");
            Assert.Equal(OperationType.Luminescence, lumi.Type);
            Assert.True(lumi.Kinetics);
            Assert.Equal(20, lumi.KineticCount);
            Assert.Equal(0.5f, lumi.KineticIntTime);
            Assert.True(lumi.GetInject(InjectorID.Left) && lumi.GetInject(InjectorID.Right));
            Assert.Equal(80, lumi.GetVolume(InjectorID.Left));
            // Two private fields lead from the main form to the luminescence body, whose kinetics
            // panel shows once the kinetic protocol is opened.
            Control body = (Control)UiHelper.Field(UiHelper.Field(ui.mainForm, "readTabPanel"), "readLumBody");
            Assert.True(UiHelper.Run(delegate { return body.Visible && ((ReadLumBody)body).KineticsPanel.Visible; }));

            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            Next(wizard, null);
            Next(wizard, Radio(1));                 // fluorescence
            Next(wizard, Radio(0));                 // single reading
            Next(wizard, Radio(2));                 // green kit
            Next(wizard, Radio(4));
            Next(wizard, null);
            // Finish also asserts that Fluo Green.csv exists and that the main form is visible
            // again.
            Protocol fluo = Finish(wizard, "Fluo Green");
            Assert.Equal(OperationType.Fluorescence, fluo.Type);
            Assert.Equal(FluorometerFP.Green, fluo.FluoroFilter);

            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            Next(wizard, null);
            Next(wizard, Radio(2));                 // absorbance
            Next(wizard, Radio(0));
            Next(wizard, Radio(1));                 // dual wavelength
            Next(wizard, Radio(1));                 // first wavelength: 560
            Next(wizard, Radio(3));                 // second wavelength: 750
            Next(wizard, Radio(4));
            Next(wizard, null);
            Protocol abs = Finish(wizard, "Abs Dual");
            Assert.Equal(OperationType.Absorbance, abs.Type);
            // Both wavelengths of the dual reading are stored under InjectorID.Left.
            Assert.Equal(2, abs.GetWavelengthCount(InjectorID.Left));
            Assert.Equal("560", abs.GetWavelength1(InjectorID.Left));
            Assert.Equal("750", abs.GetWavelength2(InjectorID.Left));

            // injector 2 alone: the reading page shows injector 2's own settings
            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            Next(wizard, null);
            Next(wizard, Radio(0));                 // luminescence
            Next(wizard, Radio(0));                 // single reading
            // Before injector 2 alone is chosen, injector 1 gets a volume of 150 and an
            // integration time of 5. The checks below can then tell which injector's values a page
            // shows, as long as injector 2's differ.
            Next(wizard, delegate(WizardPage page)
            {
                RunWizard.Protocol.SetVolume(InjectorID.Left, 150);
                RunWizard.Protocol.SetIntegrationTime(InjectorID.Left, 5f);
                ((RadioWizPage)page).ActivateRadio(2);
            });
            // This is the page shown after the injector choice; its setting text must hold
            // injector 2's volume.
            Control setting = (Control)UiHelper.Field(ActivePage(wizard), "cmdSetting");
            Assert.Equal(RunWizard.Protocol.GetVolume(InjectorID.Right).ToString(), setting.Text);
            Next(wizard, null);
            Next(wizard, null);
            // The same control, read after two more presses, must now hold injector 2's
            // integration time.
            Assert.Equal(RunWizard.Protocol.GetIntegrationTime(InjectorID.Right).ToString(), setting.Text);
            // CloseWizard is called instead of Finish, so this fourth run saves no protocol.
            UiHelper.Run(delegate { UiHelper.Call(wizard, "CloseWizard"); });
        }

        [Fact]
        public void SelectWizardOpensFactoryAndUserProtocols()
        {
            UIManager ui = ProgramHelper.Start();
            // The select wizard, reached through the start form's private SelectWizard field.
            WizardBase wizard = (WizardBase)UiHelper.Field(ui.StartForm, "SelectWizard");
            ProtocolInfo user = new ProtocolInfo();
            string userFolder = ui.ProtocolFiles.GetProtocolDirectory(user).FullName;
            // Copies the factory luminescence protocol from the Protocols folder next to the test
            // binaries into the user folder as My Lumi.csv, overwriting any copy from an earlier
            // run.
            File.Copy(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Protocols"), "Luminescence Protocol.csv"),
                Path.Combine(userFolder, "My Lumi.csv"), true);
            // A csv file without a ReaderType row sits in the same folder, so listing the user
            // protocols has to cope with a file that is not a protocol.
            File.WriteAllText(Path.Combine(userFolder, "Notes.csv"), "Plate notes\r\n");     // no ReaderType row

            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            Next(wizard, null);
            Next(wizard, Radio(1));                 // fluorescence: its factory protocol is chosen
            Assert.IsType<Modulus.SelectProtocol.ProtocolPage>(Next(wizard, null));
            // Finish is pressed without picking a file, so the factory protocol chosen for
            // fluorescence opens.
            UiHelper.Run(delegate { UiHelper.Call(wizard, "cmdFinish_Action", null, EventArgs.Empty); });
            Assert.Equal("Fluorometer Protocol", ui.CurrentProtocol.Label);
            Assert.Equal(OperationType.Fluorescence, ui.CurrentProtocol.Type);
            Assert.Equal(ProtocolCat.Factory, ui.CurrentInfo.Category);

            UiHelper.Run(delegate { ui.ShowGuide(true); wizard.StartWizard(); });
            Next(wizard, null);
            Next(wizard, Radio(0));                 // luminescence
            // The guide's static file pad. Touching cmdUser switches it to the user protocols, as
            // pad.Factory being false afterwards shows.
            ProtocolFilePad pad = Guide.GuideProtocolPad;
            UiHelper.Touch((Control)UiHelper.Field(pad, "cmdUser"));
            UiHelper.Run(delegate { pad.ShowCurrentFile("My Lumi"); });
            // Back and Next in one UI call rebuild the page, so My Lumi is selected again
            // afterwards before the wizard moves on.
            UiHelper.Run(delegate { UiHelper.Call(wizard, "cmdBack_Action", null, EventArgs.Empty); wizard.NextPage(); });   // back and on: the user folder by measurement
            Assert.False(pad.Factory);
            UiHelper.Run(delegate { pad.ShowCurrentFile("My Lumi"); });
            Next(wizard, null);
            UiHelper.Run(delegate { UiHelper.Call(wizard, "cmdFinish_Action", null, EventArgs.Empty); });
            Assert.Equal("My Lumi", ui.CurrentProtocol.Label);
            Assert.Equal(ProtocolCat.User, ui.CurrentInfo.Category);
            // An integration time of 1 comes from the copied file, so the user copy was the one
            // read.
            Assert.Equal(1f, ui.CurrentProtocol.GetIntegrationTime(InjectorID.Left));
            // Only Notes.csv is removed; My Lumi.csv stays and is overwritten by the copy on the
            // next run.
            File.Delete(Path.Combine(userFolder, "Notes.csv"));
        }

        [Fact]
        public void HelpShowsTheTopicOfTheScreen()
        {
            UIManager ui = ProgramHelper.Start();
            Form help = (Form)UiHelper.Field(ui, "helpForm");
            Control title = (Control)UiHelper.Field(help, "topicTitle");
            UiHelper.Run(delegate
            {
                // With the guide hidden and the Read tab active, F1 is sent to the main form's
                // private KeyDown handler, which opens the help window on that tab's topic.
                ui.ShowGuide(false);
                ui.ActivateTab(TabSelector.Tabs.Read);
                UiHelper.Call(ui.mainForm, "Form1_KeyDown", ui.mainForm, new KeyEventArgs(Keys.F1));
            });
            Assert.True(help.Visible);
            Assert.Equal("Start and Stop a Run", title.Text);

            WizardBase wizard = (WizardBase)UiHelper.Field(ui.StartForm, "RunWizard");
            // Help is hidden first, so the Visible check reflects this press of the wizard's help
            // button and not the earlier F1.
            UiHelper.Run(delegate { help.Visible = false; ui.ShowGuide(true); wizard.StartWizard(); UiHelper.Call(wizard, "cmdHelp_Action", null, EventArgs.Empty); });
            Assert.True(help.Visible);
            Assert.Equal("New Protocol Wizard", title.Text);
            UiHelper.Run(delegate { help.Visible = false; UiHelper.Call(wizard, "CloseWizard"); });

            // the Help button beside the tabs
            string[] titles = { "Results Display", "Tools" };
            TabSelector.Tabs[] tabs = { TabSelector.Tabs.Results, TabSelector.Tabs.Service };
            for (int i = 0; i < tabs.Length; i++)
            {
                // The delegate captures i; Run finishes before the loop goes on, so each call sees
                // the current index.
                UiHelper.Run(delegate { ui.ShowGuide(false); ui.ActivateTab(tabs[i]); });
                UiHelper.Touch((Control)UiHelper.Field(ui.TabSelector, "cmdHelp"));
                Assert.True(help.Visible);
                Assert.Equal(titles[i], title.Text);
                // Hidden again, so the next tab's check starts from a closed window.
                UiHelper.Run(delegate { help.Visible = false; });
            }
        }

        [Fact]
        public void ReadTabComposesSavesAndReopensAScript()
        {
            UIManager ui = ProgramHelper.Start();
            ReadTabPanel read = (ReadTabPanel)UiHelper.Field(ui.mainForm, "readTabPanel");
            ProtocolInfo factory = new ProtocolInfo();
            factory.Name = "Absorbance Protocol";
            factory.Category = ProtocolCat.Factory;
            // Starts from the factory absorbance protocol on the Read tab, a script of one step.
            UiHelper.Run(delegate { ui.ShowGuide(false); ui.ActivateTab(TabSelector.Tabs.Read); ui.OpenProtocol(factory); });

            foreach (string name in new string[] { "cmdShake", "cmdIncubate", "cmdDispense", "cmdUserPrompt", "cmdFluo" })
            {
                Control button = (Control)UiHelper.Field(read, name);
                // The y offset is measured from the button, so the touch lands at 150 in the
                // parent's coordinates whatever the button's Top. For example, a button with Top
                // 40 is touched 110 below its top.
                UiHelper.Touch(button, 100, 150 - button.Top);      // dropped on the Protocol Composer
            }
            // The opened absorbance step plus the five dropped steps gives 6.
            Assert.Equal(6, ui.ProtocolFiles.Script.Count);
            UiHelper.Run(delegate
            {
                // The steps follow the drop order after the absorbance step at index 0, so index 1
                // is the shake and index 5 the fluorescence step. They are changed in place on the
                // UI thread.
                Protocol[] steps = (Protocol[])ui.ProtocolFiles.Script.ToArray(typeof(Protocol));
                steps[1].ShakeTime = 120;
                steps[1].ShakeType = ShakeTypes.Linear;
                steps[1].ShakeIntensity = ShakeIntensities.High;
                steps[2].IncubateTime = 300;
                steps[2].IsHeatedIncubation = true;
                steps[2].IncubateTemp = 37.5f;
                steps[3].DispenseVolume = 60;
                steps[3].PumpIndex = 2;
                steps[4].PromptText = "Add the reagent";
                steps[5].FluoroFilter = FluorometerFP.UV;
                steps[5].Prefix = "";
                // Step 2 is made current before the redisplay, and the check after saving shows
                // that the index survives the save.
                ui.CurrentInfo.ProtocolIndex = 2;
                ui.DisplayCurrentProtocol();
            });

            Control header = (Control)UiHelper.Field(UiHelper.Field(read, "readHeader"), "cmdProtocol");
            // Touching the protocol header with unsaved changes asks Save Changes?; Yes then opens
            // the edit dialog where the script is named.
            UiHelper.Touch(header);
            Assert.Equal("Save Changes?", ui.Dialog.Message);
            UiHelper.Touch(UiHelper.Find<PlainButton>(ui.Dialog, "Yes"));
            UiHelper.Run(delegate { ui.EditDialog.EditText = "My Script"; });
            UiHelper.Touch(UiHelper.Find<PlainButton>(ui.EditDialog, "Save"));
            Assert.Equal(2, ui.CurrentInfo.ProtocolIndex);
            // After saving, the file pad is shown, ready to open a protocol.
            Assert.True(ui.FilePad.Visible);

            UiHelper.Run(delegate { ui.FilePad.ShowCurrentFile("My Script"); });
            // The pad's button with an empty label opens the selected file.
            UiHelper.Touch(UiHelper.Find<PlainButton>(ui.FilePad, ""));
            Assert.Equal("My Script", ui.CurrentInfo.Name);
            Protocol[] reopened = (Protocol[])ui.ProtocolFiles.Script.ToArray(typeof(Protocol));
            Assert.Equal(new OperationType[] { OperationType.Absorbance, OperationType.Shaking, OperationType.Incubation,
                OperationType.Dispense, OperationType.UserPrompt, OperationType.Fluorescence },
                Array.ConvertAll(reopened, delegate(Protocol p) { return p.Type; }));
            Assert.Equal(120, reopened[1].ShakeTime);
            Assert.Equal(ShakeTypes.Linear, reopened[1].ShakeType);
            Assert.Equal(ShakeIntensities.High, reopened[1].ShakeIntensity);
            Assert.Equal(300, reopened[2].IncubateTime);
            Assert.True(reopened[2].IsHeatedIncubation);
            Assert.Equal(37.5f, reopened[2].IncubateTemp);
            // Volume and pump index are compared as short values.
            Assert.Equal((short)60, reopened[3].DispenseVolume);
            Assert.Equal((short)2, reopened[3].PumpIndex);
            Assert.Equal("Add the reagent", reopened[4].PromptText);
            Assert.Equal(FluorometerFP.UV, reopened[5].FluoroFilter);

            ProtocolFilePad pad = ui.FilePad;
            UiHelper.Touch(header);
            Assert.True(pad.Visible);
            // Renaming goes through the pad's private renameDialog; afterwards the file exists
            // under the new name in the user folder.
            UiHelper.Touch((Control)UiHelper.Field(pad, "cmdRename"));
            EditDialog rename = (EditDialog)UiHelper.Field(pad, "renameDialog");
            UiHelper.Run(delegate { rename.EditText = "Our Script"; });
            UiHelper.Touch(UiHelper.Find<PlainButton>(rename, "OK"));
            string folder = ui.ProtocolFiles.GetProtocolDirectory(new ProtocolInfo()).FullName;
            Assert.True(File.Exists(Path.Combine(folder, "Our Script.csv")));
            UiHelper.Run(delegate { pad.ShowCurrentFile("Our Script"); });
            // Delete asks for confirmation in the private confirmDlg, and OK there removes the
            // file.
            UiHelper.Touch((Control)UiHelper.Field(pad, "cmdDelete"));
            UiHelper.Touch(UiHelper.Find<PlainButton>((Control)UiHelper.Field(pad, "confirmDlg"), "OK"));
            Assert.False(File.Exists(Path.Combine(folder, "Our Script.csv")));
            // The skin panel comes from the pad's private property getter, called on the UI
            // thread; its unlabelled button closes the pad.
            PlainButton ok = UiHelper.Find<PlainButton>((Control)UiHelper.Run(delegate { return UiHelper.Call(pad, "get_SkinPanel"); }), "");
            UiHelper.Touch(ok);
            Assert.False(pad.Visible);
        }

        [Fact]
        public void ResultFileHeaderReadsBackWithEmptyValuesAndKitNames()
        {
            // Only the shared start is needed here; the result is written and read back without
            // the UI.
            ProgramHelper.Start();
            Protocol result = new Protocol();
            result.Type = OperationType.Fluorescence;
            result.Label = "Fluo";
            result.FluoroFilter = FluorometerFP.Green;
            result.Prefix = "";
            result.WellMap = "C00000000000000000000000";
            // Two data points; the second, 5200.5, has a fraction, which the culture switch below
            // puts to the test.
            result.AddDataPoint(5000, 0, 0);
            result.AddDataPoint(5200.5f, 0, 0);
            // A fresh folder under the temp path for each run; the N format gives the Guid as 32
            // hex digits without hyphens.
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Results" + Guid.NewGuid().ToString("N")));
            Instrument.CurrentStatus.AddProtocol = false;

            Protocol read = new Protocol();
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");     // write and read where the decimal separator is a comma
            try
            {
                result.WriteDataFile(folder, "Fluo result");
                read.ReadDataFile(Path.Combine(folder.FullName, "Fluo result.csv"));
            }
            finally
            {
                // Restored in finally, so a failing write or read does not leave later tests on
                // the German culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("C00000000000000000000000", read.WellMap);
            Assert.Equal(FluorometerFP.Green, read.FluoroFilter);
            Assert.Equal(OperationType.Fluorescence, read.Type);
            // 5200.5 comes back whole, so writing and reading agreed on the comma separator.
            Assert.Equal(5200.5f, read.GetMapValueRead(0, 1));
        }
    }
}
