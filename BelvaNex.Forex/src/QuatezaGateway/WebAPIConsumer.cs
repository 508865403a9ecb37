/*
 * Calls a JSON web API over HTTP GET: the URL is built from Url, the controller, the action and
 * the parameters joined by slashes, the response is read as a string with the configured Encoding,
 * deserialized with Json.NET into T and passed to the optional callback before being returned.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;

namespace BelvaNex.Forex.QuatezaGateway
{
    public class WebAPIConsumer : IWebAPIConsumer
    {
        public string Url { get; set; }
        public Encoding Encoding { get; set; }

        public WebAPIConsumer()
        {
            Url = "http://203.0.113.11/promakgateway/";
            Encoding = Encoding.UTF8;
        }

        public T Get<T>(string controller, string controllertAction, Action<T> deserializeAction = null, params string[] param) where T : new()
        { 
            // E.g. controller rates, action get and params EUR and PLN give Url +
            // rates/get/EUR/PLN; no params leave a trailing slash.
            var url = Url + controller + "/" + controllertAction + "/" + string.Join("/", param);

            var client = new WebClient();
            client.Encoding = Encoding;
            var downloadedString = client.DownloadString(url);
            var result = JsonConvert.DeserializeObject<T>(downloadedString);
           
            if(deserializeAction != null)
            {
                deserializeAction(result);
            }

            return result;
        }
    }
}
