/*
 * Keeps application settings in an XML file loaded into a DataSet. Each table is a section, and
 * each column of that table's single row is one setting. Application builds one shared instance
 * for ConfigSettings.xml in ConfigPath. Callers Load, then read and write with GetValue and
 * SetValue, then Save. Load and Save share the recorded write time, so an unchanged file is not
 * read again. Values are stored as strings and converted on the way out, and I/O and lookup
 * failures are swallowed.
 */
using System;
using System.Data;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Beltetro.LLC.Client
{
	/// <summary>
	/// Summary description for ConfigSettings.
	/// </summary>
	public class ConfigSettings : IDisposable
	{
		#region Data Members
		
        private static ConfigSettings appSettings;      // singleton
		private FileInfo fileInfo;
        /// <summary>
        /// Write time of the file as last loaded or saved. MinValue makes the first Load read any
        /// existing file.
        /// </summary>
        private DateTime updateTime = DateTime.MinValue;
        private DataSet dataSet = new DataSet("ConfigSettings");
        
        #endregion
        
		#region Constructor/Destructor
        
		public ConfigSettings( string filePath )
		{
			this.fileInfo = new FileInfo(filePath);
		}
		
		#endregion
		
        #region Management
		
        public static string ConfigPath
        {
            get 
            {
                string path;

                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    path = @"Hard Disk\Modulus Microplate";   // Default WinCE path.
                }
                else
                {
                    Uri uri = new Uri(Assembly.GetCallingAssembly().GetName().CodeBase);

                    path = Path.GetDirectoryName(uri.LocalPath);
                }
                
                return path;
            }
        }

		public static ConfigSettings Application
		{
			get
			{
				if (appSettings == null)
				{
					string filePath = Path.Combine(ConfigPath, @"ConfigSettings.xml");

					appSettings = new ConfigSettings(filePath);
				}
				return appSettings;
			}
		}

		public static ConfigSettings CurrentUser
		{
			get
			{
				throw new NotSupportedException();
			}
		}

        public void Load()
        {
            this.Load(false);
        }
        
		/// <summary>
		/// If the file does not exist, the DataSet keeps its current values.
		/// </summary>
		public void Load(bool forceLoad)
		{
            try
            {
                if (File.Exists(this.fileInfo.FullName))
                {
                    // FileInfo caches its attributes, so without Refresh a later edit to the file
                    // would not be seen.
                    this.fileInfo.Refresh();

                    DateTime writeTime = this.fileInfo.LastWriteTime;

                    if (writeTime > this.updateTime || forceLoad)
                    {
                        // Clear removes rows but keeps tables and columns; ReadXml then refills
                        // them from the file.
                        this.dataSet.Clear();
                        this.dataSet.ReadXml(this.fileInfo.FullName);
                        // Marks the loaded rows unchanged, so Save(false) does not rewrite a file
                        // it just read.
                        this.dataSet.AcceptChanges();
                        
                        this.updateTime = writeTime;
                    }
                }
            }
            catch
            {
            }
		}

        public void Save()
        {
            this.Save(false);
        }
        
		public void Save(bool forceSave)
		{
            try
            {
                if (forceSave || this.dataSet.HasChanges())
                {
                    this.dataSet.WriteXml(this.fileInfo.FullName);
                    this.dataSet.AcceptChanges();
                    
                    // Records the new write time, so the next Load(false) does not reread the file
                    // it just wrote.
                    this.fileInfo.Refresh();
                    this.updateTime = this.fileInfo.LastWriteTime;
                }
            }
            catch
            {
            }
		}

		/// <summary>
		/// This is an explicit implementation, so it is reached only through an IDisposable
		/// reference or a using block.
		/// </summary>
		void IDisposable.Dispose()
		{
            this.dataSet.Dispose();
		}
		
		#endregion
		
		#region Data Methods
		
		/// <summary>
		/// Reads the section table's first row at column settingName. A missing table or column
		/// throws inside the try and yields null, as does a failed conversion. With a type, the
		/// stored string is converted: "12" as int gives 12, "1.5" as double gives 1.5 in any
		/// culture, and "Home" as PlateTargets gives PlateTargets.Home. With no type, the raw cell
		/// is returned, and for an empty cell that is DBNull.Value.
		/// </summary>
		public object GetValue(string sectionName, string settingName, Type settingType)
		{
			object settingValue = null;
			try
			{
                settingValue = this.dataSet.Tables[sectionName].Rows[0][settingName];
				if (settingValue != null && settingType != null)
				{
					if (settingType.IsEnum)
						settingValue = Enum.Parse(settingType, settingValue.ToString());
					else
						settingValue = Convert.ChangeType(settingValue, settingType, CultureInfo.InvariantCulture);
				}
				return settingValue;
			}
			catch
			{
				settingValue = null;
			}
			return settingValue;
		}
	
		/// <summary>
		/// The default supplies the conversion type and is returned when the lookup yields null.
		/// For example, GetValue("Port", "Baud", 9600) on a missing section returns a boxed 9600.
		/// </summary>
		public object GetValue(string sectionName, string settingName, object settingDefault)
		{
			object settingValue = null;
			try
			{
				Type settingType = settingDefault != null ? settingDefault.GetType() : null;
				settingValue = GetValue(sectionName, settingName, settingType);
				if (settingValue == null)
				{
					settingValue = settingDefault;
				}
			}
			catch {}
			return settingValue;
		}
		
		/// <summary>
		/// Creates the table, the column and the single row as needed, then stores Convert.ToString
		/// of the value. A null value becomes an empty string, which a later GetValue with an int
		/// default turns back into that default.
		/// </summary>
		public void SetValue(string sectionName, string settingName, object settingValue)
		{
			try
			{
                DataTable table = null;
                if (this.dataSet.Tables != null)
                {
                    table = this.dataSet.Tables[sectionName];
                }
                if (table == null)
                {
                    table = this.dataSet.Tables.Add(sectionName);
                }
                
                DataColumn column = null;
                if (table.Columns != null)
                {
                    column = table.Columns[settingName];
                }
                if (column == null)
                {
                    column = table.Columns.Add(settingName);
                }
                
                DataRow row = null;
                if (table.Rows != null && table.Rows.Count > 0)
                {
                    row = table.Rows[0];
                }
                if (row == null)
                {
                    table.Rows.Add(row = table.NewRow());
                }

                row[column] = Convert.ToString(settingValue);
			}
			catch
			{
			}
		}
		#endregion
	}
}
