/*
 * Keeps the current script of protocols in memory and moves protocols and result data between it
 * and folders on disk or a USB flash drive. Protocol folders depend on category: factory ones sit
 * beside the calling assembly, user ones under a data path built from application settings. Local
 * data, archive and protocol folders are created on demand, and a failure shows a message box
 * instead of throwing. Flash folders throw when the drive root is absent. TestResultFileLimit
 * keeps the results list near maxDataFiles by moving one file to the archive.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

using log4net;

using UIControls;
using Beltetro.LLC.Client;

namespace Modulus
{
    /// <summary>
    /// The arguments are swapped in DateTime.Compare, so sorting with this comparer puts later
    /// dates first; both arguments must be boxed DateTime or the cast throws.
    /// </summary>
    public class DateComparer : IComparer
    {
        public int Compare(Object info1, Object info2)
        {
            return DateTime.Compare((DateTime)info2, (DateTime)info1);
        }
    }

    public class ProtocolFileManager
    {
        /// <summary>
        /// Result file count at or above which TestResultFileLimit moves a file to the archive.
        /// </summary>
        const int maxDataFiles = 50;
         
        public Protocol this[int index]
        {
            get {	return (Protocol) script[index];  }
            set {	script[index] = value;  }
        }

        public ArrayList Script
        {
            get { return script; }
            set {	script = value;}
        }

        
        /// <summary>
        /// Default protocol; the constructor adds it to the script, and GetProtocol returns it when
        /// the script is empty.
        /// </summary>
        private Protocol protocol = new Protocol();
        private ArrayList script = new ArrayList();

        /// <summary>
        /// Selects the file pattern GetFiles lists: *.csv when true, *.xml when false.
        /// </summary>
        public bool CSVformat = true;

        public ProtocolFileManager()
        {
            lock (script.SyncRoot)
            {
                script.Add(protocol);
            }
        }

        public Protocol GetProtocol(ProtocolInfo protocolInfo)
        {
            // With an empty script the index is not checked and the default protocol is returned.
            // Otherwise the index must lie in 0..Count-1; for example, 3 entries accept 0 to 2.
            if (script.Count > 0)
            {
                if (protocolInfo.ProtocolIndex < 0 ||
                    protocolInfo.ProtocolIndex > script.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("Invalid Script Index");
                }
            }
            
            if (script.Count > 0)
            {
                return (Protocol)script[protocolInfo.ProtocolIndex];
            }

            return protocol;
        }

        public void OpenProtocol(ProtocolInfo protocolInfo)
        {
            // Protocols are read at ProtocolIndex 0, 1, 2 and so on until ReadProtocolFile returns
            // false, so script order follows the index. After reading two protocols, ProtocolIndex
            // ends at 3, one past the failed read.
            DirectoryInfo directory = GetProtocolDirectory(protocolInfo);
            
            Script.Clear();
            protocolInfo.ProtocolIndex = 0;
            bool read = true;
            while (read)
            {
                Protocol protocol = new Protocol();
                read = protocol.ReadProtocolFile(directory, protocolInfo);
                if (read)
                {
                    Script.Add(protocol);
                }
                protocolInfo.ProtocolIndex++;
            }
        }


        public void SaveCurrentProtocol(ProtocolInfo protocolInfo)
        {
            DirectoryInfo directory = GetProtocolDirectory(protocolInfo);

            // The .csv file of this name is deleted before the loop writes every script entry.
            // Each protocol and the info are marked User category on the way.
            string csvPath = directory.FullName + Path.DirectorySeparatorChar + protocolInfo.Name + ".csv";
            File.Delete(csvPath);

            for (int i = 0; i < Script.Count; i++)
            {
                Protocol protocol = (Protocol) Script[i];
                protocolInfo.Category = ProtocolCat.User;
                protocol.Category = ProtocolCat.User;
                protocol.WriteProtocolFile(directory, protocolInfo, true);
            }
        }


        public DirectoryInfo GetProtocolDirectory(ProtocolInfo protocolInfo)
        {
            // If creation fails, a message box is shown and the DirectoryInfo is still returned,
            // so later file access in it can fail.
            DirectoryInfo directory = new DirectoryInfo(GetProtocolPath(protocolInfo));
            
            try
            {
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Protocol File Path. Unable to create: " + GetProtocolPath(protocolInfo),
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }

            return directory;
        }



        public void SaveData(Protocol resultsProtocol, string resultsFilename)
        {
            resultsProtocol.WriteDataFile(GetDataDirectory(), resultsFilename);
        }

        /// <summary>
        /// Works on the results file pad's date-sorted list. With 50 or more files, the last array
        /// entry is moved into the archive folder. Move errors are ignored, so true means the limit
        /// was reached, not that a file moved.
        /// </summary>
        public bool TestResultFileLimit()
        {
            UIManager ui = UIManager.Instance();
            FilePad resultspad = ui.ResultsFilePad;
            FileInfo[] files = resultspad.GetDateSortedFiles();
            
            if (files.Length >= maxDataFiles)
            {
                // move last data file into archive
                try
                {
                    string fileName = Path.Combine(GetArchiveDirectory().FullName, files[files.Length - 1].Name);
                    files[(files.Length - 1)].MoveTo(fileName);
                }
                catch
                {
                }

                return true;
            }

            return false;
        }

        public void SaveFlashData(Protocol resultsProtocol, string resultsFilename)
        {
            // Nothing is written when no flash drive is detected.
            if (FlashDrive.Detected)
            {
                resultsProtocol.WriteDataFile(GetFlashDataDirectory(), resultsFilename);
            }
        }

        public void SetDefaults(ProtocolInfo protocolInfo)
        {
            // Sets luminescence, then loads the factory file named Protocol into the UI's current
            // protocol.
            protocolInfo.OperationType = OperationType.Luminescence; 

            SetDefault(protocolInfo, UIManager.Instance().CurrentProtocol);
        }

        void SetDefault(ProtocolInfo protocolInfo, Protocol protocol)
        {
            // Category and name are written into the caller's ProtocolInfo, and read errors are
            // ignored.
            protocolInfo.Category = ProtocolCat.Factory;
            DirectoryInfo directory = GetProtocolDirectory(protocolInfo);

            protocolInfo.Name = "Protocol";
            try
            {
                protocol.ReadProtocolFile(directory, protocolInfo);
            }
            catch
            {
            }
		}

        string GetProtocolPath(ProtocolInfo protocolInfo)
        {
            string path;

            // Factory protocol files come from the program installation directory.
            if (protocolInfo.Category == ProtocolCat.Factory)
            {
                // CodeBase is a URI, so it is turned into a local path before its folder is taken.
                Uri uri = new Uri(Assembly.GetCallingAssembly().GetName().CodeBase);
                path = Path.GetDirectoryName(uri.LocalPath);
                path = Path.Combine(path, "Protocols");
            }
            else
            {
                path = Path.Combine(GetDataPath(), "Protocols");
            }

            return path;
        }

        public DirectoryInfo GetFlashDataDirectory()
        {
            return CheckUSBPath(Path.Combine("Promega", "Data"));
        }

        public DirectoryInfo GetFlashArchiveDirectory()
        {
            return CheckUSBPath(Path.Combine("Promega", "Data"));
        }

        /// <summary>
        /// The folder is created when the drive root exists; otherwise DirectoryNotFoundException
        /// is thrown.
        /// </summary>
        DirectoryInfo CheckUSBPath(string USBpath)
        {
            string path = Path.Combine(FlashDrive.Root, USBpath);

            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                DirectoryInfo USBdrive = new DirectoryInfo(FlashDrive.Root);
                if (USBdrive.Exists)
                {
                    directory.Create();
                }
                else
                {
                    throw new DirectoryNotFoundException("USB flash drive not found");
                }
            }

            return directory;
        }

        public DirectoryInfo GetDataDirectory()
        {
            // Same create-or-report handling as GetProtocolDirectory, applied to the results
            // folder.
            DirectoryInfo directory = new DirectoryInfo(GetResultPath());
            
            try
            {
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Data File Path. Unable to create: " + GetResultPath(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }

            return directory;
        }

        public DirectoryInfo GetArchiveDirectory()
        {
            DirectoryInfo directory = new DirectoryInfo(GetArchivePath());
            
            try
            {
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Archive File Path. Unable to create: " + GetArchivePath(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }

            return directory;
        }



        public FileInfo[] GetFiles(DirectoryInfo directory)
        {
            if (CSVformat)
            {
                return directory.GetFiles("*.csv");
            }
            else
                return directory.GetFiles("*.xml");
        }

        public FileInfo[] GetDataFiles()
        {
            return GetFiles(GetDataDirectory());
        }


        public FileInfo[] GetArchiveFiles()
        {
            return GetFiles(GetArchiveDirectory());
        }

        string GetDataPath()
        {
            
            string company = (string) Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Global", "Company", "Valvabex");
			string drive = "Hard Disk";
			// On Windows CE the data root is the name Hard Disk on its own; on other platforms it
			// is placed under ConfigSettings.ConfigPath.
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				drive = Path.Combine(Beltetro.LLC.Client.ConfigSettings.ConfigPath, drive);	// beside the program off Windows CE
			string product = (string)Beltetro.LLC.Client.ConfigSettings.Application.GetValue("Global", "Product", "Glomax Multi Plus Data");
            string dataPath = Path.Combine(drive, product);

            return dataPath;
        }
        
        
        /// <summary>
        /// The archive folder is nested under results, which is under the data path: data path,
        /// then Results, then Archive.
        /// </summary>
        public string GetResultPath()
        {
            return Path.Combine(GetDataPath(), "Results");
        }

        public string GetArchivePath()
        {
            return Path.Combine(GetResultPath(), "Archive");
        }
    }
}
