using System;

namespace Lorsalia.Utilities.Generic
{
    public sealed partial class Handle
    {
        /// <summary>
        /// Dispose and the finalizer both only release the native handle, once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_Handle != IntPtr.Zero && m_Handle != INVALID_HANDLE_VALUE)
            {
                NativeMethods.CloseHandle(m_Handle);
                m_Handle = IntPtr.Zero;
            }
        }
    }
}
