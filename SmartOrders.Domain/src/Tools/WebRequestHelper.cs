/*
 * Wraps synchronous HttpWebRequest calls so that network failures come back as false or a finished
 * task rather than as exceptions. Both TryGetResponse overloads hand any response they get to the
 * caller undisposed, while SendRequestAsync disposes it.
 */
using System.Net;
using System.Threading.Tasks;
using NLog;

namespace SmartOrders.Domain.Tools
{
    public static class WebRequestHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any exception is swallowed and reported as false with a null response.
        /// </summary>
        public static bool TryGetResponse(string uri, out HttpWebResponse response)
        {
            // Assigned before the try so the out parameter is set on every path; if GetResponse
            // throws, it stays null.
            response = null;
            try
            {
                log.Debug($"Trying to get file from url{uri}");
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                webRequest.AllowWriteStreamBuffering = false;
                response = (HttpWebResponse)webRequest.GetResponse();
                return response != null;
            }
            catch { }
            // Reached only after an exception, because success returns inside the try.
            log.Debug($"response != null {response != null}");
            return false;
        }

        /// <summary>
        /// Takes a request the caller has already configured, and swallows errors like the URI
        /// overload, but logs nothing.
        /// </summary>
        public static bool TryGetResponse(HttpWebRequest request, out HttpWebResponse response)
        {
            response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                return response != null;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Fire and forget: the response is disposed without being returned, and errors are
        /// swallowed.
        /// </summary>
        public static Task SendRequestAsync(HttpWebRequest request)
        {
            // Runs the blocking GetResponse on a thread-pool task, which never faults because the
            // catch swallows every exception.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) { }
                }
                catch { }
            });
        }
    }
}
