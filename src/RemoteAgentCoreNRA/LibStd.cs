/*
 * Declares bindings into the C library for installing POSIX signal handlers, plus managed mirrors
 * of struct sigaction and siginfo_t. A caller fills a Sigaction, clears and fills its mask through
 * SigEmptySet and SigAddSet on unmanaged memory, and passes a pointer to it to SigAction. With
 * SA_SIGINFO set, the handler receives the signal number and pointers to a siginfo_t and the
 * machine context.
 */
using System;
using System.Runtime.InteropServices;

namespace RemoteAgentCoreNRA
{
    internal static class LibStd
    {
        private const string LibName = "c";

        /// <summary>
        /// act and oldact are raw pointers, so a Sigaction must first be marshaled to unmanaged
        /// memory; either may be zero, and a return of -1 reports failure.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint="sigaction")]
        internal static extern int SigAction(
            int sig,
            IntPtr act,
            IntPtr oldact);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint="sigemptyset")]
        internal static extern int SigEmptySet(
            IntPtr mask);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl, EntryPoint="sigaddset")]
        internal static extern int SigAddSet(
            IntPtr mask,
            int sig);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SaRestorer();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SignalHandlerEx(int sig, IntPtr info, IntPtr ucontext);
    }

    internal struct Sigaction
    {
        /// <summary>
        /// Keep the delegate behind Handler referenced while the handler is installed, because
        /// native code holds only its function pointer.
        /// </summary>
        public LibStd.SignalHandlerEx Handler;
        /// <summary>
        /// Sixteen 64-bit words, 1024 signal bits, stored inline in the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public ulong[] Mask;
        public int Flags;
        public LibStd.SaRestorer sa_restorer;
    }

    public static class SignalFlags
    {
        public const int SA_NOCLDSTOP = 0x00000001;
        public const int SA_NOCLDWAIT = 0x00000002;
        public const int SA_SIGINFO = 0x00000004;
    }

    internal struct siginfo_t
    {
        public int si_signo;
        public int si_errno;
        public int si_code;
        public int __pad0;
        public int si_pid;
        public uint si_uid;
        public int si_status;
        /// <summary>
        /// Seven named ints plus 25 padding ints make 32 four-byte fields, 128 bytes in all.
        /// </summary>
        public int padding1;
        public int padding2;
        public int padding3;
        public int padding4;
        public int padding5;
        public int padding6;
        public int padding7;
        public int padding8;
        public int padding9;
        public int padding10;
        public int padding11;
        public int padding12;
        public int padding13;
        public int padding14;
        public int padding15;
        public int padding16;
        public int padding17;
        public int padding18;
        public int padding19;
        public int padding20;
        public int padding21;
        public int padding22;
        public int padding23;
        public int padding24;
        public int padding25;
    }
}
