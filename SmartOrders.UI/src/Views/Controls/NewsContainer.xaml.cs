/*
 * Shows a list of news items one at a time, and builds the WPF elements for each item in code: a
 * bold title, a description with links, and pictures. The public CreateLayout sorts the items and
 * resets the paging state. It sizes the control to the largest item unless the layout is Mailbox,
 * then renders the first item. Save and Trash record the shown item, raise NewsSaving and a
 * NewsSavedMessage on save, and move to the next item. Previous and Next only move the index.
 * selectedNewsIndex, currentNews and savedOrDiscardedNews are shared by every handler, so
 * CreateLayout must run before any button is used.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Views.WindowsControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace SmartOrders.UI.Views.Controls
{
    public partial class NewsContainer
    {
        /// <summary>
        /// Sorted copy of the list passed to CreateLayout, so the caller's list keeps its order;
        /// selectedNewsIndex indexes into this copy.
        /// </summary>
        private List<INewsInfo> newsInfos;
        /// <summary>
        /// Zero-based position of the shown item in newsInfos; the page text shows it plus one.
        /// </summary>
        private int selectedNewsIndex;

        /// <summary>
        /// Layout mode from the last CreateLayout: Mailbox skips resizing, and only Default shows
        /// Save and Trash.
        /// </summary>
        private LayoutMode layoutMode;

        public event Action<int> NewsSaving;
        public event Action<string> TitleChanged;
        /// <summary>
        /// Hides FrameworkElement.SizeChanged and carries the largest item width and height, not
        /// the measured layout size.
        /// </summary>
        public new event Action<double, double> SizeChanged;

        /// <summary>
        /// True for a single-item list, or once the last item has been shown; only CreateLayout
        /// with more than one item sets it back to false.
        /// </summary>
        public bool ReadAll { get; set; }

        /// <summary>
        /// Id, not index, of the shown item; NewsAction uses it to find the item to send and to
        /// mark it handled.
        /// </summary>
        private int currentNews;

        /// <summary>
        /// Ids saved or trashed since the last CreateLayout; while the shown item's Id is here,
        /// Save and Trash stay hidden.
        /// </summary>
        private readonly List<int> savedOrDiscardedNews = [];

        public NewsContainer()
        {
            InitializeComponent();
            
            trashButton.Click += TrashButtonClick;
            saveButton.Click += SaveButtonClick;
            previousButton.Click += PreviousButtonClick;
            nextButton.Click += NextButtonClick;
        }
        
        protected virtual void OnNewsSaving(int newsId)
        {
            NewsSaving?.Invoke(newsId);
        }

        /// <summary>
        /// With a date the text reads "yyyy-MM-dd HH:mm : title". An empty title leaves just the
        /// date, and with no date the title stands alone. Nothing is formatted when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnTitleChanged(DateTime? date, string title)
        {
            if (TitleChanged != null)
            {
                var dateAndTitle = date != null ? $"{date:yyyy-MM-dd HH:mm}" + (!string.IsNullOrEmpty(title) ? " : " + title : string.Empty) : title;
                TitleChanged(dateAndTitle);
            }
        }

        protected virtual void OnSizeChanged(double width, double height)
        {
            SizeChanged?.Invoke(width, height);
        }

        /// <summary>
        /// Throws on a null or empty list. It resets the index and the handled set, so every item
        /// can be saved or trashed again after a rebuild.
        /// </summary>
        public void CreateLayout(List<INewsInfo> newsInfos, LayoutMode layoutMode = LayoutMode.Default)
        {
            if (newsInfos == null) throw new ArgumentNullException(nameof(newsInfos));
            if (newsInfos.Count == 0) throw new ArgumentException("NewsInfos.Count should be greater than zero.");

            this.layoutMode = layoutMode;

            // Higher Priority comes first, and the newest Date comes first within a priority. A
            // priority 2 item precedes every priority 1 item, and the stable sort keeps input
            // order for exact ties.
            this.newsInfos = newsInfos.OrderByDescending(ni => ni.Priority).ThenByDescending(ni => ni.Date).ToList();

            selectedNewsIndex = 0;
            savedOrDiscardedNews.Clear();
            
            SetButtonsVisibility();

            SetWindowSizeBasedOnNewsInfos();
            SetPageText();

            // Reads the parameter's count, which equals the sorted copy's count.
            ReadAll = newsInfos.Count == 1;

            pagePanel.Visibility = newsInfos.Count > 1
                                       ? Visibility.Visible
                                       : Visibility.Collapsed;

            // The sorted list is non-empty here, so FirstOrDefault yields the top item rather than
            // null.
            OnTitleChanged(this.newsInfos.FirstOrDefault()?.Date, this.newsInfos.FirstOrDefault()?.Title);

            CreateLayout(this.newsInfos.FirstOrDefault());
        }

        /// <summary>
        /// Rebuilds from the stored sorted list, returns to the first item and clears the handled
        /// set. It does nothing before the first CreateLayout.
        /// </summary>
        public void RefreshLayout(LayoutMode layoutMode = LayoutMode.Default)
        {
            if (newsInfos != null)
                CreateLayout(newsInfos, layoutMode);
        }

        /// <summary>
        /// Removes only the rendered elements; newsInfos, the index and the handled set are kept.
        /// </summary>
        public void Clear()
        {
            newsContainer.Children.Clear();
        }

        /// <summary>
        /// Uses the widest and tallest values across all items, so paging never changes the size.
        /// For example, widths 400 and 600 with heights 300 and 250 give 600 x 300. A maximum of
        /// zero leaves that dimension unchanged, yet SizeChanged is still raised with the zero.
        /// </summary>
        private void SetWindowSizeBasedOnNewsInfos()
        {
            if (layoutMode != LayoutMode.Mailbox)
            {
                double maxWidth = 0; //maximum width
                double maxHeight = 0; //maximum height
                
                foreach (var newsInfo in newsInfos)
                {
                    if (newsInfo.Width > maxWidth)
                        maxWidth = newsInfo.Width;

                    if (newsInfo.Height > maxHeight)
                        maxHeight = newsInfo.Height;
                }

                if (maxWidth > 0)
                    Width = maxWidth;

                if (maxHeight > 0)
                    Height = maxHeight;

                if (maxHeight > 0)
                    MaxHeight = maxHeight;

                OnSizeChanged(maxWidth, maxHeight);
            }
        }

        /// <summary>
        /// Replaces the rendered content with this item's news set and records its Id for the save
        /// and trash actions.
        /// </summary>
        private void CreateLayout(INewsInfo newsInfo)
        {
            newsContainer.Children.Clear();

            currentNews = newsInfo.Id;

            CreateNews(newsInfo.NewsSet);
        }

        private void NewsAction(bool saving)
        {
            if (saving)
            {
                OnNewsSaving(currentNews);
                // Sends the first item whose Id matches currentNews, the item currently shown.
                WeakReferenceMessenger.Default.Send(new NewsSavedMessage(newsInfos.Where(ni => ni.Id == currentNews).FirstOrDefault()));
            }
            
            // Marked before advancing, so returning to this item later keeps Save and Trash
            // hidden.
            savedOrDiscardedNews.Add(currentNews);

            // Advances only when a later item exists. On the last item the view stays put and the
            // buttons just refresh, which hides Save and Trash for it.
            if (selectedNewsIndex < newsInfos.Count - 1)
            {
                var newsInfo = newsInfos[++selectedNewsIndex];
                OnTitleChanged(newsInfo.Date, newsInfo.Title);

                CreateLayout(newsInfo);
                SetPageText();
            }

            SetButtonsVisibility();

            if (selectedNewsIndex == newsInfos.Count - 1)
                ReadAll = true;
        }

        protected void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            NewsAction(true);
        }

        protected void TrashButtonClick(object sender, RoutedEventArgs e)
        {
            NewsAction(false);
        }

        /// <summary>
        /// Increments without a bounds check. It may run only while a later item exists, which is
        /// when SetButtonsVisibility shows the button.
        /// </summary>
        private void NextButtonClick(object sender, RoutedEventArgs e)
        {
            var newsInfo = newsInfos[++selectedNewsIndex];
            OnTitleChanged(newsInfo.Date, newsInfo.Title);

            CreateLayout(newsInfo);
            SetButtonsVisibility();
            SetPageText();

            if (selectedNewsIndex == newsInfos.Count - 1)
                ReadAll = true;
        }

        /// <summary>
        /// Decrements the index without a bounds check and, unlike Next, never changes ReadAll.
        /// </summary>
        private void PreviousButtonClick(object sender, RoutedEventArgs e)
        {
            var newsInfo = newsInfos[--selectedNewsIndex];
            OnTitleChanged(newsInfo.Date, newsInfo.Title);

            CreateLayout(newsInfo);
            SetButtonsVisibility();
            SetPageText();
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the buttons keep their layout space and the bar does
        /// not shift while paging.
        /// </summary>
        private void SetButtonsVisibility()
        {
            previousButton.Visibility = selectedNewsIndex > 0
                                            ? Visibility.Visible
                                            : Visibility.Hidden;

            nextButton.Visibility = selectedNewsIndex < (newsInfos.Count - 1)
                                        ? Visibility.Visible
                                        : Visibility.Hidden;

            Visibility SaveAndTrashVisiblility = layoutMode == LayoutMode.Default && !savedOrDiscardedNews.Contains(currentNews)
                               ? Visibility.Visible
                               : Visibility.Hidden;
            saveButton.Visibility = SaveAndTrashVisiblility;
            trashButton.Visibility = SaveAndTrashVisiblility;
        }

        private void SetPageText()
        {
            pageTextBlock.Text =
                $"({selectedNewsIndex + 1} / {newsInfos.Count})";
        }

        /// <summary>
        /// Each INews becomes one bordered block. The final one gets no bottom rule, as separators
        /// appear only between blocks.
        /// </summary>
        private void CreateNews(List<INews> newsSet)
        {
            if (newsSet == null)
                throw new ArgumentException("newsSet");

            for (int i = 0; i < newsSet.Count; i++)
                CreateSingleNews(newsSet[i], i == newsSet.Count - 1);
        }

        /// <summary>
        /// Lays a news entry out as a two-row grid: the title spans row 0, and row 1 holds pictures
        /// in column 0 and the description in column 1. An entry with no title, description or
        /// picture adds nothing.
        /// </summary>
        private void CreateSingleNews(INews news, bool lastNews)
        {
            var border = new Border
            {
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(2, 2, 2, 10),
                BorderThickness = new Thickness(0, 0, 0, lastNews ? 0 : 1),
                BorderBrush = (Brush)Resources["ValueColor"]
            };

            var mediaContainer = new StackPanel();

            if (news.MediaCollection != null)
            {
                var index = 0;
                foreach (IMediaItem item in news.MediaCollection)
                {
                    // Counts every media item, pictures or not, against MediaCollection.Count, so
                    // the 8-pixel gap is dropped only when the picture is the collection's last
                    // entry.
                    index++;
                    if (item.Type == MediaType.Picture)
                    {
                        // Any failure creating the Uri or image skips that picture; the other
                        // pictures and the text still render.
                        try
                        {
                            var bitmapImage = new BitmapImage(new Uri(item.Uri));
                            var image = new ClickableImage(bitmapImage, item.ClickUri);

                            if (index < news.MediaCollection.Count)
                                image.Margin = new Thickness(0, 0, 0, 8);

                            if (item.Width > 0)
                                image.Width = item.Width;

                            if (item.Height > 0)
                                image.Height = item.Height;

                            mediaContainer.Children.Add(image);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Separates the pictures from the text column only when there are pictures.
            if (mediaContainer.HasChildren())
                mediaContainer.Margin = new Thickness(0, 0, 8, 0);
            
            var descriptionContainer = new StackPanel();

            if (news.Description != null)
            {
                var descriptionBlock = CreateDescription(news.Description);

                descriptionContainer.Children.Add(descriptionBlock);
            }
            
            // With a description, the title goes to the top of the description stack so it sits
            // beside the pictures. Otherwise it gets its own container in row 0 across both
            // columns.
            StackPanel titleContainer = new StackPanel();
            if (descriptionContainer.HasChildren())
                titleContainer = descriptionContainer;

            if (news.Title != null)
            {
                var titleBlock = CreateTitle(news.Title);
                titleContainer.Children.Insert(0, titleBlock);
            }

            if ((mediaContainer.HasChildren() || titleContainer.HasChildren()) || descriptionContainer.HasChildren())
            {
                var newsGrid = CreateNewsGrid(descriptionContainer.HasChildren());

                // Reference comparison; it matches only when the title was put into
                // descriptionContainer.
                if (!titleContainer.Equals(descriptionContainer))
                {
                    newsGrid.Children.Add(titleContainer);
                    Grid.SetRow(titleContainer, 0);
                    Grid.SetColumnSpan(titleContainer, 2);
                }

                newsGrid.Children.Add(mediaContainer);
                Grid.SetRow(mediaContainer, 1);
                Grid.SetColumn(mediaContainer, 0);

                newsGrid.Children.Add(descriptionContainer);
                Grid.SetRow(descriptionContainer, 1);
                Grid.SetColumn(descriptionContainer, 1);

                border.Child = newsGrid;

                newsContainer.Children.Add(border);
            }
        }

        /// <summary>
        /// With a description, the picture column sizes to its content and the text column takes
        /// the rest. Without one, the picture column stretches.
        /// </summary>
        private Grid CreateNewsGrid(bool hasDescription)
        {
            var grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, hasDescription ? GridUnitType.Auto : GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, hasDescription ? GridUnitType.Star : GridUnitType.Auto)
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            return grid;
        }

        private TextBlock CreateTitle(IEnumerable<object> titleElements)
        {
            var titleBlock = CreateTextWithHyperlinks(titleElements, (Brush)Resources["ValueColor"]);

            titleBlock.FontWeight = FontWeights.Bold;
            titleBlock.FontSize = 14;
            titleBlock.Margin = new Thickness(0, 0, 8, 8);
            titleBlock.Foreground = (Brush)Resources["ValueColor"];

            return titleBlock;
        }

        private TextBlock CreateDescription(IEnumerable<object> descriptionElements)
        {
            var descriptionBlock = CreateTextWithHyperlinks(descriptionElements, (Brush)Resources["DescriptionColor"]);
            descriptionBlock.Foreground = (Brush)Resources["DescriptionColor"];
            descriptionBlock.Margin = new Thickness(0, 0, 8, 0);
            return descriptionBlock;
        }

        /// <summary>
        /// Strings become plain runs and ILink elements become hyperlinks; other element types are
        /// skipped. A NavigateUri that is not a valid absolute URI makes the Uri constructor throw,
        /// and that exception leaves CreateLayout.
        /// </summary>
        private TextBlock CreateTextWithHyperlinks(IEnumerable<object> textElements, Brush linkColor)
        {
            var textWithHyprlinks = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Justify
            };
            foreach (var textElement in textElements)
            {
                if (textElement is string)
                {
                    var text = (string)textElement;

                    textWithHyprlinks.Inlines.Add(new System.Windows.Documents.Run(text));

                    continue;
                }
                if (textElement is ILink)
                {
                    var link = (ILink)textElement;

                    var run = new System.Windows.Documents.Run(link.Description);

                    var hyperlink = new System.Windows.Documents.Hyperlink(run)
                    {
                        NavigateUri = new Uri(link.NavigateUri),
                        Foreground=linkColor
                    };

                    hyperlink.RequestNavigate += HyperlinkRequestNavigate;

                    textWithHyprlinks.Inlines.Add(hyperlink);
                }
            }
            return textWithHyprlinks;
        }

        /// <summary>
        /// Only http and https links are handed to the shell, which opens the default handler.
        /// Other schemes are marked handled and ignored. A launch failure is passed to BreDialogBox
        /// with an OK button and error icon.
        /// </summary>
        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                if (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps)
                {
                    e.Handled = true;
                    return;
                }

                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });

                e.Handled = true;
            }
            catch (Exception ex)
            {
                BreDialogBox.Show(ex.Message,
                                  "News",
                                  BreDialogBoxButton.OK,
                                  BreDialogBoxIcon.Error);
            }
        }
    }
}
