/*
 * Stores window state per chart handle: pinned or MDI mode, screen position and instrument state.
 * WindowManager uses it to rebuild a panel in the same form when a chart handle comes back. An
 * entry stays until it is removed or until ClearObsolete finds that its handle no longer refers to
 * a window.
 */
using BelvaNex.NativeLib;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartOrders.Domain
{

    public class WindowState : IWindowState
    {

        public WindowState()
        {
            // A new state starts unpinned at (0,0) and holds an empty InstrumentState instead of
            // null.
            InstrumentState = new InstrumentState();
        }

        public InstrumentState InstrumentState { get; set; }

        public bool IsPinWindow { get; set; }

        public Point Point { get; set; }

    }


    public class WindowStateCache : IWindowStateCache
    {

        private readonly Dictionary<IntPtr, IWindowState> cache = new Dictionary<IntPtr, IWindowState>();

        private static int ClearDelay = 10;
        /// <summary>
        /// The counter is static, so every cache instance shares the same one.
        /// </summary>
        private static int ClearExecution = 0;

        public IWindowState this[IntPtr key]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown handle; TryGetValue is the lookup
                // that does not throw.
                return cache[key];
            }
        }

        public void Add(IntPtr key, IWindowState value)
        {
            // Adding an existing key overwrites its value instead of throwing.
            if (cache.ContainsKey(key))
            {
                cache[key] = value;
            }
            else
            {
                cache.Add(key, value);
            }


        }

        public bool TryGetValue(IntPtr key, out IWindowState value)
        {
            return cache.TryGetValue(key, out value);
        }

        public void Remove(IntPtr key)
        {
            cache.Remove(key);
        }

        public void ClearObsolete()
        {
            //Check only 1/10th so we can save some CPU
            if (++ClearExecution < ClearDelay) return;

            List<IntPtr> tobeRemoved = new List<IntPtr>();
            

            foreach (KeyValuePair<IntPtr, IWindowState> pair in cache)
            {

                if (!User32.IsWindow(pair.Key)) 
                    tobeRemoved.Add(pair.Key);
            }

            foreach (IntPtr key in tobeRemoved)
            {
                // Keys are removed in a second pass, because changing the dictionary inside the
                // foreach above would throw InvalidOperationException.
                cache.Remove(key);
            }

            ClearExecution = 0;
        }


    }





}
