/*
 * Groups the log files of one kind under a tree node and lists the newest of them as LogFile
 * children. The settings come from the factory passed to the constructor, which is called once, on
 * the first refresh made while signed in. Each RefreshState then rescans the log folder, filters
 * and sorts the matches, and rebuilds the child list up to a limit. ShowMore raises that limit in
 * steps of five. CanShowMore reuses the list from the last scan instead of reading the folder
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common;

namespace Connectivity.Application.FilestoreConsole
{
    internal class LogGroup : IBrowseInfo
    {
        /// <summary>
        /// This upper bound on listed files is checked only by CanShowMore; ShowMore itself does
        /// not stop at it.
        /// </summary>
        private const int MaxLogFileNumber = 15;
        private const int LogFileStepNumber = 5;
        private string m_nodeName;

        #region Member Variables
        private LogFileInformation m_logFileInformation = null;
        #endregion

        private IExplorerTreenode m_parentNode = null;
        private Func<LogFileInformation> m_informationGatherer = null;

        #region Constructor
        internal LogGroup(IExplorerTreenode parentNode, string nodeName, Func<LogFileInformation> gatherer)
        {
            m_parentNode = parentNode;
            m_nodeName = nodeName;
            m_informationGatherer = gatherer;
        }
        private List<IExplorerTreenode> m_logFiles = new List<IExplorerTreenode>();
        private List<FileInfo> m_allLogFileInfos = new List<FileInfo>();
        /// <summary>
        /// Number of files currently listed. It starts at one step and grows by LogFileStepNumber
        /// with each ShowMore.
        /// </summary>
        private int m_currentMaxLogFileNumber = LogFileStepNumber;

        #endregion

        #region protected methods
        protected void UpdateAllLogFiles()
        {
            m_logFiles.Clear();

            // While signed out, the group is left empty and its settings are not created.
            if (!SecurityService.IsSignedIn)
                return;

            if (m_logFileInformation == null) {
                m_logFileInformation = m_informationGatherer();
            }

            List<FileInfo> allFiles = GetAllLogFileInfos(true);

            // After sorting with FileSorter, the files at the end of the list are the ones taken,
            // and they are added first.
            allFiles.Sort(new FileSorter(m_logFileInformation));

            // Walks back from the last sorted entry and takes at most m_currentMaxLogFileNumber
            // files. With 12 files and a limit of 5, i runs from 11 down to 7. With 3 files, it
            // stops after index 0.
            for (int i = allFiles.Count - 1; i >= 0 && i > allFiles.Count - (m_currentMaxLogFileNumber + 1); i--)
            {
                IExplorerTreenode logFile =  new LogFile(this,allFiles[i], m_logFileInformation);
                if (logFile != null)
                {
                    m_logFiles.Add(logFile);
                }
            }

        }
        #endregion

        /// <summary>
        /// Raises the limit, then asks the framework to refresh the tree and views, which rebuilds
        /// the children through RefreshState.
        /// </summary>
        public void ShowMore()
        {
            m_currentMaxLogFileNumber += LogFileStepNumber;
            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
        }

        public bool CanShowMore
        {
            get
            {
                // For example, with a limit of 5 and 8 matching files this is true. After one
                // ShowMore the limit is 10, no longer below 8, so it turns false. At the limit of
                // 15 it is false whatever the count.
                if (!SecurityService.IsSignedIn || m_logFiles.Count == 0 || m_currentMaxLogFileNumber >= MaxLogFileNumber)
                    return false;

                List<FileInfo> allFiles = GetAllLogFileInfos(false);
                return m_currentMaxLogFileNumber < allFiles.Count;
            }
        }

        public LogFileInformation LogFileInfo
        {
            get { return m_logFileInformation; }
        }

        /// <summary>
        /// With forceRefresh the cached list is rebuilt from the folder; otherwise the list from
        /// the last scan is returned as it is. The scan needs m_logFileInformation, which
        /// UpdateAllLogFiles sets before calling here.
        /// </summary>
        private List<FileInfo> GetAllLogFileInfos(bool forceRefresh)
        {
            if (forceRefresh) {
                m_allLogFileInfos.Clear();
                // Any exception during the scan leaves the list holding whatever was added before
                // it, which may be nothing.
                try {
                    DirectoryInfo directory = new DirectoryInfo(m_logFileInformation.LogFileDirectory);
                    // The wildcard only narrows by prefix; LogFileUtil.IsFileMatched decides which
                    // files really belong to this kind of log.
                    FileInfo[] allFileInfos = directory.GetFiles(m_logFileInformation.LogFileBaseName + "*");
                    foreach (FileInfo logFileInfo in allFileInfos) {
                        if (LogFileUtil.IsFileMatched(logFileInfo, m_logFileInformation))
                            m_allLogFileInfos.Add(logFileInfo);
                    }
                } catch { }
            }
            return m_allLogFileInfos;
        }

        /// <summary>
        /// Explorer arguments that open the log folder itself.
        /// </summary>
        public string ExplorerCommandLine
        {
            get { return "/e,\"" + FullPath + "\""; }
        }

        /// <summary>
        /// Until a refresh has set the settings, reading FullPath throws, and that case also ends
        /// here as false.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    return Directory.Exists(FullPath);
                }
                catch
                {
                    return false;
                }
            }
        }

        public string FullPath
        {
            get
            {
                return m_logFileInformation.LogFileDirectory;
            }
        }

        #region IExplorerTreenode Members

        public string DisplayName
        {
            get
            {
                return m_nodeName;
            }
        }

        public IExplorerTreenode GetParent()
        {
            return m_parentNode;
        }

        /// <summary>
        /// Reflects the list from the last refresh, not what is currently in the folder.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return m_logFiles.Count > 0;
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

        /// <summary>
        /// Returns a copy, so callers cannot change the group's own list.
        /// </summary>
        public ArrayList GetChildren()
        {
            return new ArrayList(m_logFiles);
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
        {
            UpdateAllLogFiles();
        }

        #endregion


        #region IBrowseInfo Members

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.RoleIcon);
        }

        #endregion
    }
}
