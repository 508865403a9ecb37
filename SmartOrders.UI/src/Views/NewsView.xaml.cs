/*
 * Popup window around newsContainer that passes saved news ids to INewsService.StoreNews and
 * copies the container's title and size onto the window. Preview mode switches the layout mode and
 * turns off closing and minimizing. The Show, ShowDialog and Hide replacements keep IsShown
 * current. The close button hides the window instead of closing it, and asks for confirmation
 * while news is still unread.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BelvaNex.Forex.Windows.Controls;
using NLog;
using SmartOrders.UI.Views.Controls;

namespace SmartOrders.UI.Views
{
    /// <summary>
    /// Interaction logic for NewsView.xaml
    /// </summary>
    public partial class NewsView : BreWindow
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly INewsService newsService;
        /// <summary>
        /// Selects LayoutMode.Preview rather than Default in CreateLayout and RefreshLayout.
        /// </summary>
        private readonly bool preview;

        public NewsView(INewsService newsService)
        {
            InitializeComponent();

            newsContainer.NewsSaving += NewsContainerNewsSaving;
            newsContainer.TitleChanged += NewsContainerTitleChanged;
            newsContainer.SizeChanged += NewsContainerSizeChanged;

            this.newsService = newsService;
        }

        public NewsView(INewsService newsService, bool preview)
            : this(newsService)
        {
            this.preview = preview;
            this.Closeable = !preview;
            this.Minimizable = !preview;
            this.ShowInTaskbar = false;
            this.Topmost = false;
            Closeable = !preview;
        }

        public bool IsShown { get; private set; }

        /// <summary>
        /// Declared with new, so calls made through a BreWindow or Window reference reach the base
        /// method and leave IsShown as it was. An exception from base.Show is swallowed, and
        /// IsShown stays false.
        /// </summary>
        public new void Show()
        {
            try
            {
                base.Show();
                IsShown = true;
            }
            catch { }
        }

        public new bool? ShowDialog()
        {
            try
            {
                var result = base.ShowDialog();
                IsShown = true;

                return result;
            }
            catch
            {
                // Returned when base.ShowDialog throws; IsShown is not changed in that case.
                return null;
            }
        }

        public new void Hide()
        {
            base.Hide();
            IsShown = false;
        }

        public void CreateLayout(List<INewsInfo> newsInfos)
        {
            newsContainer.CreateLayout(newsInfos, preview ? UI.Views.Controls.LayoutMode.Preview : UI.Views.Controls.LayoutMode.Default);
        }

        public void RefreshLayout()
        {
            newsContainer.RefreshLayout(preview ? UI.Views.Controls.LayoutMode.Preview : UI.Views.Controls.LayoutMode.Default);
        }

        /// <summary>
        /// Hides instead of closing, so the same instance can be shown again with Show.
        /// </summary>
        protected override void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (!newsContainer.ReadAll)
            {
                // Asks only while some news is unread, with No as the default; answering No keeps
                // the window open.
                if (BreDialogBox.Show(this, "Czy na pewno chcesz zamknąć okno z wiadomościami?",
                    "Wiadomości", BreDialogBoxButton.YesNo, BreDialogBoxIcon.Question, MessageBoxResult.No) == MessageBoxResult.No) 
                    return;
            }

            // Marked as read before hiding, so the next close does not ask again unless something
            // resets the flag.
            newsContainer.ReadAll = true;

            try
            {
                Hide();
                newsContainer.Clear();
                IsShown = false;
            }
            catch { }
        }

        protected void NewsContainerNewsSaving(int newsId)
        {
            newsService.StoreNews(newsId);
        }

        protected void NewsContainerTitleChanged(string title)
        {
            this.Title = title;
        }

        protected void NewsContainerSizeChanged(double width, double height)
        {
            // Non-positive sizes are ignored. For a reported height of 400, Height and MaxHeight
            // both become 432, adding the 32 pixels the existing comment gives for the window's
            // own height.
            if (width > 0)
                this.Width = width;

            //32 pikseli na wysokość okna głównego
            if (height > 0)
                this.Height = height + 32.0;
            if (height > 0)
                this.MaxHeight = height + 32.0;
        }
    }
}
