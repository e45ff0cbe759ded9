/*
 * Holds the results of one run in its own Protocol copy. CopyDataSet snapshots the sent protocol,
 * DataAvailableHandler appends each measured value from the instrument queue, and SaveFinalResult
 * writes the outcome to file and to flash. CopyDataSet must run before data arrives or a save is
 * attempted, because both dereference resultsProtocol, which stays null until then. When a save
 * fails with low disk space, it offers to remove an archive file and retries.
 */
using System;
using System.Data;
using Beltetro.LLC;
using Beltetro;
using System.IO;
using System.Collections;



namespace Modulus
{
	public class Results
	{
        #region Properties

        private Protocol resultsProtocol ;
        public Protocol ResultsProtocol
        {
            get { return resultsProtocol ; }     
        }
        public string Prefix
        {
            get { return resultsProtocol.Prefix ; }
            set { resultsProtocol.Prefix = value ;}
        }
        public  DateTime DateRead
        {
            get { return resultsProtocol.DateRead ; }
            set { resultsProtocol.DateRead = value ;}
        }
        public  string InstrumentSN
        {
            get { return resultsProtocol.InstrumentSN ; }
            set { resultsProtocol.InstrumentSN = value ;}
        }
        public  string FluoOpticalKitID
        {
            get { return resultsProtocol.FluoOpticalKitID ; }
            set { resultsProtocol.FluoOpticalKitID = value ;}
        }
        private  string filename  ;
        public  string Filename
        {
            get { return filename ; }
            set { filename = value ;}
        }

        #endregion

        #region Construction & Destruction methods


        #endregion

        #region Methods

        /// <summary>
        /// Stamps the read time and instrument serial on the source protocol before copying, so the
        /// copy carries them; plate rows and columns are set separately after SetDataSet.
        /// </summary>
        public void CopyDataSet ( Protocol protocolDataSet )
        {
            resultsProtocol = new Protocol ();
            protocolDataSet.DateRead = DateTime.Now ;
            protocolDataSet.InstrumentSN = "SN: " + Instrument.Config.Instrument.sn ;
            DataSet DS = protocolDataSet.CopyDataSet ;
            resultsProtocol.SetDataSet ( DS ) ;
            resultsProtocol.PlateColumns = protocolDataSet.PlateColumns ;
            resultsProtocol.PlateRows = protocolDataSet.PlateRows ;           
        }
        public Results()
        {       
            UIManager UI = UIManager.Instance();  
            // The subscription is made at construction, so each Results instance handles
            // UIManager's DataAvailable events from then on.
            UI.DataAvailable += new EventHandler(DataAvailableHandler);
        }

        public void SaveFinalResult ()
        {
            // Records the run error status in the results before saving.
            resultsProtocol.Result = Instrument.Status.RunError ;
            UIManager UI = UIManager.Instance();
            try
            {
                UI.ProtocolFiles.SaveData ( resultsProtocol, Instrument.Status.ResultsFilename  ) ;
                UI.ProtocolFiles.SaveFlashData(resultsProtocol, Instrument.Status.ResultsFilename);
             }
            catch (Exception e)
            {              
                // Low space is judged against the threshold 10485760 on GetFreeSpaceAvailable's
                // result; otherwise the exception is shown in an error dialog.
                if (Instrument.GetFreeSpaceAvailable ("Hard Disk") < 10485760L)
                { 
                    System.IO.FileInfo [] fileInfoAr = UI.ProtocolFiles.GetArchiveFiles() ;      
                    fileInfoAr = GetDateSortedFiles(fileInfoAr);
                   
                    DialogFrm dialogFrm = new DialogFrm ();
                    dialogFrm.Show ("Save Result", "There is not enough space to save results. Do you want to delete oldest file", -1, UIControls.DialogButtons.YesNo, null);

                    System.Windows.Forms.DialogResult dialogResult = dialogFrm.DialogResult ;
                    // Declining removes the results file only if it is empty, then abandons the
                    // save.
                    if ( dialogResult == System.Windows.Forms.DialogResult.No ) 
                    {
                        DeleteFile (Instrument.Status.ResultsFilename) ;
                        return ;
                    }
                    // Removes the last file of the sorted array, then calls itself to retry the
                    // whole save, including the space check.
                    if (fileInfoAr.Length > 0) fileInfoAr[fileInfoAr.Length - 1].Delete ();	// newest first
                    SaveFinalResult () ;
                }
                else
                {
                    UI.ErrorDialog("Results Save Error", string.Format("Could not save \"{0}\"", resultsProtocol.Label), e);
                }
            }
        }

        private void DataAvailableHandler(object sender, EventArgs e)
        {
            // Go and get the result for presentation : 
            UIManager UI = UIManager.Instance() ;
            System.Collections.Queue queue = Instrument.GetQueue() ;
            
            // Count is read once, so items queued during the loop wait for the next event.
            int cnt = queue.Count ;
            Beltetro.LLC.Structures.RESULT result;
            for (int i = 0; i < cnt; i++)
            {
                // Each Dequeue runs under the queue's SyncRoot lock, and the lock is released
                // before the value is processed.
                lock (queue.SyncRoot)
                {
                    result = (Beltetro.LLC.Structures.RESULT)queue.Dequeue () ;
                }
                // All relevant protocol parameters should have been set upon protocol is sent to instrument:
                resultsProtocol.AddDataPoint(DataLimits(result.r), 0, 0);
            }
        }

        private void DeleteFile (string fileName)
        {
            try
            {
                ProtocolFileManager ProtocolFiles = new ProtocolFileManager() ;
                // The path is the result folder plus fileName with a .csv extension.
                string filePath = Path.Combine(ProtocolFiles.GetResultPath(), fileName + ".csv");
                FileInfo fileInfo = new FileInfo(filePath);
                // Only an empty file is deleted. Any exception is swallowed, such as
                // FileInfo.Length throwing when the file is missing.
                if (fileInfo.Length == 0) File.Delete(filePath);
            }
            catch { }
        }

        public  FileInfo[] GetDateSortedFiles(FileInfo[] dataFiles)
        {
            // Create array to be sorted containing the datastamp of the files:
            DateTime[] timeArr = new DateTime[dataFiles.Length];
            for (int i = 0; i < dataFiles.Length; i++)
            {
                timeArr[i] = dataFiles[i].CreationTime;
            }

            // Sort the array, and also sort the filearray after the array of date-stamps:
            Array.Sort(timeArr, dataFiles, new DateComparer());

            return dataFiles;
        }

        // Values used for kinetics need to be confined to the values interpreted by instrument:
        private float DataLimits(float data)
        {
            float result = data;
            // Luminescence values below 1 become 1, for example 0 becomes 1. With kinetics, values
            // above 50000000 are capped, so 60000000 becomes 50000000. Other operation types pass
            // through unchanged.
            if (resultsProtocol.Type == OperationType.Luminescence)
            {
                result = Math.Max ( 1f, result);
                if (resultsProtocol.Kinetics)
                    result = Math.Min(50000000, result);
            }
            return result;
        }
        #endregion
    }
}
