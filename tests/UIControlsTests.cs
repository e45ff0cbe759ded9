using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using UIControls;
using Xunit;

namespace Modulus.Tests
{
    public class UIControlsTests
    {
        private static Control SkinOf(EditPad pad)
        {
            return (Control)UiHelper.Run(delegate { return UiHelper.Call(pad, "get_SkinPanel"); });
        }

        private static void TouchKey(Control skin, int column, int line, int width, int height, int left, int top)
        {
            UiHelper.Touch(skin, left + column * width + width / 2, top + line * height + height / 2);
        }

        [Fact]
        public void NumPadAndKeyPadTypeIntoSettings()
        {
            NumPad numPad = null;
            NumberSettingControl number = null;
            SettingControl.LimitsEventArgs limits = null;
            UiHelper.Run(delegate
            {
                numPad = new NumPad();
                numPad.SetParent(UiHelper.Host);
                number = new NumberSettingControl(numPad, new Point(10, 10), "Integ.", "sec");
                number.MinValue = 0.1f;
                number.MaxValue = 10;
                number.StepValue = 0.1f;
                number.EditedAction += delegate(object s, SettingControl.LimitsEventArgs le) { limits = le; };
                UiHelper.Host.Controls.Add(number);
            });
            UiHelper.Touch(number);
            Assert.True(UiHelper.Run(delegate { return numPad.Visible; }));
            Control skin = SkinOf(numPad);
            TouchKey(skin, 0, 2, 55, 49, 7, 11);    // 1
            TouchKey(skin, 1, 3, 55, 49, 7, 11);    // .
            TouchKey(skin, 1, 1, 55, 49, 7, 11);    // 5
            UiHelper.Touch(UiHelper.Find<PlainButton>(skin, ""));      // OK
            Assert.Equal(1.5f, number.CurrentValue);
            Assert.False(limits.OutOfLimits);

            UiHelper.Touch(number);
            TouchKey(skin, 1, 2, 55, 49, 7, 11);    // 2
            TouchKey(skin, 1, 0, 55, 49, 7, 11);    // 8
            UiHelper.Touch(UiHelper.Find<PlainButton>(skin, ""));
            Assert.True(limits.OutOfLimits);
            Assert.Equal(28f, limits.EditValue);
            Assert.Equal(10f, number.CurrentValue);

            EditDialog dialog = null;
            KeyPad keyPad = null;
            UiHelper.Run(delegate
            {
                dialog = new EditDialog();
                dialog.SetParent(UiHelper.Host);
                dialog.EditText = "Old";
                dialog.Show("Rename Protocol", "", DialogButtons.OKCancel, null);
                dialog.Editing = true;
                keyPad = (KeyPad)UiHelper.Field(dialog, "keyPad");
            });
            Assert.True(UiHelper.Run(delegate { return keyPad.Visible; }));
            skin = SkinOf(keyPad);
            TouchKey(skin, 0, 3, 50, 48, 7, 11);    // caps
            TouchKey(skin, 0, 2, 50, 48, 7, 11);    // A
            TouchKey(skin, 0, 3, 50, 48, 7, 11);    // caps off
            TouchKey(skin, 5, 3, 50, 48, 7, 11);    // b
            TouchKey(skin, 10, 1, 50, 48, 7, 11);   // -
            TouchKey(skin, 0, 0, 50, 48, 7, 11);    // 1
            TouchKey(skin, 8, 3, 50, 48, 7, 11);    // .
            TouchKey(skin, 9, 2, 50, 48, 7, 11);    // ,
            TouchKey(skin, 9, 3, 50, 48, 7, 11);    // space
            TouchKey(skin, 2, 1, 50, 48, 7, 11);    // e
            TouchKey(skin, 10, 0, 50, 48, 7, 11);   // back
            Assert.Equal("Ab-1., ", dialog.EditText);
            TouchKey(skin, 10, 2, 50, 48, 7, 11);   // return closes the pad
            Assert.False(UiHelper.Run(delegate { return keyPad.Visible; }));
        }

