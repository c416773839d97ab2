/*
 * Registers LogGroup as an explorer object type. As a tree node provider it supplies no root,
 * search folder, contained type or trash node.
 */
using System;
using Connectivity.Common.Windows;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    internal class LogGroupType : IExplorerObjectType, ITreenodeProvider
    {
        public LogGroupType()
            : base()
        {
        }

        public override Type Type
        {
            get { return typeof(LogGroup); }
        }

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
    }
}
