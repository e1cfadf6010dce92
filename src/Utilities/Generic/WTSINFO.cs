/*
 * Receives the session record of the native session query; the field order and the Unicode buffers
 * of 32, 17 and 21 characters must match the native struct for marshaling to line up.
 */
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// WTSINFOW, returned by WTSQuerySessionInformationW for WTSSessionInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WTSINFO
    {
        public WTS_CONNECTSTATE_CLASS State;
        public int SessionId;
        public int IncomingBytes;
        public int OutgoingBytes;
        public int IncomingFrames;
        public int OutgoingFrames;
        public int IncomingCompressedBytes;
        public int OutgoingCompressedBytes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string WinStationName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string Domain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string UserName;
        /// <summary>
        /// These five times are in FILETIME form (100 ns ticks since 1601), which
        /// DateTime.FromFileTimeUtc converts.
        /// </summary>
        public long ConnectTime;
        public long DisconnectTime;
        public long LastInputTime;
        public long LogonTime;
        public long CurrentTime;
    }
}
