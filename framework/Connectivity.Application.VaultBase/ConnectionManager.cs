using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Connectivity.Application.VaultBase
{
    /// <summary>The application's connection to a vault, when it has one.</summary>
    public class ConnectionManager
    {
        private static readonly ConnectionManager s_instance = new ConnectionManager();

        public static ConnectionManager Instance
        {
            get { return s_instance; }
        }

        public Connection Connection { get; set; }
    }

    /// <summary>The handlers the application attaches to its web-service calls.</summary>
    public class WebServiceEventHandlers
    {
    }
}
