/*
 * Operating system version data, with a System.Version view and a shallow copy.
 */
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public class OperatingSystemVersion
    {
        public uint Major { get; set; }
        public uint Minor { get; set; }
        public uint Build { get; set; }
        public uint ServicePackMajor { get; set; }
        public uint ServicePackMinor { get; set; }
        /// <summary>
        /// Win32_OperatingSystem.OSType; 0 where it is not known.
        /// </summary>
        public uint Type { get; set; }
        /// <summary>
        /// 1 workstation, 2 domain controller, 3 server.
        /// </summary>
        public uint ProductType { get; set; }
        public bool Is64bit { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public System.Version Version
        {
            // Only Major, Minor and Build form the Version, so two values that differ only in
            // service pack compare equal here; JsonIgnore keeps this computed value out of JSON.
            get { return new System.Version((int)Major, (int)Minor, (int)Build); }
        }

        public OperatingSystemVersion Clone()
        {
            // MemberwiseClone is enough, because every member is either a value type or an
            // immutable string.
            return (OperatingSystemVersion)MemberwiseClone();
        }
    }
}
