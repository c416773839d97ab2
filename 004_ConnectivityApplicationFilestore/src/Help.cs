/*
 * Two help commands pass the application's help product name and a topic to HelpCommand. One topic
 * is a fixed about page; the other is read from the autodeskOnTheWeb app setting.
 */
using System.Configuration;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    public class Help : HelpCommand
    {
        public Help()
            : base(ExplorerApp.Application.HelpProductName, "ID_ABOUT_FILESERVER.htm")
        {
        }
    }

    public class HelpKnowledgeBase : HelpCommand
    {
        public HelpKnowledgeBase()
            : base(ExplorerApp.Application.HelpProductName, ConfigurationManager.AppSettings["autodeskOnTheWeb"])
        {
        }
    }
}
