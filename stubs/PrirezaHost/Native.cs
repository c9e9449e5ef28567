// Stand-in host: the C# side of the native stand-in library (stubs/host/host.c).
using System;
using System.Runtime.InteropServices;

namespace PrirezaHost
{
    /// <summary>
    /// Calls into the native stand-in library: installs the host's handler, finds the callbacks that the
    /// plug-ins registered and calls them (through native code, so each runs in its own app domain).
    /// </summary>
    public static class Native
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate long Handler(IntPtr name, IntPtr args, int count);

        [DllImport("PluginCore")]
        public static extern void HostSetHandler(Handler handler);

        [DllImport("PluginCore")]
        public static extern IntPtr HostGetCallback([MarshalAs(UnmanagedType.LPStr)] string name, int domain);

        [DllImport("PluginCore")]
        public static extern void HostForgetDomain(int domain);

        [DllImport("PluginCore")]
        private static extern long HostCall(IntPtr fn, long a0, long a1, long a2, long a3, long a4,
                                            long a5, long a6, long a7, long a8, long a9);

        /// <summary>Calls a native function pointer with integer or pointer arguments; returns the raw result.</summary>
        public static long Call(IntPtr fn, params long[] args)
        {
            long[] a = new long[10];
            Array.Copy(args, a, args.Length);
            return HostCall(fn, a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9]);
        }

        /// <summary>A UTF-8 copy of a string in native memory; free it with <see cref="Free"/>.</summary>
        public static long Utf8(string s)
        {
            return s == null ? 0 : Marshal.StringToHGlobalAnsi(s).ToInt64();
        }

        public static void Free(long p)
        {
            if (p != 0)
                Marshal.FreeHGlobal(new IntPtr(p));
        }

        public static string Str(long p)
        {
            return p == 0 ? null : Marshal.PtrToStringAnsi(new IntPtr(p));
        }

        /// <summary>Hands a string to a string-return callback that a plug-in passed in.</summary>
        public static void SetString(long callback, string s)
        {
            long p = Utf8(s);
            try { Call(new IntPtr(callback), p); }
            finally { Free(p); }
        }
    }
}
