/*
 * Registers LogFile with the explorer framework and supplies the content view for it. It provides
 * no tree nodes of its own.
 */
using System;
using Connectivity.Common.Windows;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{

    internal class LogFileType : IExplorerObjectType, ITreenodeProvider
    {
        #region Member Variables
        private ViewProvider m_viewProvider = null;
        #endregion

        #region Overridden Properties
        public override Type Type
        {
            get { return typeof(LogFile); }
        }

        #endregion

        #region Override Methods

        public override IViewProvider ContentViewProvider(IExplorerObject instance)
        {

            LogFile logFileNode = instance as LogFile;

            // Nothing is shown for other object types or for a log file that is gone from disk.
            if (logFileNode == null || !logFileNode.Exists)
                return null;

            // One view provider around the single shared viewer control is created on first use
            // and reused for every log file.
            if (m_viewProvider == null)
                m_viewProvider = new ViewProvider(LogFileViewerControl.Instance, false);
            return m_viewProvider;
        }

        #endregion

        #region ITreenodeProvider Members

        public IExplorerTreenode GetRootnode()
        {
            return null;
        }

        public IExplorerTreenode GetSearchFolder()
        {
            return null;
        }

        public IExplorerObjectType GetContainedType()
        {
            return null;
        }

        public IExplorerTreenode GetTrashBinNode()
        {
            return null;
        }

        #endregion
    }
}
