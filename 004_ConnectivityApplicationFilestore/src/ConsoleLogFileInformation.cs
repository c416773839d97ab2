/*
 * Builds the console log's file-name settings from the application configuration section named in
 * ConsoleLogFileSection. When that section is missing, the base-class defaults stay in place.
 */
using System.Collections;
using System.Configuration;

namespace Connectivity.Application.FilestoreConsole
{
    internal class ConsoleLogFileInformation : LogFileInformation
    {
        public const string ConsoleLogFileSection = "connectivity.server.common/logging";

        #region Constructor
        public ConsoleLogFileInformation()
            : base()
        {
            IDictionary logSetting = (IDictionary)ConfigurationManager.GetSection(ConsoleLogFileSection);
            if (logSetting != null)
            {
                // Each of these three keys overwrites its base-class default with the value the
                // section holds, cast to string.
                m_baseName = (string)logSetting["basefilename"];
                m_dateFormat = (string)logSetting["dateformat"];
                m_extension = (string)logSetting["logfileextension"];
                // If keepnumberdays is absent or not a number, the -1 default is kept.
                int keepDays;
                if (int.TryParse((string)logSetting["keepnumberdays"], out keepDays))
                    m_keepForDaysNumber = keepDays;
            }
        }
        #endregion
    }
}