        [Fact]
        public void DialogReportsThePressedButton()
        {
            string[][] layouts = {
                new string[] { "OK", "OK" }, new string[] { "OKCancel", "Cancel" }, new string[] { "Cancel", "Cancel" },
                new string[] { "YesNo", "No" }, new string[] { "YesNoCancel", "Yes" },
                new string[] { "Close", "Close" }, new string[] { "Single", "Cancel" } };
            DialogResult[] expected = { DialogResult.OK, DialogResult.Cancel, DialogResult.Cancel, DialogResult.No,
                DialogResult.Yes, DialogResult.Cancel, DialogResult.Cancel };
            for (int i = 0; i < layouts.Length; i++)
            {
                Dialog dialog = null;
                int closed = 0;
                DialogButtons buttons = (DialogButtons)Enum.Parse(typeof(DialogButtons), layouts[i][0]);
                UiHelper.Run(delegate
                {
                    dialog = new Dialog("DialogLarge.png");
                    dialog.SetParent(UiHelper.Host);
                    dialog.Show("Title", "Message", buttons, delegate { closed++; });
                });
                UiHelper.Touch(UiHelper.Find<PlainButton>(dialog, layouts[i][1]));
                Assert.Equal(expected[i], dialog.DialogResult);
                Assert.Equal(1, closed);
                Assert.False(dialog.Visible);
            }
            foreach (DialogButtons none in new DialogButtons[] { DialogButtons.None, DialogButtons.UserMessage })
            {
                Dialog dialog = UiHelper.Run(delegate
                {
                    Dialog d = new Dialog();
                    d.SetParent(UiHelper.Host);
                    d.Show("Wait", "Working", none, null);
                    return d;
                });
                Assert.Single(dialog.Controls);     // the message only
            }

            UiHelper.Run(delegate
            {
                ErrorDialog error = new ErrorDialog();
                error.SetParent(UiHelper.Host);
                error.Show("Error", "Something failed", new InvalidOperationException("detail"));
                Assert.True(error.Visible);
                ProgressDialog progress = new ProgressDialog();
                progress.SetParent(UiHelper.Host);
                progress.Show("Update", "In progress", DialogButtons.Close, null);
                progress.progressBar.Value = 50;
                Assert.True(progress.Visible);
                SerialNoPad serials = new SerialNoPad();
                serials.SetParent(UiHelper.Host);
                serials.ShowPad();
                Assert.True(serials.Visible);
                DateTimeDialog dateTime = new DateTimeDialog();
                dateTime.SetParent(UiHelper.Host);
                dateTime.Show(null);
                Assert.True(dateTime.Visible);
                error.ForceClose();
                progress.ForceClose();
                serials.Close();
                dateTime.ForceClose();
            });
        }

        private static int ChooseRadio(RadioBtnPad pad, int index)
        {
            int edited = 0;
            SettingControl setting = UiHelper.Run(delegate
            {
                pad.SetParent(UiHelper.Host);
                SettingControl s = new SettingControl(pad, new Point(200, 10), "", "", "MediumEnumNormal.png", "MediumEnumDown.png");
                s.EditedAction += delegate { edited++; };
                UiHelper.Host.Controls.Add(s);
                return s;
            });
            UiHelper.Touch(setting);
            ArrayList radios = (ArrayList)UiHelper.Field(pad, "radioBtns");
            UiHelper.Touch((Control)radios[index], 10, 10);
            UiHelper.Touch(UiHelper.Find<PlainButton>(SkinOf(pad), ""));
            Assert.Equal(1, edited);
            Assert.False(pad.Visible);
            return pad.ActiveIndex;
        }

        [Fact]
        public void PadsReturnTheChosenValue()
        {
            EnumPad enumPad = null;
            EnumSettingControl wavelength = null;
            UiHelper.Run(delegate
            {
                enumPad = new EnumPad();
                enumPad.SetParent(UiHelper.Host);
                wavelength = new EnumSettingControl(enumPad, new Point(240, 100), "Wavelength", "nm");
                wavelength.ValueArray = new string[] { "450", "560", "600", "750" };
                wavelength.CurrentValueIndex = 0;
                UiHelper.Host.Controls.Add(wavelength);
            });
            UiHelper.Touch(wavelength);
            UiHelper.Touch(UiHelper.Find<TouchButton>(SkinOf(enumPad), "600"));
            Assert.Equal("600", wavelength.CurrentValue);
            Assert.False(enumPad.Visible);

            FilterPad filterPad = UiHelper.Run(delegate { return new FilterPad(); });
            Assert.Equal(2, ChooseRadio(filterPad, 2));
            Assert.Equal("Green  (525 / 580-640)", filterPad.SelectedText());
            PlateFormatSelectionPad formatPad = UiHelper.Run(delegate { return new PlateFormatSelectionPad(); });
            Assert.Equal(5, ChooseRadio(formatPad, 5));
            Assert.Equal("384 Well", formatPad.SelectedText());
            ShakingTypePad typePad = UiHelper.Run(delegate { return new ShakingTypePad(); });
            Assert.Equal(1, ChooseRadio(typePad, 1));
            Assert.Equal("Orbital", typePad.SelectedText());
            ShakingIntensityPad intensityPad = UiHelper.Run(delegate { return new ShakingIntensityPad(); });
            Assert.Equal(2, ChooseRadio(intensityPad, 2));
            Assert.Equal("High", intensityPad.SelectedText());

            PlatePad platePad = null;
            SettingControl plateSetting = null;
            UiHelper.Run(delegate
            {
                platePad = new PlatePad();
                platePad.SetParent(UiHelper.Host);
                platePad.WellMap = "000000000000000000000000";
                plateSetting = new SettingControl(platePad, new Point(10, 2), "", "", "PlateBtnNormal.png", "PlateBtnDown.png");
                UiHelper.Host.Controls.Add(plateSetting);
            });
            UiHelper.Touch(plateSetting);
            Control plate = (Control)UiHelper.Field(platePad, "selectionPlate");
            UiHelper.Touch(plate, 38 + 19, 37 + 18);          // well A1
            UiHelper.Touch(plate, 19, 2 * 37 + 18);           // row B
            UiHelper.Touch(plate, 12 * 38 + 19, 18);          // column 12
            Assert.Equal("801FFF001001001001001001", platePad.WellMap);
            UiHelper.Touch(plate, 19, 18);                    // the corner: all wells
            Assert.Equal("FFFFFFFFFFFFFFFFFFFFFFFF", platePad.WellMap);
            UiHelper.Touch(UiHelper.Find<PlainButton>(SkinOf(platePad), ""));
            Assert.False(platePad.Visible);
        }

