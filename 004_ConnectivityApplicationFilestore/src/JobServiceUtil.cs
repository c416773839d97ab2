using System;
using System.Windows.Forms;
using System.ServiceProcess;

using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
	/// <summary>
	/// Utility class for Job service.
	/// </summary>
    public sealed class JobServiceUtil
    {
        /// <summary>
        /// Upper bound passed to WaitForStatus; if the service is not running by then, a timeout
        /// exception reaches the caller's catch and is reported as a start failure.
        /// </summary>
        static int m_waitPeriod = 60000; //60 seconds.
        static ServiceController m_svcCtrl = null;
		/// <summary>
		/// Created lazily on first use and then reused for every later call, so
		/// ConfigUtil.Instance.JobSvcName is read only once per process.
		/// </summary>
		static ServiceController SvcCtrl
		{
            get
            {
                if (m_svcCtrl == null)
                {
                    m_svcCtrl = new ServiceController(ConfigUtil.Instance.JobSvcName, Environment.MachineName);
                }
                return m_svcCtrl;
            }
		}

		private JobServiceUtil()
		{
		}

		/// <summary>
		/// Check and start the Vault job dispatch service if it is installed and stopped
		/// </summary>
		/// <returns>true, if it starts successfully, otherwise false</returns>
        public static bool CheckAndStartService()
        {
            bool sucess = true;
            string message = string.Empty;

            // A service that is not installed is only reported on Win2K; on any other platform the
            // method returns true without starting anything.
            if (FindJobDispatchService())
            {
                try
                {
                    StartJobDispatchService();
                }
                catch (Exception e)
                {
                    sucess = false;
                    message = Resource.ResourceUtil.Format("svcStartError",
                                                  ConfigUtil.Instance.JobSvcName,
                                                  Environment.MachineName);
                    // The start error is logged with the original exception kept as the inner
                    // exception, while the dialog below shows only the formatted message.
                    ManagerMessageBox.WriteLine(new Exception(message, e).ToString());
                }
            }
            else
            {
                //On Win2K a missing job dispatch service is reported as an error.
                if (IsWin2KPlatform())
                {
                    sucess = false;
                    message = Resource.ResourceUtil.Format("svcNotFoundError",
                                                  ConfigUtil.Instance.JobSvcName,
                                                  Environment.MachineName);
                    ManagerMessageBox.WriteLine(message);
                }
            }

            if (!sucess)
            {
                MessageBox.Show(message, Resource.ResourceUtil.GetString("svcErrorTitle"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return sucess;
        }

        /// <summary>
        /// Start the Vault job dispatch service.
        /// </summary>
        static void StartJobDispatchService()
        {
            // Refresh is needed because ServiceController caches Status; without it a second call
            // would act on the state seen the first time.
            SvcCtrl.Refresh();

            switch (SvcCtrl.Status)
            {
                case ServiceControllerStatus.Paused:
                case ServiceControllerStatus.PausePending:
                    SvcCtrl.Continue();          // resume paused or pausing services
                    break;
                // A service that is still stopping is asked to start right away; if Start throws
                // because the service is not fully stopped yet, this is reported as a start
                // failure.
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.Stopped:
                    SvcCtrl.Start();            // start stopped services
                    break;
                default:
                    break;                     // do nothing if service is already running
            }
            // Runs for every status, including Running, so a service that is already up returns at
            // once and one that is pending is given the full wait period.
            SvcCtrl.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(m_waitPeriod));
        }

        /// <summary>
        /// Check whether current platform is Win2K
        /// </summary>
        /// <returns>true - Win2K; false - others</returns>
        static bool IsWin2KPlatform()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;

                // Win2K = Windows NT 5.0
                if ((PlatformID.Win32NT == os.Platform) && (5 == os.Version.Major) && (os.Version.Minor == 0))
                {
                    return true;
                }
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Find the Vault job dispatch service in the service list. 
        /// </summary>
        /// <returns>true - found, false - not found</returns>
        static bool FindJobDispatchService()
        {
            return JobServiceUtil.FindService(ConfigUtil.Instance.JobSvcName, Environment.MachineName);
        }

        /// <summary>
        /// Tries to find a service in the enumerated list of services.
		/// We need to this approach because .NET's ServiceController.GetServices(machine)
		/// throws NPE if the named service does not exist.
        /// </summary>
		/// <param name="serviceName">The name of the service to search.</param>
		/// <param name="machineName"></param>
        static bool FindService(string serviceName, string machineName)
        {
            // Any failure while enumerating services, for example no access to the machine, is
            // treated as "not installed".
            try
            {
                //Get all the services.
                ServiceController[] services = ServiceController.GetServices(machineName);
                if (null == services || 0 == services.Length)
                {
                    return false;
                }

                //Search for the service given its service name.
                foreach (ServiceController service in services)
                {
                    // Service names are compared without regard to case.
                    if (0 == String.Compare(service.ServiceName, serviceName, true) )
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
