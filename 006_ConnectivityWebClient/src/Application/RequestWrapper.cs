/*
 * Runs Vault requests through the shared request executor and hands back their results. Each
 * method follows the same steps: build one request object, pass it to
 * RequestRuntimeManager.Instance.RequestExecutor.Execute, then read the request's Result. The
 * executor fills in the result, so Result is only read after Execute has returned.
 */
using System.Collections.Generic;
using Connectivity.Common;

using Connectivity.Request.Vault.Request.Authentication;
using System.Security.Cryptography.X509Certificates;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;

using Connectivity.Request.Document.Request.File;
using Connectivity.Services.Document;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// This class wraps method calls 
    /// which can be used to perform common operations
    /// e.g. retrieving file versions and their dependencies.
    /// </summary>
    public static class RequestWrapper
    {
        public static void SetCertificatesLocation()
        {
            // The executor is told to use the LocalMachine certificate store, so certificates are
            // looked up there rather than in the current user's store.
            SetCertificatesStoreLocation request = new SetCertificatesStoreLocation(StoreLocation.LocalMachine);
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
        }

        public static FileVersion GetLatestFileVersion(Connection vdfConn, Connectivity.Services.Document.File file, bool skipCheckedOutVersions)
        {
            // The skipCheckedOutVersions flag is passed straight into the request. The method adds
            // no filtering of its own.
            GetLatestVersion findFileVersionObjectsReq = new GetLatestVersion(vdfConn, file, skipCheckedOutVersions);
            RequestRuntimeManager.Instance.RequestExecutor.Execute(findFileVersionObjectsReq);

            // call request result
            return findFileVersionObjectsReq.Result;
        }

        public static List<FileVersion.Dependency> GetChildDependenciesRequestWrapper(Connection vdfConn, FileVersion fileVersion, Connectivity.Services.Document.File.Attributes fileAttribs)
        {
            // Only one file version is sent, and only first-level dependency relations are asked
            // for.
            GetDependencyAssociations deptAssocReq = new GetDependencyAssociations(
            vdfConn,
            new FileVersion[] { fileVersion },
            FileVersion.DependencyRelationEnum.FirstLevel,
            false,
            false,
            fileAttribs,
            false);

            RequestRuntimeManager.Instance.RequestExecutor.Execute(deptAssocReq);
            List<List<FileVersion.Dependency>> dependenciesCollection = deptAssocReq.Result;
            // Result holds a list of lists. Since a single file version was sent, only the first
            // inner list is read.
            if (dependenciesCollection.Count > 0)
            {
                return dependenciesCollection[0];
            }
            else
            {
                // An empty outer result returns an empty list rather than null, so callers can
                // iterate without a null check.
                return new List<FileVersion.Dependency>();
            }


        }
        
    }

}