        [Fact]
        public void FilePadsListRenameAndDelete()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FilePads" + Guid.NewGuid().ToString("N")));
            string[] names = { "Beta", "Alpha", "Gamma" };
            for (int i = 0; i < names.Length; i++)
            {
                string path = Path.Combine(folder.FullName, names[i] + ".csv");
                File.WriteAllText(path, "Protocol," + names[i] + "\r\nReaderType,," + i + "\r\n");
                File.SetLastWriteTime(path, DateTime.Now.AddMinutes(i));
            }

            ResultsFilePad results = null;
            UiHelper.Run(delegate
            {
                results = new ResultsFilePad();
                results.SetParent(UiHelper.Host);
                results.Directory = folder;
                results.CreateFileList(-1);
            });
            ScrollListBox resultList = (ScrollListBox)UiHelper.Field(results, "fileListBox");
            Assert.Equal(new object[] { "Gamma", "Alpha", "Beta" }, resultList.ItemsList.ToArray());

            ProtocolFilePad protocols = null;
            UiHelper.Run(delegate
            {
                protocols = new ProtocolFilePad();
                protocols.SetParent(UiHelper.Host);
                protocols.UserDirectory = folder;
                protocols.FactoryDirectory = folder;
                protocols.ShowWithoutSetting(-1);
            });
            ScrollListBox list = (ScrollListBox)UiHelper.Field(protocols, "fileListBox");
            Assert.Equal(new object[] { "Alpha", "Beta", "Gamma" }, list.ItemsList.ToArray());
            UiHelper.Run(delegate { protocols.ShowWithoutSetting(2); });
            Assert.Equal(new object[] { "Gamma" }, list.ItemsList.ToArray());

            UiHelper.Run(delegate { protocols.ShowWithoutSetting(-1); protocols.ShowCurrentFile("Beta"); });
            UiHelper.Touch(UiHelper.Run(delegate { return (Control)UiHelper.Field(protocols, "cmdRename"); }));
            EditDialog rename = (EditDialog)UiHelper.Field(protocols, "renameDialog");
            UiHelper.Run(delegate { rename.EditText = "Delta"; });
            UiHelper.Touch(UiHelper.Find<PlainButton>(rename, "OK"));
            Assert.True(File.Exists(Path.Combine(folder.FullName, "Delta.csv")));
            Assert.False(File.Exists(Path.Combine(folder.FullName, "Beta.csv")));
            Assert.Equal(new object[] { "Alpha", "Delta", "Gamma" }, list.ItemsList.ToArray());

            UiHelper.Run(delegate { protocols.ShowCurrentFile("Alpha"); });
            UiHelper.Touch(UiHelper.Run(delegate { return (Control)UiHelper.Field(protocols, "cmdDelete"); }));
            Dialog confirm = (Dialog)UiHelper.Field(protocols, "confirmDlg");
            Assert.Contains("'Alpha'", confirm.Message);
            UiHelper.Touch(UiHelper.Find<PlainButton>(confirm, "OK"));
            Assert.False(File.Exists(Path.Combine(folder.FullName, "Alpha.csv")));
            Assert.Equal(new object[] { "Delta", "Gamma" }, list.ItemsList.ToArray());
            UiHelper.Run(delegate { protocols.Close(); });
        }

        [Fact]
        public void SoundsPlayAndSoundsOffSilences()
        {
            ICollection queue = (ICollection)typeof(Sounds).GetField("soundQueue", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Sounds sounds = new Sounds();
            Sounds.SoundsOff = true;
            sounds.Action();
            Thread.Sleep(300);
            Assert.Equal(3, queue.Count);
            Sounds.SoundsOff = false;
            sounds.Hit();
            sounds.Miss();
            sounds.Warning();
            for (int i = 0; i < 50 && queue.Count > 0; i++)
                Thread.Sleep(100);
            Assert.Empty(queue);
        }
    }
}
