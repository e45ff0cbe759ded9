/*
 * Checks the installer side of the program. SetupFileWriter and SetupFileReader must round-trip
 * named entries, and a changed byte near the end of the file must make the last EndRead throw. The
 * SetupCE form run off Windows CE shows its instructions and version and exits when the box
 * closes. It must also unpack the program files byte for byte and the packed protocols into an
 * image folder, and keep its icon when its exe stands alone. The last test checks the version
 * resource of the VersionInfo assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SetupFileBuilder;
using Xunit;

namespace Modulus.Tests
{
    public class SetupCETests
    {
        [Fact]
        public void SetupFileRoundTripAndChecksum()
        {
            MemoryStream stream = new MemoryStream();
            SetupFileWriter writer = new SetupFileWriter(stream);
            string[] names = { "Protocols\\A.csv", "Protocols\\B.csv", "gen_hlp.txt" };
            foreach (string name in names)
            {
                byte[] data = Encoding.ASCII.GetBytes("data of " + name);
                // Each entry is written as BeginWrite with its name and length, the data, then
                // EndWrite; the reader below follows the same three-step order.
                writer.BeginWrite(name, data.Length);
                writer.WriteData(data, 0, data.Length);
                writer.EndWrite();
            }
            byte[] file = stream.ToArray();

            SetupFileReader reader = new SetupFileReader(new MemoryStream(file));
            string entry;
            int length;
            int count = 0;
            // BeginRead returns false once no entries remain, which ends the loop after the three
            // written entries.
            while (reader.BeginRead(out entry, out length))
            {
                byte[] buffer = new byte[length];
                Assert.Equal(length, reader.ReadData(buffer, 0, buffer.Length));
                reader.EndRead();
                Assert.Equal(names[count], entry);
                Assert.Equal("data of " + entry, Encoding.ASCII.GetString(buffer));
                count++;
            }
            Assert.Equal(names.Length, count);

            // XOR with 0x55 changes that byte whatever its value; it lies in the last part of the
            // file, so the first two entries still read without error.
            file[file.Length - 8] ^= 0x55;
            reader = new SetupFileReader(new MemoryStream(file));
            for (int i = 0; i < names.Length - 1; i++)
            {
                reader.BeginRead(out entry, out length);
                reader.ReadData(new byte[length], 0, length);
                reader.EndRead();
            }
            reader.BeginRead(out entry, out length);
            reader.ReadData(new byte[length], 0, length);
            // Only the final entry's EndRead notices the change and throws FormatException.
            Assert.Throws<FormatException>(() => reader.EndRead());
        }

        [Fact]
        public void InstallerOffWindowsCEShowsInstructionsAndExits()
        {
            // Main is private and static, so it is found through reflection and invoked with an
            // empty argument array.
            MethodInfo main = typeof(ModulusIISetupCE.SetupForm).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            ManualResetEvent exited = new ManualResetEvent(false);
            // Run through Begin because Main blocks while its message box is open; exited is set
            // once Main returns.
            UiHelper.Begin(delegate { main.Invoke(null, new object[] { new string[0] }); exited.Set(); });
            Form box = UiHelper.WaitForForm(delegate(Form f) { return f.Text == "Glomax Multi Plus Embedded Software"; });
            string text = UiHelper.FieldText(box, "thumb drive");
            Assert.Contains("copy this file to a USB", text);
            Assert.Contains("Version:\t2.2.0 (Rev 3325)", text);
            UiHelper.Run(box.Close);
            // Closing the box must end Main within five seconds.
            Assert.True(exited.WaitOne(5000));
        }

        [Fact]
        public void InstallerCarriesTheProgramAndUnpacksItsProtocols()
        {
            string program = AppDomain.CurrentDomain.BaseDirectory;     // the program beside the tests
            string image = Path.Combine(Path.GetTempPath(), "Image 1");
            // A leftover image folder is removed so the comparisons below see only what this
            // install writes.
            if (Directory.Exists(image))
                Directory.Delete(image, true);
            UiHelper.Run(delegate
            {
                using (ModulusIISetupCE.SetupForm setup = new ModulusIISetupCE.SetupForm(new string[0]))
                {
                    // Returns the names of the resource files to carry; the protocols travel
                    // packed together as Protocols.setup.
                    string[] files = (string[])UiHelper.Call(setup, "PrepareResourceFiles", "SourceFiles");
                    Assert.Contains("Protocols.setup", files);
                    UiHelper.Call(setup, "InstallResourceFiles", image, "SourceFiles", files);
                }
            });
            // Each program file in the image must match the file beside the tests byte for byte.
            foreach (string file in new string[] { "Glomax Multi Plus CE.exe", "VersionInfo.dll", "UIControls.dll", "Beltetro.LLC.Client.dll", "log4net.dll", "gen_hlp.txt" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(program, file)), File.ReadAllBytes(Path.Combine(image, file)));
            string[] protocols = Directory.GetFiles(Path.Combine(program, "Protocols"));
            // Four protocol files beside the program, each of which must come out of the packed
            // file with the same text.
            Assert.Equal(4, protocols.Length);
            foreach (string protocol in protocols)     // unpacked by SetupFileReader to Protocols\<name> (a folder on Windows CE)
                Assert.Equal(File.ReadAllText(protocol), File.ReadAllText(Path.Combine(image, "Protocols\\" + Path.GetFileName(protocol))));

            string alone = Path.Combine(Path.GetTempPath(), "SetupCE alone");     // on the stick the installer is its exe alone
            Directory.CreateDirectory(alone);
            string exe = Path.Combine(alone, "ModulusIISetupCE.exe");
            // Copied alone into its own folder so loading its resources cannot rely on the
            // assemblies beside the tests.
            File.Copy(Path.Combine(program, "ModulusIISetupCE.exe"), exe, true);
            // The form's resources must still yield the install icon as a Bitmap when the exe is
            // loaded from that folder.
            using (Stream stream = Assembly.LoadFile(exe).GetManifestResourceStream("ModulusIISetupCE.SetupForm.resources"))
            using (System.Resources.ResourceReader icon = new System.Resources.ResourceReader(stream))
                Assert.IsType<System.Drawing.Bitmap>(new System.Resources.ResourceSet(icon).GetObject("installIcon.Image"));
        }

        [Fact]
        public void VersionInfoCarriesTheVersion()
        {
            string path = typeof(VersionInfo).Assembly.Location;
            // Reads the Win32 version resource of the file on disk rather than the assembly
            // attributes.
            System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            Assert.Equal("2.2.0.3325", info.FileVersion);
            Assert.Equal("2.2.0 (Rev 3325)", info.Comments);
        }
    }
}
