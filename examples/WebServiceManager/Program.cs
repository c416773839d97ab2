using System;
using System.Linq;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

namespace WebServiceManagerExample
{
    /// <summary>
    /// Part 005's example: signs in to a vault, lists the vaults and the ticket's user, signs out.
    /// Arguments: [server [vault [user [password]]]], by default localhost, Vault, Administrator
    /// and an empty password.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string server = args.Length > 0 ? args[0] : "localhost";
            string vault = args.Length > 1 ? args[1] : "Vault";
            string user = args.Length > 2 ? args[2] : "Administrator";
            string password = args.Length > 3 ? args[3] : string.Empty;

            try
            {
                ServerIdentities identities = WebServiceManager.GetServerIdentities(server);
                var credentials = new UserPasswordCredentials(identities, vault, user, password, LicensingAgent.Client);
                using (var manager = new WebServiceManager(credentials))
                {
                    Console.WriteLine("Signed in to {0} as user id {1}", identities.DataServer, credentials.SecurityHeaderInfo.UserId);
                    Console.WriteLine("Vaults: " + string.Join(", ", manager.FilestoreVaultService.GetAllKnowledgeVaults().Select(v => v.Name)));
                    Console.WriteLine("Ticket's user: " + manager.SecurityService.Session.User.Name);
                }
                Console.WriteLine("Signed out");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
