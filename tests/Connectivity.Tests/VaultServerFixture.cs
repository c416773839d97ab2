using System;
using System.IO;
using System.Xml.Serialization;

using Autodesk.Connectivity.WebServices;
using VaultServer;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// Starts the tests that talk to the vault server stand-in on a freshly installed server, and
    /// runs them one at a time, as they share its store.
    /// </summary>
    public class VaultServerFixture
    {
        public VaultServerFixture()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VaultServer");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>Adds a user to the server's store, as an administrator would have.</summary>
        public static void AddUser(string name, string password, bool administrator)
        {
            Edit(data =>
            {
                var user = new UserRecord { Id = data.NewId(), Name = name };
                user.SetPassword(password);
                if (administrator)
                    user.Permissions.Add(46);
                data.Users.Add(user);
            });
        }

        /// <summary>Sets the least length of a password, as an administrator would.</summary>
        public static void SetPasswordPolicy(int minimumLength)
        {
            Edit(data => data.MinimumPasswordLength = minimumLength);
        }

        /// <summary>Takes every file out of the store and its file store again.</summary>
        public static void RemoveFiles()
        {
            Edit(data =>
            {
                foreach (FileMasterRecord master in data.FileMasters)
                    Directory.Delete(Path.Combine(data.Vaults[0].FileStorePath, master.Id.ToString()), true);
                data.FileMasters.Clear();
                data.FileVersions.Clear();
            });
        }

        /// <summary>What the store holds now.</summary>
        public static VaultData Read()
        {
            VaultData data = null;
            Edit(d => data = d);
            return data;
        }

        public static void Edit(Action<VaultData> change)
        {
            new FilestoreVaultService().GetAllKnowledgeVaults();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VaultServer", "VaultServer.xml");
            var serializer = new XmlSerializer(typeof(VaultData));
            VaultData data;
            using (var stream = System.IO.File.OpenRead(file))
                data = (VaultData)serializer.Deserialize(stream);
            change(data);
            using (var stream = System.IO.File.Create(file))
                serializer.Serialize(stream, data);
        }
    }

    [CollectionDefinition("VaultServer")]
    public class VaultServerCollection : ICollectionFixture<VaultServerFixture>, ICollectionFixture<WebClientSite>
    {
    }
}
