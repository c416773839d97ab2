/*
 * Gives typed access to the running console application and a last-resort shutdown path.
 */
using System.Diagnostics;
using Connectivity.Common;
using Connectivity.Common.Vault;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
	public static class FilestoreConsoleApplication
	{
		public static ApplicationClass Instance
		{
			get { return (ApplicationClass)CommonApp.Instance; }
		}

        /// <summary>
        /// Flags that an exit was asked for and requests a normal exit, ignoring any failure, then
        /// kills the current process in every case.
        /// </summary>
        internal static void KillProcess_UseThisMethodWithCaution()
        {
            try
            {
                ConfigUtil.Instance.AskedAppToExit = true;
                ExplorerApp.Application.Exit();
            }
            catch
            {
                
            }

            Process.GetCurrentProcess().Kill();
        }
    }
}
