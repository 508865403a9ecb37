/*
 * Window class description with ANSI strings; with no StructLayout, fields still lay out
 * sequentially and strings marshal as ANSI by default.
 */
using System;
using System.Runtime.InteropServices;

namespace BelvaNex.NativeLib.Structures
{
    public struct WndClassExA
    {
        public Int32 CbSize;
        public Int32 Style;
        /// <summary>
        /// Marshaled as a function pointer, so the delegate must stay reachable while native code
        /// may call it.
        /// </summary>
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
