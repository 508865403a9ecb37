/*
 * Thin wrappers over HttpWebRequest that turn any exception from sending a request into a false
 * result or a quietly finished task. Callers branch on a bool instead of catching, and they own
 * any response handed back, which they must dispose.
 */
using NLog;
using System.Net;
using System.Threading.Tasks;

namespace SmartOrders.SmartUpdate.Helpers
{
    static class WebRequestHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        public static bool TryGetResponse(string uri, out HttpWebResponse response)
        {
            response = null;
            try
            {
                log.Debug(string.Format("Trying to get file from url{0}", uri));
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowWriteStreamBuffering = false;
                response = (HttpWebResponse)request.GetResponse();
                // GetResponse throws on transport errors and on non-success HTTP status codes, so
                // those land in the catch and give false with response still null.
                return response != null;
            }
            catch
            {

            }
            log.Debug(string.Format("response != null {0}",response != null
                ));
            return false;
        }

        public static bool TryGetResponse(HttpWebRequest request, out HttpWebResponse response)
        {
            response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                return response != null;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Sends the request on a separate task and disposes the response at once, so only the call
        /// itself matters; any failure is swallowed and the task still completes normally.
        /// </summary>
        public static Task SendRequestAsync(HttpWebRequest request)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                    }
                }
                catch
                {
                }
            });
        }
    }
}
