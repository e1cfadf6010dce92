/*
 * Details of one logical drive; Size and FreeSpace are in bytes.
 */
namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public struct LogicalDrive
    {
        public string Name { get; set; }
        public DriveTypes DriveType { get; set; }
        public string FileSystem { get; set; }
        public ulong Size { get; set; }
        public ulong FreeSpace { get; set; }
    }
}
