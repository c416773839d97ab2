using System;
using System.Web.Services.Protocols;

using Autodesk.Connectivity.Extensibility.Framework;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Part 005: sign-in, proxies and re-sign-in against the vault server stand-in.</summary>
    [Collection("VaultServer")]
    public class WebServiceManagerTests
    {
        private static UserPasswordCredentials Administrator(string vault, string password = "")
        {
            return new UserPasswordCredentials(WebServiceManager.GetServerIdentities("localhost"), vault, "Administrator", password, LicensingAgent.Client);
        }

        /// <summary>A proxy of its own carrying the ticket given, as another program would.</summary>
        private static SecurityService ProxyWithTicket(SecurityHeaderInfo header)
        {
            return new SecurityService { SecurityHeaderValue = new Autodesk.Connectivity.WebServices.SecuritySvc.SecurityHeader { Ticket = header.Ticket, UserId = header.UserId } };
        }

        [Fact]
        public void SignsInToAVaultAndWithoutOne()
        {
            // A null vault signs in to the server only; both must yield the same user and
            // permissions.
            foreach (string vault in new[] { "Vault", null })
            {
                var credentials = Administrator(vault);
                using (var manager = new WebServiceManager(credentials))
                {
                    Assert.Equal("Administrator", manager.SecurityService.Session.User.Name);
                    var infos = manager.AdminService.GetUserInfosByUserIds(new[] { credentials.SecurityHeaderInfo.UserId });
                    Assert.Equal("Administrator", infos[0].User.Name);
                    Assert.Contains(manager.AdminService.GetPermissionsByUserId(credentials.SecurityHeaderInfo.UserId), p => p.Id == 46);
                }
            }
        }

        [Fact]
        public void AWrongPasswordOrServerIsRefused()
        {
            // Assert.Throws matches the exact type, so a refused logon must surface as a plain
            // Exception.
            var ex = Assert.Throws<Exception>(() => new WebServiceManager(Administrator("Vault", "wrong")));
            Assert.Equal("Logon failed.", ex.Message);

            // The host does not resolve, so the failure comes from the transport as a
            // WebException.
            Assert.Throws<System.Net.WebException>(() => WebServiceManager.GetServerIdentities("vault.example.invalid"));
        }

        [Fact]
        public void AReadOnlySignInWithoutAVaultIsRefusedBeforeAnyCall()
        {
            var credentials = new UserPasswordCredentials("localhost", null, "Administrator", "", true);
            var secSvc = new SecurityService();
            bool called = false;
            secSvc.PreInvokeEvents += (s, e) => called = true;

            // Read-only without a vault must fail before any request; the PreInvokeEvents flag
            // shows nothing was sent.
            Assert.Throws<ExtensionException>(() => credentials.SignIn(secSvc, new WinAuthService()));
            Assert.False(called);
        }

        [Fact]
        public void ACallAfterTheTicketExpiredSignsInAgainAndIsAnswered()
        {
            var credentials = Administrator("Vault");
            using (var manager = new WebServiceManager(credentials))
            {
                var admin = manager.AdminService;
                SecurityHeaderInfo first = credentials.SecurityHeaderInfo;
                // Signing out through a separate proxy ends the session on the server while the
                // manager's proxies still hold the old ticket, so the next call has to sign in
                // again.
                ProxyWithTicket(first).SignOut();

                var infos = admin.GetUserInfosByUserIds(new[] { first.UserId });

                Assert.Equal("Administrator", infos[0].User.Name);
                // The renewed ticket must reach the credentials and every proxy, not just the one
                // that made the call.
                Assert.NotEqual(first.Ticket, admin.SecurityHeader.Ticket);
                Assert.Equal(credentials.SecurityHeaderInfo.Ticket, manager.SecurityService.SecurityHeader.Ticket);
            }
        }

        [Fact]
        public void AnonymousCredentialsListVaultsButCannotUseASession()
        {
            var credentials = new AnonymousCredentials(WebServiceManager.GetServerIdentities("localhost"));
            using (var manager = new WebServiceManager(credentials))
            {
                Assert.Contains(manager.FilestoreVaultService.GetAllKnowledgeVaults(), v => v.Name == "Vault");

                // Listing vaults needs no session, but admin calls do.
                var ex = Assert.Throws<SoapException>(() => manager.AdminService.GetUserInfosByUserIds(new long[] { 1 }));
                var info = new WebServiceErrorInfo(ex);
                Assert.True(info.IsWebServiceError);
                Assert.Equal(300, info.ErrorCode);
                Assert.False(info.HasRestrictions);
            }
        }

        [Fact]
        public void DisposeSignsOut()
        {
            var credentials = Administrator("Vault");
            new WebServiceManager(credentials).Dispose();

            // The ticket is rejected after Dispose, with the same error code an anonymous session
            // call gets.
            var ex = Assert.Throws<SoapException>(() => ProxyWithTicket(credentials.SecurityHeaderInfo).Session);
            Assert.Equal(300, new WebServiceErrorInfo(ex).ErrorCode);
        }
    }
}
