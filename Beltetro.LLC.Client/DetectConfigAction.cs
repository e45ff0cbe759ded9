/*
 * Reads the controller, instrument and plate-position parameters and the non-volatile dictionary
 * from the instrument into a new InstrumentConfig, logs the firmware details, copies the values
 * into the "NVRam" settings section, and then asks which head is attached at each of the three
 * head indices. When the "FWUpdated" setting is true, Execute first pushes the saved "NVRam"
 * values back to the instrument through WriteParametersToNVRAM and then clears the flag, so the
 * read that follows sees the restored values. BackupNVRAMParameters and WriteParametersToNVRAM use
 * the same key names, so the backup saved on one run is the source for a restore on a later run.
 */
using System;
using log4net;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Callers read the result through Config after the action has run.
	/// </summary>
	internal class DetectConfigAction : LLCAction
	{
        #region Member Variables

        /// <summary>
        /// Null until Execute runs; every Execute replaces it with a new InstrumentConfig.
        /// </summary>
        private InstrumentConfig config;

        #endregion

        #region Public Properties

        public InstrumentConfig Config
        {
            get { return config; }
        }
        #endregion

        #region Protected Functions
        /// <summary>
		/// Do the work.
		/// </summary>
        protected override void Execute()
        {
            // info on the reader
            config = new InstrumentConfig();
            // One slot per head index 0–2 polled below; a slot stays null when the instrument
            // reports no head or "NONE" at that index.
            config.HeadTypes = new string[3];

            // The default of false means that when the setting is missing, the restore is skipped.
            // The flag is cleared and saved only after WriteParametersToNVRAM returns, so the next
            // run does not restore again.
            if ((bool)ConfigSettings.Application.GetValue("NVRam", "FWUpdated", false))
            {
                WriteParametersToNVRAM();
                ConfigSettings.Application.SetValue("NVRam", "FWUpdated", false);
                ConfigSettings.Application.Save();
            }
            // Runs after the optional restore, so the values read here and backed up below are the
            // ones the instrument holds afterwards.
            ReadInstrumentParameters();


            // update the config
            ILog logger = LogManager.GetLogger(typeof(InstrumentClient));
            // The check skips building the long log strings when info logging is off.
            if (logger.IsInfoEnabled)
            {
                logger.Info("FW rev:" + config.Controller.fw_rev + "; FW ID: " + config.Controller.fw_id + "; FPGA rev: " +
                    config.Controller.fp_rev + "; FPGA ID: " + config.Controller.fp_id + "; NVRAM rev: " + config.Controller.nv_rev 
                    + "; LLC mode: " + config.Controller.mode);
                logger.Info("; Instrument SN: " + config.Instrument.sn + "; Instrument PN: " + config.Instrument.pn 
                    + "; Instrument Injector Configuration: " + config.Instrument.pump);
            }
		    // Runs after ReadInstrumentParameters because it copies the fields that the read just
		    // filled.
		    BackupNVRAMParameters();

            // any heads attached
            for (short hix = 0; hix < 3; hix++)
            {
                // A fresh INSTRUM for each index; its hix is sent as a command to select the index
                // before the head field is queried.
                Structures.INSTRUM head = new Beltetro.LLC.Structures.INSTRUM();
                head.hix = hix;
                CheckStatus(presentationClient.Command(head, "hix"));
                // Repeats the head query every 100 ms while CheckStatus returns a positive value;
                // the loop has no retry limit.
                while (CheckStatus(presentationClient.Query(head, "head")) > 0) 
                { 
                    System.Threading.Thread.Sleep(100); 
                }

                if (head.head != null && head.head != "NONE" && hix < config.HeadTypes.Length)
                {
                    config.HeadTypes[hix] = head.head;
                }
            }
            // Taken from the data-link loader object rather than by a query to the instrument.
            config.LoaderVersion = presentationClient.SessionClient.TransportClient.DataLink.Loader.LoaderVersion;

        }

        /// <summary>
        /// Each Query fills only the named fields of its structure, and each status goes through
        /// CheckStatus. The dictionary is read separately through llcClient.
        /// </summary>
        private void ReadInstrumentParameters()
        {
            CheckStatus( presentationClient.Query( config.Controller, new string[] { "pn", "sn", "fp_id", "fp_rev", "fw_id", "fw_rev", "nv_rev", "mode" } ) );
            CheckStatus( presentationClient.Query( config.Instrument, new string[] { "pn", "sn", "pump" } ) );

            CheckStatus( presentationClient.Query( config.plateMove, new string[] { "code", "col", "row", "vx", "vy" } ) );
            CheckStatus(presentationClient.Query(config.plateRef, new string[] { "col", "row", "ca", "ra", "cf", "rf", "cl", "rl" }));

            config.NVDValue = llcClient.ReadNonVolatileDictionary();
        }

        /// <summary>
        /// Saves only part of what was queried: plateMove code, col and row, and Instrument pump,
        /// are not saved. The firmware and FPGA values are saved but are never restored.
        /// </summary>
        private void BackupNVRAMParameters()
        {
            ConfigSettings.Application.SetValue("NVRam", "LLC_mode", config.Controller.mode);
            ConfigSettings.Application.SetValue("NVRam", "LLC_fp_id", config.Controller.fp_id);
            ConfigSettings.Application.SetValue("NVRam", "LLC_fp_rev", config.Controller.fp_rev);
            ConfigSettings.Application.SetValue("NVRam", "LLC_fw_id", config.Controller.fw_id);
            ConfigSettings.Application.SetValue("NVRam", "LLC_fw_rev", config.Controller.fw_rev);
            ConfigSettings.Application.SetValue("NVRam", "LLC_nv_rev", config.Controller.nv_rev);
            ConfigSettings.Application.SetValue("NVRam", "INSTRUM_pn", config.Instrument.pn);
            ConfigSettings.Application.SetValue("NVRam", "INSTRUM_sn", config.Instrument.sn);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_col", config.plateRef.col);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_row", config.plateRef.row);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_ca", config.plateRef.ca);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_ra", config.plateRef.ra);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_cf", config.plateRef.cf);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_rf", config.plateRef.rf);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_cl", config.plateRef.cl);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_REF_rl", config.plateRef.rl);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_MOVE_vx", config.plateMove.vx);
            ConfigSettings.Application.SetValue("NVRam", "PLATE_MOVE_vy", config.plateMove.vy);
            ConfigSettings.Application.SetValue("NVRam", "NVDValue", config.NVDValue);
            ConfigSettings.Application.Save();
	}

        private void WriteParametersToNVRAM()
        {
            // A NullReferenceException anywhere in this block ends the restore early without an
            // error, leaving later commands unsent, and Execute still clears the FWUpdated flag.
            try
            {
                // Each cast expects the stored value to have the same type that
                // BackupNVRAMParameters wrote under that key.
                config.Instrument.pn = (string)ConfigSettings.Application.GetValue("NVRam", "INSTRUM_pn", typeof(string));
                config.Instrument.sn = (string)ConfigSettings.Application.GetValue("NVRam", "INSTRUM_sn", typeof(string));
                config.plateRef.col = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_col", typeof(int));
                config.plateRef.row = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_row", typeof(int));
                config.plateRef.ca = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_ca", typeof(int));
                config.plateRef.ra = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_ra", typeof(int));
                config.plateRef.cf = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_cf", typeof(int));
                config.plateRef.rf = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_rf", typeof(int));
                config.plateRef.cl = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_cl", typeof(int));
                config.plateRef.rl = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_REF_rl", typeof(int));
                config.plateMove.vx = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_MOVE_vx", typeof(int));
                config.plateMove.vy = (int)ConfigSettings.Application.GetValue("NVRam", "PLATE_MOVE_vy", typeof(int));
                config.Controller.mode = (short)ConfigSettings.Application.GetValue("NVRam", "LLC_mode", typeof(short));

                config.NVDValue = (string)ConfigSettings.Application.GetValue("NVRam", "NVDValue", typeof(string));

                //Enter NVRAM edit mode
                config.Controller.nv = -1;
                // Only the nv field is sent, before any parameter is written.
                CheckStatus(presentationClient.Command(config.Controller, "nv"));

                // sync up the llc state machines by cycling link layer connection
                ((LLCClient)this.InstrumentClient).DisconnectAndConnect();

                // Commit the changes to nv ram
                config.Controller.nv = 1;
                CheckStatus(presentationClient.Command(config.Instrument, "pn", "sn"));
                CheckStatus(presentationClient.Command(config.plateRef, "col", "row", "ca", "ra", "cf", "rf", "cl", "rl"));
                CheckStatus(presentationClient.Command(config.plateMove, "vx", "vy"));
                // nv, set to 1 above, is sent last together with mode, after the instrument and
                // plate fields, so every value is already written when the commit value arrives.
                // The dictionary is written after this commit.
                CheckStatus(presentationClient.Command(config.Controller, "mode", "nv"));
                llcClient.WriteNonVolatileDictionary(config.NVDValue);
            }
            catch (NullReferenceException)
            {
            }
        }
        #endregion
    }
}
