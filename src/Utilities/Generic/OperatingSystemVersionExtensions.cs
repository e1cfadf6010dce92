/*
 * Detects which operating system family the process runs on and sorts a Windows version into named
 * releases. The three platform checks ask the runtime directly. The extension methods read Major,
 * Minor, ProductType, Is64bit and Version from an OperatingSystemVersion value. Client and server
 * releases that share a version number are told apart only by whether ProductType equals
 * VER_NT_WORKSTATION. The "orUP" checks compare version numbers rather than release names, so they
 * also hold for releases that have no method of their own.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
    public static class OperatingSystemVersionExtensions
    {
        /// <summary>
        /// Returns true if the current executable is running on any version of Windows
        /// </summary>
        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        /// <summary>
        /// Returns true if the current executable is running on any version of Mac OS
        /// </summary>
        public static bool IsMacOS()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        /// <summary>
        /// Returns true if the current executable is running on any version of Linux
        /// </summary>
        public static bool IsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        public static bool IsWindows2000(this OperatingSystemVersion vers)
        {
            return vers.Major == 5 && vers.Minor == 0;
        }

        public static bool IsWindowsXP(this OperatingSystemVersion vers)
        {
            // Version 5.1 is always XP, but 5.2 counts as XP only for a 64-bit workstation. For
            // example, 5.2 with ProductType 1 and Is64bit true gives true, while the same with
            // Is64bit false gives false.
            return vers.Major == 5 && vers.Minor == 1
                || vers.Major == 5 && vers.Minor == 2 && vers.ProductType == VER_NT_WORKSTATION && vers.Is64bit;
        }

        public static bool IsWindows2003(this OperatingSystemVersion vers)
        {
            // Takes every 5.2 version that IsWindowsXP rejects, so each 5.2 value is classed as
            // exactly one of the two.
            return vers.Major == 5 && vers.Minor == 2
                && (vers.Major != 5 || vers.Minor != 2 || vers.ProductType != VER_NT_WORKSTATION || !vers.Is64bit);
        }

        public static bool IsWindows7(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 1 && vers.ProductType == VER_NT_WORKSTATION;
        }

        public static bool IsWindows2008R2(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 1 && vers.ProductType != VER_NT_WORKSTATION;
        }


        public static bool IsWindowsVista(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 0 && vers.ProductType == VER_NT_WORKSTATION;
        }

        public static bool IsWindows2008(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 0 && vers.ProductType != VER_NT_WORKSTATION;
        }

        public static bool IsWindows8(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 2 && vers.ProductType == VER_NT_WORKSTATION;
        }

        public static bool IsWindows2012(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 2 && vers.ProductType != VER_NT_WORKSTATION;
        }

        public static bool IsWindows81(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 3 && vers.ProductType == VER_NT_WORKSTATION;
        }

        public static bool IsWindows2012R2(this OperatingSystemVersion vers)
        {
            return vers.Major == 6 && vers.Minor == 3 && vers.ProductType != VER_NT_WORKSTATION;
        }

        public static bool IsWindows10(this OperatingSystemVersion vers)
        {
            return vers.Major == 10 && vers.Minor == 0 && vers.ProductType == VER_NT_WORKSTATION;
        }

        /// <summary>
        /// Matches any non-workstation 10.0, because the server releases named here share that
        /// version number and are not told apart.
        /// </summary>
        public static bool IsWindows2016Or2019(this OperatingSystemVersion vers)
        {
            return vers.Major == 10 && vers.Minor == 0 && vers.ProductType != VER_NT_WORKSTATION;
        }

        public static bool IsWindows2008orUP(this OperatingSystemVersion vers)
        {
            // Only the major number is read, so 6.0 passes for both server and workstation, and so
            // does 10.0.
            return vers.Major >= 6;
        }

        public static bool IsWindows7orUP(this OperatingSystemVersion vers)
        {
            // True for 6.1 and any later minor of 6, and for any major of 7 or more. So 6.1 and
            // 10.0 pass, and 6.0 fails.
            return vers.IsWindows7() || vers.Major >= 7 || (vers.Major == 6 && vers.Minor >= 1);
        }

        public static bool IsWindows8orUP(this OperatingSystemVersion vers)
        {
            // Follows the same pattern one minor higher: 6.2 and 10.0 pass, and 6.1 fails.
            return vers.IsWindows8() || vers.Major >= 7 || (vers.Major == 6 && vers.Minor >= 2);
        }

        public static bool IsWindows81orUP(this OperatingSystemVersion vers)
        {
            // Compares whole System.Version values, so 6.3 and 10.0 pass and 6.2 fails. A value
            // like 6.3 with extra build or revision parts also compares as greater than 6.3.
            return vers.Version >= new System.Version("6.3");
        }

        /// <summary>
        /// This is the ProductType value that marks a workstation edition; the checks above treat
        /// any other value as a server edition.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
    }
}
