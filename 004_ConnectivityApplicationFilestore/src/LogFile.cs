/*
 * Represents one log file on disk as a leaf node in the explorer tree; LogGroup creates one for
 * each file it lists. The node reads the file's text on demand for the viewer. It builds its
 * display name and date through LogFileUtil, using the LogFileInformation it shares with its
 * group. It also exposes the file's path and an Explorer command line for opening its folder. Two
 * nodes are equal when they have the same name and full path, and a node has no children,
 * contained objects or drop support.
 */
using System;
using System.Collections;
using System.IO;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    public class LogFile : IBrowseInfo
    {
        #region Member Variables
        private FileInfo m_fileInfo = null;
        private LogFileInformation m_logFileInfo = null;
        private IExplorerTreenode m_parentNode = null;
        #endregion

        #region Constructor
        public LogFile(IExplorerTreenode parent, FileInfo fileInfo, LogFileInformation logFileInfo)
            : base()
        {
            m_fileInfo = fileInfo;
            m_logFileInfo = logFileInfo;
            m_parentNode = parent;
            // The size is read once here from the FileInfo, so later growth of the file shows only
            // after the next group refresh builds a new LogFile.
            this.FileSize = this.m_fileInfo.Length;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the whole file text. It returns an empty string when the file no longer exists
        /// or cannot be read even through a copy.
        /// </summary>
        public string FileContent
        {
            get
            {
                if (!Exists)
                    return string.Empty;

                string content = string.Empty;
                try
                {
                    bool tmpopen = false;
                    // The direct read is tried first. Any exception from it only sets tmpopen, so
                    // the copy path below runs instead of failing.
                    try
                    {
                        using (var reader = new StreamReader(m_fileInfo.FullName))
                        { content = reader.ReadToEnd(); }
                    }
                    catch
                    {
                        tmpopen = true;
                    }

                    if (tmpopen)
                    {

                        var filename = m_fileInfo.FullName;

                        string tempDir = LogFileUtil.GetTemporaryDirName(false);
                        // The copy keeps the original file name inside LogFileUtil's temporary
                        // directory. Overwrite is allowed, so a copy already at that path does not
                        // block this one.
                        filename = tempDir + "\\" + m_fileInfo.Name;

                        File.Copy(m_fileInfo.FullName, filename, true);

                        using (var reader = new StreamReader(filename))
                        { content = reader.ReadToEnd(); }

                        // The temporary copy is removed once its text has been read.
                        File.Delete(filename);

                    }

                }
                catch
                {
                    // Any failure on the copy path, such as the copy or its read throwing, ends
                    // with empty content instead of an exception reaching the caller.
                    content = string.Empty;
                }
                return content;
            }
        }

        public string LogFileDisplayName
        {
            get { return LogFileUtil.GenerateLogFileName(m_fileInfo, m_logFileInfo); }
        }

        public string FileName
        {
            get { return m_fileInfo.Name; }
        }

        public string Extension
        {
            get { return m_fileInfo.Extension; }
        }

        /// <summary>
        /// Reads the selection from the single shared viewer control, so it reflects whatever that
        /// control currently shows.
        /// </summary>
        public string SelectedText
        {
            get
            {
                return LogFileViewerControl.Instance.SelectedText;
            }
        }

        public long FileSize { get; private set; }

        /// <summary>
        /// True when the date LogFileUtil derives from the file and the settings falls on the
        /// current local day; the time of day is ignored.
        /// </summary>
        private bool IsTodaysLogFile
        {
            get
            {
                DateTime date = LogFileUtil.GetDateValue(m_fileInfo, m_logFileInfo);
                return date.Date.Equals(DateTime.Today);
            }
        }

        #endregion

        #region Override Methods
        /// <summary>
        /// Builds arguments in the form Windows Explorer accepts to open the containing folder with
        /// this file selected. The path is quoted so spaces in it survive.
        /// </summary>
        public string ExplorerCommandLine
        {
            get { return "/e, /select,\"" + FullPath + "\""; }
        }

        /// <summary>
        /// Checks the disk on every call; an exception from the check counts as not existing.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    return File.Exists(FullPath);
                }
                catch
                {
                    return false;
                }
            }
        }

        public string FullPath
        {
            get { return m_fileInfo.FullName; }
        }

        /// <summary>
        /// Two log files are equal only when they have the same runtime type and share both file
        /// name and full path.
        /// </summary>
        public override bool Equals(object obj)
        {
            LogFile logFile = obj as LogFile;
            if (logFile == null)
            {
                return false;
            }
            else if (GetType() != obj.GetType())
            {
                return false;
            }
            return logFile.FileName == FileName && logFile.FullPath == FullPath;
        }

        /// <summary>
        /// Uses only the type and the file name, which equal objects always share, so the hash
        /// agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = GetType().GetHashCode();
            return hashCode + FileName.GetHashCode();
        }

        #endregion

        #region IExplorerTreenode Members

        public string DisplayName
        {
            get
            {
                return LogFileDisplayName;
            }
        }

        public IExplorerTreenode GetParent()
        {
            return m_parentNode;
        }

        /// <summary>
        /// Log files are leaves: they have no children, contained objects, dragging or drop
        /// handler.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public bool SortChildren
        {
            get
            {
                return false;
            }
        }

        public ArrayList GetChildHierarchy()
        {
            return GetChildren();
        }

        public ArrayList GetChildren()
        {
            return null;
        }

        public System.Collections.ArrayList GetContainedObjects()
        {
            return null;
        }

        public object ContainedObject
        {
            get
            {
                return null;
            }
        }

        public bool DragSource
        {
            get
            {
                return false;
            }
        }

        public Connectivity.Explorer.Framework.IExplorerDropHandler DropHandler
        {
            get
            {
                return null;
            }
        }

        public string HelpContext
        {
            get
            {
                return "Management";
            }
        }
        #endregion

        #region IExplorerObject Members

        public string Name
        {
            get
            {
                return this.DisplayName;
            }
        }

        public void RefreshState()
        { }

        #endregion

        #region IBrowseInfo Members

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.TextIcon);
        }

        #endregion

    }
}
