using System;
using System.IO;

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
    }

    [CollectionDefinition("VaultServer")]
    public class VaultServerCollection : ICollectionFixture<VaultServerFixture>
    {
    }
}
