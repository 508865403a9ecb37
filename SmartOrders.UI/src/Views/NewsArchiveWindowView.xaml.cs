/*
 * Shows archived news: the view model supplies the list, and the selected item is rendered by
 * newsContainer in Mailbox layout. The window announces it is open with
 * ArchiveNewsWindowStateMessage in its constructor and announces closed in WindowClosed. After
 * SetViewModel it redraws on NewsChangedMessage, closes on CloseWindowMessage, and asks for more
 * stored news when scrolled to the bottom.
 */
using BelvaNex.Forex.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Views.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using NLog;

namespace SmartOrders.UI.Views
{
    /// <summary>
    /// Interaction logic for NewsArchiveWindowView.xaml
    /// </summary>
    public partial class NewsArchiveWindowView : BreWindow
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private NewsArchiveWindowViewModel viewModel;
        /// <summary>
        /// Captured in the constructor, which runs on the UI thread, so a close request can be
        /// queued back onto that thread.
        /// </summary>
        private Dispatcher uiDispatcher;

        public NewsArchiveWindowView()
        {
            // Sent before anything else. A window that is built but never shown still counts as
            // open until a matching false message is sent.
            WeakReferenceMessenger.Default.Send(new ArchiveNewsWindowStateMessage(true));
            InitializeComponent();
            uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        public void SetViewModel(NewsArchiveWindowViewModel viewModel)
        {
            DataContext = this.viewModel = viewModel;
            WeakReferenceMessenger.Default.Register<NewsChangedMessage>(this, OnNewChangedMessage);
            WeakReferenceMessenger.Default.Register<CloseWindowMessage>(this, OnCloseWindowMessage);

            // Draws the preselected item before the view model builds its initial layout.
            if (viewModel.SelectedNews != null)
                newsContainer.CreateLayout(new List<INewsInfo>() { viewModel.SelectedNews.News }, LayoutMode.Mailbox);

            viewModel.InitCreateLayout();
        }

        private void OnNewChangedMessage(object sender, NewsChangedMessage msg)
        {
            // A null item empties the container; anything else replaces it with that single item.
            if (msg.News != null)
            {
                newsContainer.CreateLayout(new List<INewsInfo>() { msg.News }, LayoutMode.Mailbox);
            }
            else
            {
                newsContainer.Clear();
            }
        }

        private void OnCloseWindowMessage(object sender, CloseWindowMessage msg)
        {
            // BeginInvoke queues the close on the UI dispatcher instead of closing inside the
            // messenger send.
            uiDispatcher.BeginInvoke(() =>
            {
                Close();
            });
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new ArchiveNewsWindowStateMessage(false));
            WeakReferenceMessenger.Default.UnregisterAll(this);
            // The window can close before SetViewModel, so there may be no view model to clean up.
            if (viewModel != null)
                viewModel.Cleanup();
        }

        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // True at the bottom of the list, and also when nothing can scroll (both are 0).
                // Each such scroll change sends another load request.
                if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
                {
                    WeakReferenceMessenger.Default.Send(new LoadStoredNewsMessage());
                }
            }
        }

        private void ScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            // The true argument delivers wheel events even after the list view has marked them
            // handled.
            listView.AddHandler(MouseWheelEvent, new RoutedEventHandler(this.MouseWheelHandler), true);
        }

        private void MouseWheelHandler(object sender, RoutedEventArgs e)
        {
            MouseWheelEventArgs eventArgs = (MouseWheelEventArgs)e;
            var scrollCount = eventArgs.Delta;
            var prevOffset = scrollViewer.VerticalOffset;
            // Uses the named scrollViewer rather than the sender. A wheel-up Delta of +120
            // subtracts 120 from the offset and moves toward the top.
            scrollViewer.ScrollToVerticalOffset(prevOffset - scrollCount);
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as NewsArchiveWindowViewModel;
            if (viewModel != null)
            {
                viewModel.NewsSelectionChanged.Execute(listView.SelectedItem);
            }
        }

    }
}
