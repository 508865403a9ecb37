using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;

namespace SmartOrders.UI.ViewModels
{
    /// <summary>
    /// Stored news for the archive window, read from the news service a page at a time. A
    /// non-empty InitMessage after construction means there is nothing to show (InitError: the
    /// read failed).
    /// </summary>
    public class NewsArchiveWindowViewModel : ViewModel
    {
        private const int PageSize = 20;

        private readonly INewsService newsService;
        private NewsItemViewModel selectedNews;

        public ObservableCollection<NewsItemViewModel> NewsList { get; private set; }
        public string InitMessage { get; private set; }
        public bool InitError { get; private set; }
        public RelayCommand<NewsItemViewModel> NewsSelectionChanged { get; private set; }
        public RelayCommand DeleteNewsCommand { get; private set; }

        public NewsArchiveWindowViewModel(INewsService newsService)
        {
            this.newsService = newsService;
            NewsList = new ObservableCollection<NewsItemViewModel>();
            NewsSelectionChanged = new RelayCommand<NewsItemViewModel>(OnNewsSelectionChanged);
            DeleteNewsCommand = new RelayCommand(OnDeleteNewsCommand);

            if (!LoadNextPage())
            {
                InitError = true;
                InitMessage = "Nie udało się pobrać zapisanych wiadomości.";
            }
            else if (NewsList.Count == 0)
            {
                InitMessage = "Brak zapisanych wiadomości.";
            }
            else
            {
                SelectedNews = NewsList[0];
            }
        }

        public NewsItemViewModel SelectedNews
        {
            get { return selectedNews; }
            set
            {
                if (selectedNews != value)
                {
                    selectedNews = value;
                    RaisePropertyChanged(() => SelectedNews);
                }
            }
        }

        /// <summary>
        /// Called by the window once it shows SelectedNews. From then on the archive answers the
        /// window's requests for more news and takes in news saved from the news window.
        /// </summary>
        public void InitCreateLayout()
        {
            WeakReferenceMessenger.Default.Register<LoadStoredNewsMessage>(this, OnLoadStoredNewsMessage);
            WeakReferenceMessenger.Default.Register<NewsSavedMessage>(this, OnNewsSavedMessage);
        }

        public override void Cleanup()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        /// <summary>
        /// Appends the next page, skipping news already listed. Returns false when the service
        /// could not read it.
        /// </summary>
        private bool LoadNextPage()
        {
            var page = newsService.GetStoredNews(NewsList.Count, PageSize);
            if (page == null)
                return false;

            foreach (var news in page.Where(n => NewsList.All(item => item.News.Id != n.Id)))
                NewsList.Add(new NewsItemViewModel(news));
            return true;
        }

        private void OnLoadStoredNewsMessage(object sender, LoadStoredNewsMessage msg)
        {
            LoadNextPage();
        }

        private void OnNewsSavedMessage(object sender, NewsSavedMessage msg)
        {
            if (msg.News != null && NewsList.All(item => item.News.Id != msg.News.Id))
                NewsList.Insert(0, new NewsItemViewModel(msg.News));
        }

        private void OnNewsSelectionChanged(NewsItemViewModel item)
        {
            SelectedNews = item;
            WeakReferenceMessenger.Default.Send(new NewsChangedMessage(item?.News));
        }

        /// <summary>
        /// Removes the selected news from the list once the service confirms the delete.
        /// </summary>
        private void OnDeleteNewsCommand()
        {
            var item = SelectedNews;
            if (item != null && newsService.DeleteStoredNews(new[] { item.News.Id }))
                NewsList.Remove(item);
        }
    }

    /// <summary>
    /// One stored news item in the archive list.
    /// </summary>
    public class NewsItemViewModel
    {
        public INewsInfo News { get; private set; }

        public NewsItemViewModel(INewsInfo news)
        {
            News = news;
        }
    }
}
