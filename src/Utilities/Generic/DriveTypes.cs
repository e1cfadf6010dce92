namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public enum DriveTypes
    {
        Unknown, // The type of the drive is unknown.
        No_Root_Directory, // The specified root directory does not exist.
        Removable_Disk, // The drive can be removed from the drive. This includes such media as removable magnetic disks and flash memory devices.
        Local_Disk, // The drive cannot be removed from the drive. This includes all hard disk drives. 
        Network_Drive, // The drive is a remote (network) drive.
        Compact_Disc, // The drive is a CD-ROM drive.
        RAM_Disk, // The drive is a RAM disk.
    }
}
