/*
 * Declares two kernel32 imports: the calling thread's id, and a loaded module's handle looked up
 * by name.
 */
using System;
using System.Runtime.InteropServices;

namespace BelvaNex.NativeLib
{
    public static class Kernel32
    {
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string moduleName);
    }
}
