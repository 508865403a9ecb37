using System;

namespace BelvaNex.Forex.Collections
{
    // This class should not be static, because otherwise it will not
    // get threaded call-safe. Eg
    // Static               :   Non-static
    // [call A]             :   [call A]
    // [call B]             :   [call B]
    // [time passes]        :   [time passes]
    // [call A restores     :   [call B restores
    //  cached value]        :    cached value]

    /// <summary>
    /// Meant to precisely cache functions which return some values, not coded to be
    /// cacheable on a concurrency scale. Idea is that it runs some specified function, caches
    /// the result properly and provides it to all callers.
    /// </summary>
    /// <typeparam name="T">Type of data we're caching</typeparam>
    public class Cacheable<T> where T : class
    {
        private readonly Func<T> _func;
        private readonly TimeSpan _cacheInterval;

        private T _result;
        private DateTime _lastCached;

        private Object _lock;

        /// <summary>
        /// Gets cached result, provided cache timeout has not passed, initialization
        /// time is 0 - since it's always invalid
        /// </summary>
        public T Result
        {
            get
            {
                // The check runs outside the lock, so several callers can refresh at once and each
                // runs _func.
                if (_result == null || DateTime.Now - _lastCached > _cacheInterval)
                {
                    lock (_lock)
                    {
                        // The time is taken before _func runs, so a slow function shortens the
                        // effective cache period.
                        _lastCached = DateTime.Now;
                        // A null result is never cached, so _func runs again on every read until
                        // it returns non-null.
                        _result = _func();
                    }
                }

                return _result;
            }
        }

        public Cacheable(Func<T> func, TimeSpan cacheInterval)
        {
            _func = func;
            _cacheInterval = cacheInterval;

            _lock = new Object();
        }
    }
}
