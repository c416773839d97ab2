using System;
using System.Net;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

// For QueryDosDevice
using Connectivity.Common.Windows;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Utility that allow to verify against the local and remote 
    ///   volumes (thier existance and they are path mapped).
    /// </summary>
	public sealed class PermissionsUtil
	{
		/// <summary>
		/// Win32 error code that tells the caller the buffer was too small, so the query can be
		/// retried.
		/// </summary>
		const int ERROR_INSUFFICIENT_BUFFER = 122;

		#region Construction

		private PermissionsUtil()
		{}

		#endregion


		#region Domain Functions

        /// <summary>
        /// Check whether the input path is a local one or not
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns>true - local, false - remote</returns>
        public static bool IsLocalMachine(string machineName)
        {
            // First check well-known patterns for the local machine
            if ( 0 == String.Compare("localhost", machineName, true))
            {
                return true;
            }

            if ( 0 == String.Compare("127.0.0.1", machineName))
            {
                return true;
            }

            // Get a list of all IP addresses for the specified machine
            System.Collections.ArrayList tableIPs = new System.Collections.ArrayList();
            try
            {
                // Get all IP addresses for the host that was named
				IPHostEntry machineHost = Dns.GetHostEntry(machineName);
				foreach (IPAddress addr in machineHost.AddressList)
				{
					string ip = addr.ToString();
					tableIPs.Add(ip);
				}

                // Get all IP addresses for this host
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress addr in host.AddressList)
				{
					string ip = addr.ToString();
					if (tableIPs.Contains(ip))
					{
						// Check if the current IP address is in the list of IP addresses
						// That were used to resolve the users input to an IP address
						return true;
					}
				}
			}
            catch (Exception)
            {
                return false;
            }


			// No matches
			return false;
        }

        /// <summary>
        /// Check validation of a path through mapped driver
        /// </summary>
        /// <param name="path"></param>
        /// <returns>true - remote path, false - not</returns>
        public static bool IsPathRemote(string path)
        {
            // Empty input and paths with no root, such as relative paths, count as not remote.
            if (path == null || path.Length == 0)
                return false;

            //Get the root such as "C:/"
            path = Path.GetPathRoot(path);
            if (path == null || path.Length == 0)
            {
                return false;
            }

            string validPath;
            //Deal with UNC path.
            if (path.StartsWith(@"\\"))
            {
                // For "\\server\share\" this gives "server".
                string machineName = path.Substring(2);

                int iSlashPosition = machineName.IndexOf(@"\");
                if (iSlashPosition != -1)
                {
                    machineName = machineName.Substring(0, iSlashPosition);
                }

                return !IsLocalMachine(machineName);
            }

            //Deal with local path
            string tempPath = path;    // this path is only drive letter like C
            // Always empty, since tempPath equals path at this point; only the root is kept from
            // here on.
            string extraPath = path.Remove(0, tempPath.Length).Trim(); // this path is a portion of path deprive drive

            // Fill the ntPath, since we only want drive letter, attach "\\" to it (C becomes C:\)
            if (path.Length < 3)
            {
                tempPath = Path.GetFullPath(path);
            }

            // Cuts the root down to the device name, e.g. "C:\" becomes "C:", which is the form
            // QueryDosDevice expects.
            tempPath = tempPath.Substring(0, tempPath.IndexOf(@"\"));

            // Query the underlying Dos devices for the drive letter
            string winPath;
            int count = Api.QueryDosDevice(tempPath, out winPath);
            if (count > 0)
            {
                // The buffer contains null-terminated strings, "xxx\0xxxx\0". 
                // Calling QueryDosDevice(drive, targetPath) returns targetPath = "\\??\\LANMANREDIR\\;X:\000000000009030e\\<share>\0\0"
                //       So extra part need to be removed.
                winPath = winPath.Substring(0, count - 2);
            }

            // Long name for mapped drive.
            if (winPath.StartsWith(@"\??\UNC\"))
            {
                // Length of the "\??\UNC\" prefix is 8, so "\??\UNC\server\share" gives "server".
                string machineName = winPath.Substring(8);

                int iSlashPosition = machineName.IndexOf(@"\");
                if (iSlashPosition != -1)
                {
                    machineName = machineName.Substring(0, iSlashPosition);
                }

                return !IsLocalMachine(machineName);
            }

            // Short mapped drive name such as \??\<mapDrive>
            // Use WMI to ask what machine owns the mapped drive letter
            ObjectQuery oq = new ObjectQuery("SELECT DeviceID, ProviderName " +
                "FROM Win32_LogicalDisk WHERE DriveType = 4");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(oq);
            ManagementObjectCollection moc = mos.Get();

            // There should only be 0 or 1 iteration of the loop
            foreach (ManagementObject drive in moc)
            {
                string deviceId = drive["DeviceID"].ToString();
                if (0 == String.Compare(tempPath, deviceId, true))
                {
                    string providerName = drive["ProviderName"].ToString().Trim();
                    path = Path.Combine(providerName, extraPath);
                    // Recursion works on the provider's UNC path, so it ends in the UNC branch
                    // above.
                    return IsPathRemote(path);
                }
            }

            //Local machine, non-remote.
            return false;
        }

        /// <summary>
        /// Check whether input path is rooted and valid
        /// </summary>
        /// <param name="path"></param>
        /// <returns>true - valid, false - invalid</returns>
        public static bool IsPathRootedAndValid(string path)
        {
            if (path == null || path.Length == 0) return false;

            // Convert a directory path to using the system's separator (backslash on Windows)
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            try
            {
                // check if a path is fully qualified
                if (Path.IsPathRooted(path))
                {
                    string fullPath = Path.GetFullPath(path);

                    // check if the passed in path is the same as a redefined path
                    if (String.Compare(path, fullPath, true) == 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Get machine name/ip based on map of a remote drive
        /// </summary>
        /// <param name="mappedDrive"></param>
        /// <returns>machine name/ip, string.Empty</returns>
        public static string UnmapDrive(string mappedDrive)
        {
            // Check if the mappedDrive is a remote drive
            try
            {
                // Use WMI to ask what machine owns the mapped drive letter
                ObjectQuery oq = new ObjectQuery("SELECT DeviceID, ProviderName " +
                    "FROM Win32_LogicalDisk WHERE DriveType = 4");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(oq);
                ManagementObjectCollection moc = mos.Get();

                // There should only be 0 or 1 iteration of the loop
                foreach (ManagementObject drive in moc)
                {
                    string deviceId = drive["DeviceID"].ToString();
                    if ( (0 == String.Compare(mappedDrive, deviceId, true)) &&
                         drive["ProviderName"] != null)
                    {
                        return drive["ProviderName"].ToString();
                    }
                }
            }
            catch
            {}

            return string.Empty;
        }

        /// <summary>
        /// Get unapped path, or resolved path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>valid path</returns>
        public static string GetResolvedPath(string path)
        {
            // If the input directory is invalid, just return empty path
            if (!IsPathRootedAndValid(path))
            {
                return string.Empty;
            }

            // In case the path is partially qualified, get a fully qualified name
            string fullPath = Path.GetFullPath(path);

            // Get root path name
            string root = Path.GetPathRoot(fullPath);
            if (root == null || root.Length == 0)
            {
                return string.Empty;
            }

            // Get path without root
            string remain = fullPath.Substring(root.Length);

            // Check if a root path is a remote one already.
            // Example: \\<machine>\<volume>\abc\..\def will be resolved to 
            //          \\<machine>\<volume>\def
            //          \\<machine>\<volume> will be NULL path
            //          \\<machine> will be NULL path
            if (root.StartsWith(@"\\"))
            {
                // A root of just "\\" has no machine name, so there is nothing to resolve.
                if (root.Length == 2)   //Only machine name.
                {
                    return string.Empty;
                }

                return fullPath;
            }

            string diskVolume;
            // Keeps the drive, e.g. "Z:", for the WMI and QueryDosDevice lookups.
            diskVolume = root.Substring(0, root.IndexOf(Path.DirectorySeparatorChar));

            // Get mapped path.
            // Example: if \\machine1\data is mapped as Z. Z:\temp will be resolved to \\machine\data\temp
            string pathMachine = PermissionsUtil.UnmapDrive(diskVolume);
            if (pathMachine != null && pathMachine != string.Empty)
            {
                if (pathMachine.StartsWith(@"\\"))
                {
                    return Path.Combine(pathMachine, remain);   // remote path, resolved.
                }
                else
                {
                    // A provider name without a leading "\\" is resolved again until it reaches a
                    // UNC path or a drive that is not mapped.
                    return GetResolvedPath(Path.Combine(pathMachine, remain));  // Use recursion to make sure fully resolved.
                }
            }

            // Get subsituted path
            // Example: if D:\data is substituted by Y:, both Y:\abc and D:\abc will be wasolved as D:\abc
            string[] queryResult = QueryDosDevice(diskVolume);
            if (queryResult != null && queryResult.Length > 0)
            {
                // Lowercased, so the resolved path comes back in lower case.
                string short2Long = queryResult[0].ToLower();
                string longPath = string.Empty;

                // Example: substituted path are \??\<path> or \??\UNC\<machine>\<volume>
                if (short2Long.StartsWith((@"\??\UNC\").ToLower()))   //Remote volume
                {
                    longPath = Path.Combine(Path.GetFullPath(@"\\" + short2Long.Substring(@"\??\UNC\".Length)), remain);
                    return longPath;    // Remote volume, no need to pass it to GetAbsolutePath.
                }
                else if (short2Long.StartsWith(@"\??\".ToLower()))  // Local volume
                {
                    // A substituted drive maps to another local path, which is resolved again in
                    // case that one is also mapped or substituted.
                    longPath = Path.Combine(Path.GetFullPath(short2Long.Substring(@"\??\".Length)), remain);
                    return GetResolvedPath(longPath);
                }
            }

            // Returns the input as given, not fullPath, when the drive is neither mapped nor
            // substituted.
            return path;
        }

		/// <summary>
        /// unapping volume
		/// </summary>
		/// <param name="deviceName"></param>
        /// <returns>array of volume name, or null</returns>
		static string[] QueryDosDevice(string deviceName)
		{
            string[] returnedStrings = null;
			int charCount = 0;
			int MAX_PATH = 256;
			string allNames = null;
            
			// Query the underlying Dos devices for the drive letter; start witht the size of 1*MAX_PATH
			for (; charCount >= 0 && MAX_PATH < 8192; MAX_PATH *= 2)
			{
				charCount = Api.QueryDosDevice(deviceName, out allNames);
                if (charCount > 0)
                {
                    // The buffer contains NULL-terminated strings, terminated by an extra NULL.
                    // String goes like "str1\0str2\0\0".
                    allNames = allNames.Substring(0, charCount - 2);
                    returnedStrings = allNames.Split('\0');
                    break;
                }
				else if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
				{
					break; // any error other than buffer too small, cannot be retried
				}
			}

            return returnedStrings;
		}

        #endregion
	}
}
