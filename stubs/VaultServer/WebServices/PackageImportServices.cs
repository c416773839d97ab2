// Stand-in for the vault server: the import side of its package service. Jobs that an ERP system
// sends come through Microsoft Message Queuing (MSMQ), which this machine does not have; the
// service says so, as a server without it would.
using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>An import job an ERP system sent: its name and its items as comma-separated values, a header first.</summary>
    public class ImportJob
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public partial class PackageService
    {
        /// <summary>Refuses a user who may not import: only an administrator may.</summary>
        public void CheckImportPermissions()
        {
            Invoke("CheckImportPermissions", new object[0], () => Call((data, session) =>
            {
                VaultStore.CheckAdministrator(data, session, "Only an administrator can import items.");
                return new object[] { null };
            }));
        }

        /// <summary>The import jobs waiting in the ERP system's message queue.</summary>
        public ImportJob[] GetImportJobs()
        {
            return (ImportJob[])Invoke("GetImportJobs", new object[0], () => Call<object[]>((data, session) =>
            {
                throw ServerFault.Create(ServerFault.MessageQueueUnavailable, "Message Queuing (MSMQ) is not installed on the server, so it cannot read the ERP system's import jobs.");
            }))[0];
        }
    }
}
