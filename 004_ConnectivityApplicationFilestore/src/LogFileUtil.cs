using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;

using Connectivity.Common.Windows;

namespace Connectivity.Application.FilestoreConsole
{
    #region LogFileUtil Class
	internal static class LogFileUtil
	{
		public const char PHYSICAL_PATH_DELIMETER = '\\';
        
		#region Methods
		/// <summary>
		/// Generate a log file name based on input old log file name.
		/// </summary>
		/// <param name="fileInfo">FileInfo object for the old log file.</param>
		/// <param name="logFileInfo">LogFile Information object for the old log file content.</param>
		/// <returns>New log file name</returns>
        public static string GenerateLogFileName(FileInfo fileInfo, LogFileInformation logFileInfo)
        {
            // A null file gives an empty name; a null logFileInfo is not checked here and
            // GetDateValue falls back to today.
            if (fileInfo == null)
            {
                return String.Empty;
            }

            string filePattern;
            DateTime dateValue = GetDateValue(fileInfo, logFileInfo);
            if (dateValue.Date.Equals(DateTime.Today))
            {
                filePattern = Strings.logFileNameOfToday;
            }
            else
            {
                filePattern = Strings.logFileNameOfPastday;
            }
            // The date is formatted with ToShortDateString, so the name follows the current
            // culture, not logFileInfo.DateFormat.
            return string.Format(filePattern, dateValue.ToShortDateString());
        }

		/// <summary>
		/// Create a temporary folder name with an unique GUID string.
		/// </summary>
		/// <param name="makeGuid">true - add a GUID to the path, otherwise false</param>
		/// <returns>A new temp folder name </returns>
		public static string GetTemporaryDirName(bool makeGuid)
		{
			string tempPath = Path.GetTempPath();

			//Make sure the temp path is a valid one.
            if (tempPath.Length > 2 && tempPath[1] == ':')
            {
                string newPath = tempPath.Substring(0, 2) + "\\Temp";
                DirectoryInfo info = new DirectoryInfo(newPath);
                try
                {
                    if (!info.Exists)
                    {
                        info.Create();
                    }
                    if ((info.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                    {
                        tempPath = info.FullName + "\\";
                    }
                }
                catch (Exception)
                {
                    //Continue with the logic
                }
            }

			// make a dir name with a GUID string
			if (makeGuid)
			{
				Guid tempFolder = Guid.NewGuid();
				// tempPath always ends with a separator here, so the GUID becomes the last folder
				// name, e.g. "C:\Temp\<guid>".
				tempPath += tempFolder.ToString();
			}
			else
			{
				// Without a GUID the trailing backslash is removed, e.g. "C:\Temp".
				tempPath = tempPath.TrimEnd(PHYSICAL_PATH_DELIMETER);
			}

			return tempPath;
		}

        /// <summary>
        /// Check if input file matches the logFileInfo
        /// </summary>
        /// <param name="fileInfo">FileInfo object</param>
        /// <param name="logFileInfo">LogFileInfo object</param>
        /// <returns>true - match, false - not</returns>
        public static bool IsFileMatched(FileInfo fileInfo, LogFileInformation logFileInfo)
        {
            if (fileInfo == null || logFileInfo == null)
            {
                return false;
            }

            try
            {
                //Get file infomations    
                DateTime dateTime = GetDateValue(fileInfo, logFileInfo);

                //Get date pattern from log file.
                string fileDateValue = dateTime.ToString(logFileInfo.DateFormat, DateTimeFormatInfo.InvariantInfo);

                // Generate predefined log file name for current day
                string fileNameForCurrentDay = logFileInfo.LogFileBaseName + fileDateValue + logFileInfo.Extension;

                // Compare two files with case insensitive.
                return String.Compare(fileInfo.Name, fileNameForCurrentDay, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Get date value from log file.
		/// </summary>
		/// <param name="fileInfo">FileInfo object</param>
		/// <param name="logFileInfo">LogFileInfo object</param>
		/// <returns>date</returns>
		public static DateTime GetDateValue(FileInfo fileInfo, LogFileInformation logFileInfo)
		{
            try
            {
                // Regular express for log file.
                string regPattern = logFileInfo.LogFileBaseName +
                                    "(?<date>.*)\\" + logFileInfo.Extension;

                Regex reg = new Regex(regPattern, RegexOptions.IgnoreCase);
                Match mc = reg.Match(fileInfo.Name);

                string dateTimeValue = mc.Groups["date"].Value;
                DateTime targetFileDate = DateTime.ParseExact(dateTimeValue, logFileInfo.DateFormat,
                                                              DateTimeFormatInfo.InvariantInfo);
                return targetFileDate;
            }
            catch
            {
                // A file with no match or an unparsable date is treated as dated today, so it
                // sorts and names as the current day's log.
                return DateTime.Today;
            }
		}

		#endregion
    }

	/// <summary>
	/// Compare two files' date.time
	/// </summary>
    class FileSorter : IComparer<FileInfo>
    {
        LogFileInformation m_logFileInfo;

        public FileSorter(LogFileInformation logFileInfo)
        {
            m_logFileInfo = logFileInfo;
        }

		/// <summary>
		/// Sorts oldest first. Files without a readable date get today's date and sort with today's
		/// log.
		/// </summary>
		public int Compare(FileInfo x, FileInfo y)
		{
			DateTime xDate = LogFileUtil.GetDateValue(x, m_logFileInfo);
			DateTime yDate = LogFileUtil.GetDateValue(y, m_logFileInfo);

            return xDate.CompareTo(yDate);
		}
	}

	#endregion LogFileUtil Class

}
