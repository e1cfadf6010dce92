/*
 * Wraps native Windows handles and structures and reads Remote Desktop Services session data.
 * OpenServer turns a host name into a server handle, using IntPtr.Zero for the local machine, and
 * checks access by enumerating sessions once. Each WTSQuerySessionInformation reader calls the
 * native query, reads one value of a fixed type from the returned buffer and frees that buffer
 * before returning. GetSessionCount opens a server, counts its sessions and closes the handle
 * again.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  public struct INPUT
  {
    public INPUT_TYPE InputType;
    public InputUnion U;
    /// <summary>
    /// The unmanaged size of the structure, taken from its marshalled layout rather than its
    /// managed size.
    /// </summary>
    public static int Size
    {
      get { return Marshal.SizeOf(typeof(INPUT)); }
    }
  }

  /// <summary>
  /// Wrapper around a windows handle which closes it when the wrapper is disposed/closed
  /// </summary>
  public sealed partial class Handle : IDisposable
  {
    /// <summary>
    /// Native functions signal failure with a handle value of -1; this static field holds that
    /// value for comparison.
    /// </summary>
    public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    IntPtr m_Handle;
    public Handle(IntPtr handle)
    {
      m_Handle = handle;
    }

    public IntPtr IntPtr { get { return m_Handle; } }

    /// <summary>
    /// Close is simply another name for Dispose.
    /// </summary>
    public void Close()
    {
      Dispose();
    }
    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization after an explicit dispose keeps the finalizer below from running
      // for this object.
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Reached only when Dispose was not called; it passes false to tell the shared cleanup that it
    /// is running from the finalizer.
    /// </summary>
    ~Handle()
    {
      Dispose(false);
    }
  }


  /// <summary>
  /// The field order and types form the native layout. The private fields must therefore stay in
  /// place even though nothing here reads them, and the jobMemoryLimit property adds no storage.
  /// </summary>
  public struct JOBOBJECT_EXTENDED_LIMIT_INFORMATION
  {
    public JOBOBJECT_BASIC_LIMIT_INFORMATION basicInfo;
    IO_COUNTERS counters;
    public IntPtr processMemoryLimit;
    IntPtr m_jobMemoryLimit;
    /// <summary>
    /// Exposes the pointer-sized field as a long. In a 32-bit process, new IntPtr throws
    /// OverflowException for values beyond the 32-bit range.
    /// </summary>
    public long jobMemoryLimit
    {
      get { return m_jobMemoryLimit.ToInt64(); }
      set { m_jobMemoryLimit = new IntPtr(value); }
    }
    public IntPtr peakProcessMemoryUsed;
    public IntPtr peakJobMemoryUsed;
  }


  public static partial class WtsUtils
  {
    public static IntPtr OpenServer(string serverName)
    {
      // The local machine is addressed through IntPtr.Zero, so no server is opened for it.
      if (NetworkUtilities2.IsLocalHost(serverName)) return IntPtr.Zero;
      var hServer = NativeMethods.WTSOpenServer(serverName);
      // A zero handle would address the local server instead of the one asked for.
      if (hServer == IntPtr.Zero)
        throw new ApplicationException("Unable to open RDP server " + serverName + ": " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
      var ppSessionInfo = IntPtr.Zero;
      // The enumeration below serves as a probe. Its result is freed at once, and only a failure
      // matters: it raises an ApplicationException that names the server and the Win32 error text.
      Int32 count = 0;

      // I've tried emulating RS... if we don't do this, it doesn't work (it looks
      // like a connection is made).  Leaving it in for now.

      if (NativeMethods.WTSEnumerateSessions(hServer, 0, 1, ref ppSessionInfo, ref count) == 0)
      {
        var err = new Win32Exception(Marshal.GetLastWin32Error()).Message;
        NativeMethods.WTSCloseServer(hServer);
        throw new ApplicationException("Unable to Enumerate RDP Sessions.  Perhaps not local admin on " + serverName + ": " + err);
      }
      NativeMethods.WTSFreeMemory(ppSessionInfo);

      // The caller owns the returned handle and releases it with CloseServer, as GetSessionCount
      // does.
      return hServer;
    }

    /// <summary>
    /// The value must be exactly four bytes. The buffer comes from the native call and is freed
    /// with WTSFreeMemory once the value has been copied out.
    /// </summary>
    public static int WTSQuerySessionInformationInt(IntPtr serverHandle, int sessionId, WTS_INFO_CLASS info)
    {
      uint iBytesReturned = 0;
      IntPtr pBuffer = IntPtr.Zero;
      if (!NativeMethods.WTSQuerySessionInformationW(
              serverHandle,
              sessionId,
              info,
              out pBuffer,
              out iBytesReturned))
      {
        throw
            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      DebuggingNoTranslate.AlwaysAssert(iBytesReturned == sizeof(int));
      var result = Marshal.ReadInt32(pBuffer, 0);
      NativeMethods.WTSFreeMemory(pBuffer);
      return result;
    }
    /// <summary>
    /// Reads eight bytes as a signed long and casts them to ulong, which keeps the bits: a stored
    /// -1 comes back as 18446744073709551615.
    /// </summary>
    public static ulong WTSQuerySessionInformationUlong(IntPtr serverHandle, int sessionId, WTS_INFO_CLASS info)
    {
      uint iBytesReturned = 0;
      IntPtr pBuffer = IntPtr.Zero;
      if (!NativeMethods.WTSQuerySessionInformationW(
              serverHandle,
              sessionId,
              info,
              out pBuffer,
              out iBytesReturned))
      {
        throw
            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      DebuggingNoTranslate.AlwaysAssert(iBytesReturned == sizeof(ulong));
      var result = Marshal.ReadInt64(pBuffer, 0);
      NativeMethods.WTSFreeMemory(pBuffer);
      return (ulong)result;
    }
    /// <summary>
    /// Follows the same pattern for two-byte values; the cast keeps the bits, so a raw -1 becomes
    /// 65535.
    /// </summary>
    public static ushort WTSQuerySessionInformationUshort(IntPtr serverHandle, int sessionId, WTS_INFO_CLASS info)
    {
      uint iBytesReturned = 0;
      IntPtr pBuffer = IntPtr.Zero;
      if (!NativeMethods.WTSQuerySessionInformationW(
              serverHandle,
              sessionId,
              info,
              out pBuffer,
              out iBytesReturned))
      {
        throw
            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      DebuggingNoTranslate.AlwaysAssert(iBytesReturned == sizeof(ushort));
      var result = (ushort)Marshal.ReadInt16(pBuffer, 0);

      NativeMethods.WTSFreeMemory(pBuffer);
      return result;
    }
    /// <summary>
    /// Copies the buffer into a WTSINFO structure before freeing it; unlike the number readers, it
    /// does not check the returned size.
    /// </summary>
    public static WTSINFO WTSQuerySessionInformationWtsInfo(IntPtr serverHandle, int sessionId, WTS_INFO_CLASS info)
    {
      uint iBytesReturned = 0;
      IntPtr pBuffer = IntPtr.Zero;
      if (!NativeMethods.WTSQuerySessionInformationW(
              serverHandle,
              sessionId,
              info,
              out pBuffer,
              out iBytesReturned))
      {
        throw
            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      var result = (WTSINFO)Marshal.PtrToStructure(pBuffer, typeof(WTSINFO));
      NativeMethods.WTSFreeMemory(pBuffer);
      return result;
    }
    /// <summary>
    /// Reads the buffer as a null-terminated UTF-16 string and copies it into a managed string
    /// before the native memory is freed.
    /// </summary>
    public static string WTSQuerySessionInformationString(IntPtr serverHandle, int sessionId, WTS_INFO_CLASS info)
    {
      uint iBytesReturned = 0;
      IntPtr pBuffer = IntPtr.Zero;
      if (!NativeMethods.WTSQuerySessionInformationW(
              serverHandle,
              sessionId,
              info,
              out pBuffer,
              out iBytesReturned))
      {
        throw
            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      var result = Marshal.PtrToStringUni(pBuffer);
      NativeMethods.WTSFreeMemory(pBuffer);
      return result;
    }

    public static int GetSessionCount(string computerName, bool countConsoleSession,
        System.IO.TextWriter debugLog = null)
    {
      var serverHandle = IntPtr.Zero;
      try
      {
        // If OpenServer throws, serverHandle stays IntPtr.Zero and the finally block still passes
        // it to CloseServer; the local machine also gets this zero handle.
        serverHandle = OpenServer(computerName);
        return GetSessionCount(serverHandle, countConsoleSession, debugLog);
      }
      finally
      {
        CloseServer(serverHandle);
      }
    }
  }
}
