/*
 * Declares news downloading, local news storage, and account settings with a change event and a
 * served flag. The flag is cleared through SetAccountSettingsChangedAsServed.
 */
using SmartOrders.Config;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using SmartOrders.Data;

namespace SmartOrders
{
    public interface INewsService
    {
        event Action AccountSettingsChanged;

        AccountSettings AccountSettings { get; set; }
        bool AccountSettingsChangedServed { get; }
        void SetAccountSettingsChangedAsServed();

        /// <summary>
        /// The request is passed by ref, so the method can replace the caller's request variable.
        /// </summary>
        List<INewsInfo> DownloadNews(ref HttpWebRequest newsRequest, Dispatcher dispatcher);
        void StoreNews(int newsId);
        List<INewsInfo> GetStoredNews(int firstNews, int newsCount);
        bool DeleteStoredNews(IEnumerable<int> newsIdsToDelete);
    }
}
