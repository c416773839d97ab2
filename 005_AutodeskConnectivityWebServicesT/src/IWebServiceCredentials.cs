/*
 * Declares credentials for one server and vault: flags saying whether sign-in and sign-out are
 * required or supported, and the sign-in call that yields a security header.
 */
using Autodesk.Connectivity.WebServices;

namespace Autodesk.Connectivity.WebServicesTools
{
	public interface IWebServiceCredentials
	{
		string ServerName { get; }

		string VaultName { get; }

		bool RequiresSignIn { get; }

		bool RequiresSignOut { get; }

		bool SupportsSignIn { get; }

		bool SupportsSignOut { get; }

		SecurityHeaderInfo SecurityHeaderInfo { get; }

		SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc);

		void SignOut(SecurityService secSvc, WinAuthService winAuthSvc);
	}
}
