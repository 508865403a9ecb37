/*
 * Same field order as the ANSI form, but explicitly sequential with Unicode strings.
 */
using System;
using System.Runtime.InteropServices;

namespace BelvaNex.NativeLib.Structures
{
    /// <summary>
    /// CharSet.Unicode makes MenuName and ClassName marshal as UTF-16 pointers.
    /// </summary>
    [StructLayout
        (LayoutKind.Sequential,
         CharSet
            = CharSet.Unicode)]
    public struct WndClassExW
    {
        /// <summary>
        /// Holds this struct's marshaled byte size, which differs between 32- and 64-bit processes.
        /// </summary>
        public Int32 CbSize;
        public Int32 Style;
        [MarshalAs
                (UnmanagedType.FunctionPtr)]
        public WndProc WndProc;
        public Int32 ClassExtraBytes;
        public Int32 WndExtraBytes;
        public IntPtr HInstance;
        public IntPtr HIcon;
        public IntPtr HCursor;
        public IntPtr HbrBackground;
        public String MenuName;
        public String ClassName;
        public IntPtr HIconSmall;
    }
}
