/*
 * Reads, saves and tests the message-queue configuration through the package service. Each call
 * passes the security context of the running explorer's vault connection. GetMSMQConfig wraps the
 * returned proxy settings in an ERP entity. SaveMSMQConfig and TestMSMQConfig send that entity's
 * Proxy back to the service. Any exception from the service reaches the caller.
 */
using Connectivity.Application.VaultBase;
using Connectivity.Proxies.Package;
using Connectivity.Proxies.Utils;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item.Admin
{
    public class ERPs
    {
        #region Construction
        /// <summary>Default constructor
        /// </summary>
        public ERPs()
        {
        }
        #endregion
        #region Properties
        /// <summary>'basic-http' security context required by Standard Transport Framework(STF) Web Service calls.
        /// </summary>
        protected static SecurityContext SecurityContext
        {
            // The context is read on every access, so each call uses whatever vault connection is
            // current at that moment.
            get
            {
                return VaultExplorerAppBase.Instance.VaultManager.Connection.SecurityContext;
            }
        }
        #endregion

        #region Methods
        public static ERP GetMSMQConfig()
        {

            Connectivity.Services.Item.ERP ent = null;
            try
            {
                Autodesk.Connectivity.WebServices.MSMQSettings proxyMSMQSettings = null;
                proxyMSMQSettings = PackageServiceMethods.GetMSMQConfiguration(SecurityContext);
                // When the service returns no settings, the method returns null instead of an
                // empty ERP.
                if (proxyMSMQSettings != null)
                {
                    ent = new Connectivity.Services.Item.ERP(proxyMSMQSettings);
                }

            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return ent;
        }
        public static void SaveMSMQConfig( Connectivity.Services.Item.ERP erp)
        {
            try
            {
                // erp is dereferenced before the service call, so a null argument throws here and
                // is rethrown by the catch.
                var proxy = erp.Proxy;
                PackageServiceMethods.SetMSMQConfiguration( SecurityContext, proxy);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        public static bool TestMSMQConfig(Connectivity.Services.Item.ERP erp)
        {
            bool hasSucceeded = false;
            try
            {
                var proxy = erp.Proxy;
                // The result is whatever the service reports; a failing call throws instead of
                // returning false.
                hasSucceeded = PackageServiceMethods.TestMSMQConfiguration( SecurityContext, proxy);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return hasSucceeded;
        }
        #endregion
    }
}
