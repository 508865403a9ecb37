/*
 * Names five Int32 resize states, from Restored (0) through MaxHide (4).
 */
using System;

namespace BelvaNex.NativeLib.Structures
{
    public enum WindowSize
        : Int32
    {
        Restored
            = 0,
        Minimized
            = 1,
        Maximized
            = 2,
        MaxShow
            = 3,
        MaxHide
            = 4
    }
}
