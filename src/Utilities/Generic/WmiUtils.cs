using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Helpers around System.Management (WMI): connecting to a namespace of a host and walking the
    /// objects of a class or a query, disposing each object after its callback.
    /// </summary>
    public static class WmiUtils
    {
        /// <summary>
        /// Connects to the WMI namespace pathFormat (with {0} for the host). Credentials are only
        /// passed to a remote host, as WMI refuses them for local connections. Without onError a
        /// failure throws; with it, onError gets the message and the error code and null is returned.
        /// </summary>
        public static ManagementScope ConnectToManagementScope(string pathFormat, string host, string user, string password, Action<string, int> onError = null)
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.PacketPrivacy;
            options.EnablePrivileges = true;
            if (!NetworkUtilities2.IsLocalHost(host) && !String.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.Password = password;
            }
            ManagementScope scope = new ManagementScope(String.Format(pathFormat, host), options);
            try
            {
                scope.Connect();
                return scope;
            }
            catch (Exception ex) when (onError != null && (ex is ManagementException || ex is COMException || ex is UnauthorizedAccessException))
            {
                int code = ex is ManagementException mex ? (int)mex.ErrorCode : ex.HResult;
                onError(String.Format("Cannot connect to WMI {0}: {1}", scope.Path, ex.Message), code);
                return null;
            }
        }

        public static void WithManagementQuery(ManagementScope scope, string wql, Action<ManagementBaseObject> action)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql)))
            {
                WithManagementCollection(searcher, action);
            }
        }

        public static void WithManagementCollection(ManagementClass cls, Action<ManagementBaseObject> action)
        {
            using (ManagementObjectCollection collection = cls.GetInstances())
            {
                ForEach(collection, action);
            }
        }

        public static void WithManagementCollection(ManagementObjectSearcher searcher, Action<ManagementBaseObject> action)
        {
            using (ManagementObjectCollection collection = searcher.Get())
            {
                ForEach(collection, action);
            }
        }

        /// <summary>
        /// Calls action with the one instance of a singleton class such as Win32_OperatingSystem,
        /// reading only selectedProperties (comma separated).
        /// </summary>
        public static void WithSingletonManagementObject(ManagementScope scope, string className, string selectedProperties, Action<ManagementBaseObject> action)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT " + selectedProperties + " FROM " + className)))
            using (ManagementObjectCollection collection = searcher.Get())
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = collection.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    using (ManagementBaseObject mo = enumerator.Current)
                    {
                        action(mo);
                    }
                }
            }
        }

        /// <summary>
        /// The SMBIOS UUID of the machine (Win32_ComputerSystemProduct.UUID), or null when it is empty or all zeros.
        /// </summary>
        public static string GetBiosUuid(ManagementScope scope)
        {
            string biosUuid = null;
            WithSingletonManagementObject(scope, "Win32_ComputerSystemProduct", "UUID", mo =>
                {
                    try
                    {
                        biosUuid = (string)mo["UUID"];
                        //For lazy programmers that set a UUID of all zeros or - and all zeros
                        if (string.IsNullOrEmpty(biosUuid) || Regex.IsMatch(biosUuid, "^[-0]*$"))
                        {
                            biosUuid = null;
                        }
                    }
                    catch
                    {
                    }
                }
                );
            return biosUuid;
        }

        private static void ForEach(ManagementObjectCollection collection, Action<ManagementBaseObject> action)
        {
            foreach (ManagementBaseObject mo in collection)
            {
                using (mo)
                {
                    action(mo);
                }
            }
        }
    }
}
