/*
 * Sends the app's requests to the news server over HTTP: it downloads available news, reads a
 * user's stored news, stores one news item and deletes stored items. Each request method collects
 * login and isDemo from accountSettings under the mutex, plus its own values. CreateWebRequest
 * then joins these as key=value pairs and Base64-encodes them. The result goes into the query
 * string, or for PUT into a plain-text body. Every request carries a guid cookie holding the
 * configured customer guid, and DownloadNews saves a guid cookie returned by the server back into
 * the configuration so that later requests send it. Setting AccountSettings raises
 * AccountSettingsChanged and clears AccountSettingsChangedServed until
 * SetAccountSettingsChangedAsServed is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SmartOrders.Domain;

/// <summary>
/// Klasa obslugujaca wysylanie odebranie wiadomosci od serwera.
/// </summary>
public class NewsService : INewsService
{
    #region constructors

    public NewsService(ISOConfig soConfig)
    {
        this.soConfig = soConfig;
        // The assembly version of INewsManager is sent as clientVersion with every DownloadNews
        // request.
        currentVersion = typeof(INewsManager).Assembly.GetName().Version!;
        // The flag starts as served, so it becomes false only after the AccountSettings setter
        // runs.
        AccountSettingsChangedServed = true;
    }

    #endregion
    // Holds the object to lock
    private object mutex = new();
    
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    #region fields

    private const string DeleteMethod = "DELETE";
    private const string GetMethod = "GET";
    private const string PutMethod = "PUT";
    private readonly System.Version currentVersion;
    private readonly ISOConfig soConfig;
    private Config.AccountSettings accountSettings;

    #endregion

    #region events

    /// <summary>
    /// Zdarzenie wybuchajace przy zmianie ustawien konta
    /// </summary>
    public event Action AccountSettingsChanged;

    #endregion

    #region properties

    /// <summary>
    /// Ustawienia obecnego konta
    /// </summary>
    public Config.AccountSettings AccountSettings
    {
        get => accountSettings;
        set
        {
            lock (mutex)
            {
                accountSettings = value;
                // The value and the flag change together under the lock, while the event is raised
                // after the lock is left, so handlers run without holding it.
                AccountSettingsChangedServed = false;
            }

            OnAccountSettingsChanged();
        }
    }

    /// <summary>
    /// Informacja o tym czy zdarzenie zmiany ustawien zostal obsluzone.
    /// </summary>
    public bool AccountSettingsChangedServed { get; private set; }

    #endregion
    #region public methods

    /// <summary>
    /// Pobiera listę dostępnych wiadomości.
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<INewsInfo> DownloadNews(ref HttpWebRequest newsRequest,
        Dispatcher dispatcher)
    {
        HttpWebResponse response = null;
        var subParams = new Dictionary<string, string>();

        // Invoke blocks until the dispatcher thread has filled subParams, so the dictionary is
        // complete before the request is built below.
        dispatcher.Invoke(() =>
        {
            lock (mutex)
            {
                StoreBaseAccountSettingsParams(subParams, accountSettings);
                subParams.Add("channels", ((int)soConfig.NewsSettings.Channels).ToString());
                subParams.Add("clientVersion", currentVersion.ToString());
            }
        }, DispatcherPriority.Background);

        // The request is written back through the ref parameter before it is sent, so the caller
        // holds it while the response is awaited; extendTimeout raises its timeout to 360000 ms.
        newsRequest = CreateWebRequest(GetMethod, "getNewsParam", subParams, true);

        if (Tools.WebRequestHelper.TryGetResponse(newsRequest, out response))
        {
            try
            {
                var guid = response.Cookies["guid"];
                if (guid != null)
                {
                    if (Guid.TryParse(guid.Value, out Guid customerGuid))
                    {
                        // BeginInvoke queues the save on the dispatcher without waiting, so
                        // parsing the news continues at once.
                        dispatcher.BeginInvoke(new Action(() =>
                        {
                            soConfig.CustomerGuid = customerGuid;
                            soConfig.Save();
                        }), DispatcherPriority.Background);
                    }
                }
                var doc = XDocument.Load(response.GetResponseStream());
                if (NewsLoader.ValidateDocument(doc))
                    return NewsLoader.LoadAll(doc);
            }
            catch (XmlException)
            {
                // An XML parse failure, such as an empty body, is treated as having no new news,
                // and the method returns null.
                log.Info("Brak nowych wiadomości");
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading response stream: DownloadNews");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
            finally
            {
                // The finally block also runs after the return inside try, so the response is
                // closed on every path.
                response?.Close();
            }
        }

        // Null means no response, a document that failed validation, or a read error, rather than
        // an empty list.
        return null;
    }

    /// <summary>
    /// Przechowuje wybraną wiadomość.
    /// </summary>
    /// <param name="newsId"></param>
    public void StoreNews(int newsId)
    {
        var subParams = new Dictionary<string, string>();
        lock (mutex)
        {
            StoreBaseAccountSettingsParams(subParams, accountSettings);
            subParams.Add("newsId", newsId.ToString());
        }

        // For PUT the param name is not used, because CreateNewsUri adds no query string and
        // CreateWebRequest writes the encoded values into the body.
        var request = CreateWebRequest(PutMethod, string.Empty, subParams, false);

        try
        {
            // The task is handed to Ignore rather than awaited, so StoreNews returns without
            // waiting for the server's answer.
            Tools.WebRequestHelper.SendRequestAsync(request).Ignore();
        }
        catch (Exception ex)
        {
            log.Debug("Error while sending new request: StoreNews");
            log.Error(ex.Message);
            log.Error(ex.StackTrace);
        }
    }

    /// <summary>
    /// Pobiera wiadomości użytkownika.
    /// </summary>
    /// <param name="firstNews">Pierwsza wiadomość</param>
    /// <param name="newsCount">Ilość wiadomości do pobrania od pierwszej włącznie.</param>
    /// <returns></returns>
    public System.Collections.Generic.List<INewsInfo> GetStoredNews(int firstNews, int newsCount)
    {
        var subParams = new Dictionary<string, string>();
        lock (mutex)
        {
            StoreBaseAccountSettingsParams(subParams, accountSettings);
            subParams.Add("firstNews", firstNews.ToString());
            subParams.Add("newsCount", newsCount.ToString());
        }

        // No extendTimeout here, so the request keeps HttpWebRequest's default timeout.
        var request = CreateWebRequest(GetMethod, "getStoredNewsParam", subParams);

        if (Tools.WebRequestHelper.TryGetResponse(request, out HttpWebResponse response))
        {
            try
            {
                var doc = XDocument.Load(response.GetResponseStream());
                if (NewsLoader.ValidateDocument(doc))
                    return NewsLoader.LoadAll(doc);
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading response stream: GetStoredNews");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
            finally
            {
                response?.Close();
            }
        }

        return null;
    }

    /// <summary>
    /// Usuwa wiadomości użytkownika.
    /// </summary>
    /// <param name="newsIdsToDelete"></param>
    /// <returns></returns>
    public bool DeleteStoredNews(IEnumerable<int> newsIdsToDelete)
    {
        // An empty list returns false without contacting the server.
        if (!newsIdsToDelete.Any()) return false;

        var tmpIds = string.Empty;
        // Example: ids 3 and 7 build "3,7,", and the Trim on the next block leaves "3,7".
        foreach (var newsId in newsIdsToDelete) { tmpIds += newsId.ToString() + ","; }

        var subParams = new Dictionary<string, string>();
        lock (mutex)
        {
            StoreBaseAccountSettingsParams(subParams, accountSettings);
            subParams.Add("newsIdsToDelete", tmpIds.Trim(','));
        }

        var request = CreateWebRequest(DeleteMethod, "deleteStoredNewsParam", subParams);

        if (Tools.WebRequestHelper.TryGetResponse(request, out HttpWebResponse response))
        {
            try
            {
                using (var body = response.GetResponseStream())
                {
                    var reader = new StreamReader(body, Encoding.UTF8);
                    var jsonResponse = reader.ReadToEnd();
                    // The body must be a literal such as "true" or "False"; any other text makes
                    // bool.Parse throw, which is logged and the method returns false.
                    return bool.Parse(jsonResponse);
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error while reading response stream: RemovedStoredNews");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
            finally
            {
                response?.Close();
            }
        }

        return false;
    }

    #endregion

    #region private methods

    private void StoreBaseAccountSettingsParams(Dictionary<string, string> subParams,
        Config.AccountSettings accountSettings)
    {
        // accountSettings is dereferenced without a check, so it must be set before any request
        // method is called.
        subParams.Add("login", accountSettings.AccountNumber.ToString());
        subParams.Add("isDemo", accountSettings.IsDemo.ToString());
    }

    #endregion

    #region protected methods

    protected virtual void OnAccountSettingsChanged()
    {
        // Copying the delegate first keeps a handler that unsubscribes between the check and the
        // call from causing a null invocation.
        var accountSettingsChanged = AccountSettingsChanged;
        if (accountSettingsChanged != null)
        {
            accountSettingsChanged();
        }
    }

    #endregion

    private HttpWebRequest CreateWebRequest(string method, string param, Dictionary<string, string> subParams,
        bool extendTimeout = false)
    {
        var encodedParamValue = string.Empty;
        // With no parameters the value stays empty, so the query ends in "param=".
        if (subParams.Any())
        {
            encodedParamValue = EncodeParamsToBase64(subParams, encodedParamValue);
        }

        var newsUri = CreateNewsUri(method, param, encodedParamValue);

        var cookieContainer = CreateCookieContainer();
        var newsRequest = PrepareWebRequest(method, extendTimeout, newsUri, cookieContainer);

        if (method.Equals(PutMethod, StringComparison.OrdinalIgnoreCase))
        {
            // Only PUT gets a body, matching CreateNewsUri, which leaves the query off for PUT.
            SetRequestBody(newsRequest, encodedParamValue);
        }

        return newsRequest;
    }

    private static void SetRequestBody(HttpWebRequest newsRequest, string encodedParamValue)
    {
        var ascii = new ASCIIEncoding();
        var bytes = ascii.GetBytes(encodedParamValue);

        newsRequest.ContentType = "text/plain";
        // ContentLength is set before the stream is opened because write buffering is turned off
        // in PrepareWebRequest.
        newsRequest.ContentLength = bytes.Length;

        using (var requestStream = newsRequest.GetRequestStream())
        {
            requestStream.Write(bytes, 0, bytes.Length);
        }
    }

    private string CreateNewsUri(string method, string param, string encodedParamValue)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(soConfig.NewsSettings.NewsInfoUri);
        if (!method.Equals(PutMethod, StringComparison.OrdinalIgnoreCase))
        {
            stringBuilder.Append("?");
            stringBuilder.Append(param);
            stringBuilder.Append("=");
            stringBuilder.Append(encodedParamValue);
        }

        return stringBuilder.ToString();
    }

    private CookieContainer CreateCookieContainer()
    {
        var cookieContainer = new CookieContainer();
        // When no customer guid is stored yet, Guid.Empty is sent, and DownloadNews may store the
        // guid the server returns.
        var cookie = new Cookie("guid",
            soConfig.CustomerGuid.HasValue ? soConfig.CustomerGuid.ToString() : Guid.Empty.ToString());
        cookieContainer.Add(new Uri(soConfig.NewsSettings.NewsInfoUri), cookie);
        return cookieContainer;
    }

    private static string EncodeParamsToBase64(Dictionary<string, string> subParams, string encodedParamValue)
    {
        var paramValueBuilder = new StringBuilder();
        foreach (var subParam in subParams)
        {
            // Example: login=123 and isDemo=False give "login=123&isDemo=False&"; the trailing '&'
            // is trimmed before the UTF-8 bytes are Base64-encoded.
            paramValueBuilder.Append(subParam.Key + "=" + subParam.Value + "&");
        }

        var bytes = Encoding.UTF8.GetBytes(paramValueBuilder.ToString().TrimEnd('&'));
        encodedParamValue = Convert.ToBase64String(bytes);

        return encodedParamValue;
    }

    private static HttpWebRequest PrepareWebRequest(string method, bool extendTimeout, string newsUri,
        CookieContainer cookieContainer)
    {
        var newsRequest = (HttpWebRequest)WebRequest.Create(newsUri);
        newsRequest.Method = method;
        newsRequest.AllowWriteStreamBuffering = false;
        newsRequest.CookieContainer = cookieContainer;
        // 360000 ms is six minutes; other requests keep the default.
        if (extendTimeout)
            newsRequest.Timeout = 360000;
        newsRequest.Accept = "text/plain";

        return newsRequest;
    }

    /// <summary>
    /// Called by the handler side once it has reacted, so the flag reads true until the next
    /// settings change.
    /// </summary>
    public void SetAccountSettingsChangedAsServed()
    {
        AccountSettingsChangedServed = true;
    }
}
