/*
 * Installs one native handler for SIGTERM and SIGINT through sigaction, and on delivery logs the
 * sender's pid and starts the agent's stop.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.Utilities.Generic;

namespace RemoteAgentCoreNRA
{
    /// <summary>
    /// Catches SIGTERM and SIGINT (glibc sigaction with SA_SIGINFO) and stops the running agent as /stop does.
    /// </summary>
    public static class SignalHandling
    {
        private const int SIGINT = 2;
        private const int SIGTERM = 15;

        // Native code calls the handler through this delegate: it must stay referenced.
        private static LibStd.SignalHandlerEx s_Handler;

        /// <summary>
        /// Returns 0 on success or the system error of the first sigaction that fails; if SIGTERM
        /// fails, SIGINT is left untouched.
        /// </summary>
        public static int ListenToSignal()
        {
            s_Handler = OnSignal;
            var action = new Sigaction { Handler = s_Handler, Mask = new ulong[16], Flags = SignalFlags.SA_SIGINFO };
            IntPtr pAction = Marshal.AllocHGlobal(Marshal.SizeOf<Sigaction>());
            try
            {
                Marshal.StructureToPtr(action, pAction, false);
                // Clears Mask with sigemptyset at its native offset, so no extra signals are
                // blocked while the handler runs.
                LibStd.SigEmptySet(pAction + (int)Marshal.OffsetOf<Sigaction>(nameof(Sigaction.Mask)));
                foreach (int sig in new[] { SIGTERM, SIGINT })
                {
                    if (LibStd.SigAction(sig, pAction, IntPtr.Zero) != 0)
                    {
                        return Marshal.GetLastSystemError();
                    }
                }
                return 0;
            }
            finally
            {
                // sigaction has already copied the action, so the buffer is freed on every path.
                Marshal.FreeHGlobal(pAction);
            }
        }

        private static void OnSignal(int sig, IntPtr info, IntPtr ucontext)
        {
            var sigInfo = Marshal.PtrToStructure<siginfo_t>(info);
            DebuggingNoTranslate.OutputDebugString("Signal {0} from pid {1}: stopping the agent", sig, sigInfo.si_pid);
            // The stop runs on a background thread, so the handler returns without waiting for it.
            new Thread(LorsaliaCloudConnectRemoteAgentServiceNRA.StopNow) { IsBackground = true }.Start();
        }
    }
}
