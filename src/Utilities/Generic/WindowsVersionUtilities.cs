namespace Lorsalia.Utilities.Generic
{
    public static class WindowsVersionUtilities
    {
        /// <summary>
        /// OSVERSIONINFOEX.wProductType (Win32_OperatingSystem.ProductType) of a workstation edition.
        /// </summary>
        public const uint VER_NT_WORKSTATION = 1;
    }
}
