/*
 * Registers ManagementLog as an explorer object type. Every tree node provider member returns
 * null, so the type supplies no root node and names no contained type.
 */
using System;
using Connectivity.Common.Windows;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    internal class ManagementLogType : IExplorerObjectType, ITreenodeProvider
    {

        public override Type Type
        {
            get { return typeof(ManagementLog); }
        }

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
