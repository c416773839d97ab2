/*
 * Fills the filestore server log's file-name settings from the LogFile object that
 * ConfigService.GetServerLog(false) returns, copying its base name, date format, extension and
 * retention days over the base-class defaults.
 */
using Connectivity.Server.Common;

namespace Connectivity.Application.FilestoreConsole
{
    internal class FilestoreLogFileInformation : LogFileInformation
    {
        #region Constructor
        public FilestoreLogFileInformation()
            : base()
        {
            Connectivity.Core.Objects.LogFile filestoreLog = ConfigService.GetServerLog(false);
            m_baseName = filestoreLog.BaseName;
            m_dateFormat = filestoreLog.DateFormat;
            m_extension = filestoreLog.Extension;
            m_keepForDaysNumber = filestoreLog.KeepFor;
        }
        #endregion
    }
}
