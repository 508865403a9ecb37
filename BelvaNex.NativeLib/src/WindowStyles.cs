/*
 * Bit flags for window styles, where composite members are ORed from single bits and some names
 * are aliases sharing the same bit, so a combined value cannot tell which alias was meant.
 */
using System;

namespace BelvaNex.NativeLib.Structures
{
    [Flags]
    public enum WindowStyles
        : Int32
    {
        Overlapped
            = 0x00000000,
        /// <summary>
        /// The high bit exceeds Int32.MaxValue, so the cast must be unchecked and Popup is
        /// negative.
        /// </summary>
        Popup
            = unchecked((Int32)0x80000000),
        Child
            = 0x40000000,
        Disabled
            = 0x08000000,
        ThickFrame
            = 0x00040000,
        TabStop
            = 0x00010000,
        Group
            = 0x00020000,
        Visible
            = 0x10000000,
        /// <summary>
        /// Works out to 0x40000|0x20000|0x10000|0x80000|0xC00000 = 0x00CF0000; SizeBox repeats
        /// ThickFrame, adding nothing.
        /// </summary>
        OverlappedWindow
            = ThickFrame | Group | TabStop | SizeBox | SysMenu | Caption,
        PopupWindow
            = Popup | Border | SysMenu,
        ChildWindow
            = Child,
        TiledWindow
            = Overlapped | ThickFrame | Group | TabStop | SizeBox | SysMenu | Caption,
        Tiled
            = Overlapped,
        Iconic
            = Minimize,
        SizeBox
            = ThickFrame,
        Minimize
            = 0x20000000,
        /// <summary>
        /// Same bit as Group, as MaximizeBox is TabStop, so HasFlag cannot separate them.
        /// </summary>
        MinimizeBox
            = Group,
        Maximize
            = 0x01000000,
        MaximizeBox
            = TabStop,
        ClipSiblings
            = 0x04000000,
        ClipChildren
            = 0x02000000,
        HorizontalScroll
            = 0x00100000,
        VerticalScroll
            = 0x00200000,
        DialogFrame
            = 0x00400000,
        Border
            = 0x00800000,
        /// <summary>
        /// 0x00400000|0x00800000 gives 0x00C00000.
        /// </summary>
        Caption
            = DialogFrame | Border,
        SysMenu
            = 0x00080000
    }
}
