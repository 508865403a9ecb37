/*
 * Drives the news archive view model through paging, saving, selecting and deleting stored news
 * against an in-memory news service, reaching it only through the default WeakReferenceMessenger
 * as its view would. Midway the service's Fail flag turns both fetch and delete into their failure
 * answers. The closing Cleanup call is checked by sending one more load request that must change
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.Config;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;
using Xunit;

namespace SmartOrders.Tests
{
    // The panels' view models (MainViewModelBase and subclasses, AdvancedOrder(s)ViewModel,
    // MDialogMessage) hold WPF types and cannot load under Mono; these flows run through what loads.
    public class PanelFlowTests
    {
        /// <summary>
        /// A news item whose every property is derived from its id, so each assertion can identify
        /// an item by Id alone.
        /// </summary>
        private class News : INewsInfo
        {
            public News(int id) { Id = id; }
            public int Id { get; }
            public DateTime? Date => new DateTime(2024, 1, 1).AddHours(Id);
            public string Title => "news " + Id;
            public int Priority => 0;
            public int Width => 0;
            public int Height => 0;
            public List<INews> NewsSet => new List<INews>();
        }

        // Stands in for the news server's stored-news list.
        private class StoredNews : INewsService
        {
            /// <summary>
            /// Twenty-five items with ids 1 to 25. That is five more than the first page shown, so
            /// a load request has something left to fetch.
            /// </summary>
            public List<INewsInfo> Stored = Enumerable.Range(1, 25).Select(i => (INewsInfo)new News(i)).ToList();
            /// <summary>
            /// When set, fetching returns null and deleting returns false, the two failure answers
            /// the view model must survive.
            /// </summary>
            public bool Fail;

            /// <summary>
            /// Pages by position, so asking past the end yields an empty list rather than an error.
            /// </summary>
            public List<INewsInfo> GetStoredNews(int firstNews, int newsCount) =>
                Fail ? null : Stored.Skip(firstNews).Take(newsCount).ToList();

            /// <summary>
            /// Reports success only if at least one stored item was actually removed.
            /// </summary>
            public bool DeleteStoredNews(IEnumerable<int> ids) => !Fail && Stored.RemoveAll(n => ids.Contains(n.Id)) > 0;

            public event Action AccountSettingsChanged { add { } remove { } }
            public AccountSettings AccountSettings { get; set; }
            public bool AccountSettingsChangedServed => true;
            public void SetAccountSettingsChangedAsServed() { }
            public List<INewsInfo> DownloadNews(ref HttpWebRequest newsRequest, Dispatcher dispatcher) => null;
            public void StoreNews(int newsId) { }
        }

        private static int[] Ids(NewsArchiveWindowViewModel vm) => vm.NewsList.Select(n => n.News.Id).ToArray();

        [Fact]
        public void NewsArchivePagesStoredNewsShowsSavedAndSelectedOnesAndRemovesDeletedOnes()
        {
            var service = new StoredNews();
            // Construction alone fetches the first page and selects its first item.
            var vm = new NewsArchiveWindowViewModel(service);
            Assert.Equal(Enumerable.Range(1, 20), Ids(vm));
            Assert.Equal(1, vm.SelectedNews.News.Id);

            // As NewsArchiveWindowView joins it: SetViewModel -> InitCreateLayout; scrolling to the
            // bottom sends LoadStoredNewsMessage, the news window's save sends NewsSavedMessage.
            vm.InitCreateLayout();
            WeakReferenceMessenger.Default.Send(new LoadStoredNewsMessage());
            // The second request finds nothing past id 25; the exact 1..25 check fails if it
            // appends anything or repeats a page.
            WeakReferenceMessenger.Default.Send(new LoadStoredNewsMessage());
            Assert.Equal(Enumerable.Range(1, 25), Ids(vm));
            WeakReferenceMessenger.Default.Send(new NewsSavedMessage(new News(30)));
            // Saving the same news twice must add it once, at the front, ahead of the previously
            // first item.
            WeakReferenceMessenger.Default.Send(new NewsSavedMessage(new News(30)));
            Assert.Equal(new[] { 30, 1 }, Ids(vm).Take(2));

            var shown = new List<INewsInfo>();
            var view = new object();
            WeakReferenceMessenger.Default.Register<NewsChangedMessage>(view, (r, m) => shown.Add(m.News));
            // With 30 at index 0, index 4 holds id 4; once id 4 is deleted, index 5 holds id 6.
            vm.NewsSelectionChanged.Execute(vm.NewsList[4]);
            vm.DeleteNewsCommand.Execute(null);
            // From here the service refuses, so the second delete must leave id 6 in both lists.
            service.Fail = true;
            vm.NewsSelectionChanged.Execute(vm.NewsList[5]);
            vm.DeleteNewsCommand.Execute(null);
            vm.NewsSelectionChanged.Execute(null);
            // The default messenger is shared, so this recipient must not catch messages that
            // later tests send.
            WeakReferenceMessenger.Default.UnregisterAll(view);

            Assert.Equal(new int?[] { 4, 6, null }, shown.Select(n => n?.Id));
            Assert.DoesNotContain(4, Ids(vm));
            Assert.DoesNotContain(service.Stored, n => n.Id == 4);
            Assert.Contains(6, Ids(vm));                              // the server refused: kept

            // After Cleanup the view model must ignore load requests, even though the service
            // succeeds again and has a new item.
            vm.Cleanup();
            service.Fail = false;
            service.Stored.Add(new News(40));
            WeakReferenceMessenger.Default.Send(new LoadStoredNewsMessage());
            Assert.DoesNotContain(40, Ids(vm));                       // closed window asks no more
        }
    }
}
