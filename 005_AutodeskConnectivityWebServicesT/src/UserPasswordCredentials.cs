/*
 * Holds a user name and password for a server and an optional vault, and signs in through the
 * security service. The sign-in path is chosen from the vault name and the read-only flag:
 * vault-less, read-only or normal. After SignIn, the service's user id and ticket are copied into
 * SecurityHeaderInfo, which is null until then. All four sign-in and sign-out flags are true, and
 * the Windows-authentication service passed in is never used.
 */
using System.ComponentModel;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.Extensibility.Framework;

namespace Autodesk.Connectivity.WebServicesTools
{
	public class UserPasswordCredentials : IWebServiceCredentials
	{
		public string UserName { get; private set; }

		public string Password { get; private set; }

		public bool ReadOnly { get; private set; }

		public UserPasswordCredentials(string serverName, string vaultName, string userName, string password)
			: this(serverName, vaultName, userName, password, readOnly: false)
		{
		}

		/// <summary>
		/// Signs in to the data server of the identities given; the licensing agent says who takes
		/// the licence.
		/// </summary>
		public UserPasswordCredentials(ServerIdentities serverIdentities, string vaultName, string userName, string password, LicensingAgent licensingAgent)
			: this(serverIdentities.DataServer, vaultName, userName, password)
		{
			LicensingAgent = licensingAgent;
		}

		public LicensingAgent LicensingAgent { get; private set; }

		/// <summary>
		/// Every other constructor ends up here. The four-argument overload passes readOnly as
		/// false.
		/// </summary>
		public UserPasswordCredentials(string serverName, string vaultName, string userName, string password, bool readOnly)
		{
			ServerName = serverName;
			VaultName = vaultName;
			UserName = userName;
			Password = password;
			ReadOnly = readOnly;
		}

		public string ServerName { get; private set; }

		public string VaultName { get; private set; }

		public bool RequiresSignIn => true;

		public bool RequiresSignOut => true;

		public bool SupportsSignIn => true;

		public bool SupportsSignOut => true;

		public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc)
		{
			// A null or empty vault name means vault-less sign-in through SignIn2. Read-only is
			// refused there with an argument error, before any service call is made.
			if ((object)VaultName == null || VaultName == string.Empty)
			{
				if (ReadOnly)
				{
					throw new ExtensionException(ErrorCodes.ARG_ERROR, "ReadOnly not supported for vault-less sign-in");
				}
				secSvc.SignIn2(UserName, Password);
			}
			else if (ReadOnly)
			{
				secSvc.SignInReadOnly(UserName, Password, VaultName);
			}
			else
			{
				secSvc.SignIn(UserName, Password, VaultName);
			}
			// The header is read from secSvc after the call, so it reflects whichever sign-in path
			// ran.
			SecurityHeaderInfo = new SecurityHeaderInfo(secSvc.SecurityHeaderValue.UserId, secSvc.SecurityHeaderValue.Ticket);
			return SecurityHeaderInfo;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SignOut(SecurityService secSvc, WinAuthService winAuthSvc)
		{
			secSvc.SignOut();
		}
	}
}
