/*
 * Holds the naming settings for one kind of log file: a base path, a timestamp format and an
 * extension. Derived classes overwrite the defaults in their constructors. On first use, the class
 * derives from these settings the folder that holds the logs and the file-name prefix that comes
 * before the timestamp. LogGroup uses both to find the files.
 */
using System;
using System.IO;
using System.Globalization;

namespace Connectivity.Application.FilestoreConsole
{
    public abstract class LogFileInformation
    {
        protected string m_baseName = @"c:\sl";
        protected string m_dateFormat = "-yyyyMMddHHmm";
        protected string m_extension = ".log";
        protected int m_keepForDaysNumber = -1;

        private string m_logFileBaseNameWithoutDateAndExt = string.Empty;
        private string m_logFileDirectory = string.Empty;
        
        #region Constructor
        protected LogFileInformation()
            : base()
        { }
        #endregion
        
        #region Public Properties

        /// <summary>
        /// Finds the prefix by building a sample name with the current time and stripping as many
        /// characters as the date format has. With the defaults, "c:\sl" plus a 13-character stamp
        /// plus ".log" gives "sl" and 13 characters, and stripping 13 leaves "sl". This holds only
        /// while the formatted stamp is as long as its format string.
        /// </summary>
        public string LogFileBaseName
        {
            get
            {
                // The value is computed lazily, so the settings a derived constructor assigns
                // after this base constructor runs are the ones used. A failure leaves the empty
                // string, and the next call tries again.
                if (m_logFileBaseNameWithoutDateAndExt == string.Empty)
                {
                    try
                    {
                        string timeStamp = DateTime.Now.ToString(DateFormat, DateTimeFormatInfo.InvariantInfo);
                        string file = BaseName + timeStamp + Extension;
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                        m_logFileBaseNameWithoutDateAndExt = fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.Length - DateFormat.Length);
                    }
                    catch { }
                } 
                return m_logFileBaseNameWithoutDateAndExt;
            }
        }

        public string LogFileDirectory
        {
            get
            {
                if (m_logFileDirectory == string.Empty)
                {
                    try
                    {
                        string timeStamp = DateTime.Now.ToString(DateFormat, DateTimeFormatInfo.InvariantInfo);
                        string file = BaseName + timeStamp + Extension;

                        // With the default base name this yields "c:\".
                        m_logFileDirectory = Path.GetDirectoryName(file);
                    }
                    catch {}
                }
                
                return m_logFileDirectory;
            }
        }

        public string BaseName
        {
            get
            {
                return m_baseName;
            }
        }
        
        public string DateFormat
        {
            get
            {
                return m_dateFormat;
            }
            
        }
        
        public string Extension
        {
            get
            {
                return m_extension;
            }
            
        }
        
        public int KeepForDaysNumber
        {
            get
            {
                return m_keepForDaysNumber;
            }
            
        }
        #endregion
    }
}
