namespace Lorsalia.Utilities.Generic
{
    // Note!  This must be kept synchronized with MessageTypes enumeration and order defined in c:\projects\oss\cloudConnect\ws\dal\MessageManager\msgm.h
    public enum LogMessageDescriptorType
    {
        Unknown = 0,
        Ui = 1,
        Log = 2,
        Validation = 3,
        Exception = 4,
    }
}
