using System.IO;

namespace Lorsalia.Utilities.Generic
{
    public static class SystemInformationClassFactory
    {
        /// <summary>
        /// Reads the system information of a host through the implementation for the operating system
        /// this process runs on (WMI on Windows, /proc and /sys elsewhere). A null hostname means this
        /// machine. With refresh false the items are only read at the first Update().
        /// </summary>
        public static ISystemInformation GetSystemInformation(string hostname, string username, string password, TextWriter errorStream,
            SystemInfoItem itemsOfInterest, SystemInfoItem exclude, SystemInfoOption options, bool refresh)
        {
            ISystemInformation prototype;
            if (OperatingSystemVersionExtensions.IsWindows())
            {
                prototype = new SystemInformationWindowsEx(new SystemInformation());
            }
            else
            {
                prototype = new SystemInformationLinuxEx(new SystemInformation());
            }
            return prototype.GetSystemInformation(hostname, username, password, errorStream, itemsOfInterest, exclude, options, refresh);
        }
    }
}
