/*
 * Hosts a MainPinViewModel and reacts to messenger messages sent under that view model's
 * InternalId token. The settings, advanced-functions and news-archive messages each open their own
 * window, and active-order counts restyle the advanced-functions button and its tooltip. The
 * constructor only builds controls and the tooltip, so SetViewModel must run before messages
 * arrive or Close is called. Close drops every messenger registration of this view and then cleans
 * up the view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using NLog;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Views.Controls;
using SmartOrders.Windows;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartOrders.UI.Views
{
    public partial class MainPinView : UserControl, ICloseable
    {
        /// <summary>
        /// Widest rendered instrument name allowed, in device-independent units;
        /// MeasureInstrumentName shrinks the font until the measured text width is at or below this
        /// value.
        /// </summary>
        private const double MaxInstrumentNameWidth = 110;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private nint chartHandle;
        /// <summary>
        /// Owner handle used by the settings dialog and the news-archive message box.
        /// </summary>
        private nint mainWindowHandle;
        /// <summary>
        /// Kept so that Close can call Cleanup; it is null until SetViewModel runs.
        /// </summary>
        private MainViewModelBase viewModel;
        public string InstrumentName { get; private set; }

        //Advanced Function button tooltip
        private ToolTip advancedFunctionsToolTip;
        /// <summary>
        /// Exists only while the temporary active-orders tooltip is open; ToolTipTimerTick stops it
        /// and sets it back to null.
        /// </summary>
        private DispatcherTimer toolTipTimer;
        /// <summary>
        /// Last values from ActiveOrdersCountMessage; SetAdvancedFunctionsToolTipContent reads both
        /// of them to rebuild the tooltip text.
        /// </summary>
        private int activeOrdersCount;
        private bool enabled;

        public MainPinView(nint mainWindowHandle, nint chartHandle)
        {
            this.chartHandle = chartHandle;
            this.mainWindowHandle = mainWindowHandle;
            InitializeComponent();
            // Runs after InitializeComponent because the tooltip targets
            // PinViewHeader.AdvancedFunctionsButton, which exists only once the XAML is loaded.
            InitAdvancedFunctionsToolTip();
        }

        public void SetViewModel(MainPinViewModel viewModel)
        {
            // The InternalId token limits delivery to messages sent for this view model, so
            // several pin views do not react to one another's messages.
            WeakReferenceMessenger.Default.Register<SettingsOpenMessage, string>(this, viewModel.InternalId, OnSettingsOpenMessage);
            WeakReferenceMessenger.Default.Register<AdvancedFunctionsMessage, string>(this, viewModel.InternalId, OnAdvancedFunctionsMessage);
            WeakReferenceMessenger.Default.Register<NewsArchiveMessage, string>(this, viewModel.InternalId, OnNewsArchiveMessage);
            WeakReferenceMessenger.Default.Register<ActiveOrdersCountMessage, string>(this, viewModel.InternalId, OnActiveOrdersCountMessage);
            DataContext = this.viewModel = viewModel;
            // The font is fitted to the instrument name once, when the view model is attached.
            MeasureInstrumentName(instrumentAndSizeView.TextBoxInstrumentName, viewModel.InstrumentName);
            InstrumentName = viewModel.InstrumentName;
            // Called after the registrations and DataContext are in place, so any messages it
            // causes under the same token reach the handlers above.
            viewModel.SendInitialMessages();
        }

        private void OnActiveOrdersCountMessage(object sender, ActiveOrdersCountMessage msg)
        {
            activeOrdersCount = msg.ActiveOrdersCount;
            enabled = msg.ExpertsEnabled;
            // Any count above zero picks green when experts are enabled and red pulse when they
            // are not; a count of zero always gives the plain template. For example, a count of 3
            // with experts disabled selects "RedPulseAdvancedFunctionsButton".
            var resourceKey = activeOrdersCount > 0 ?
                enabled ?
                    "GreenAdvancedFunctionsButton" :
                    "RedPulseAdvancedFunctionsButton" :
                "AdvancedFunctionsButton";
            PinViewHeader.AdvancedFunctionsButton.Template = (ControlTemplate)Resources[resourceKey];
            SetAdvancedFunctionsToolTipContent();
        }

        private void OnActiveOrdersExistMessage(object sender, ActiveOrdersExistMessage msg)
        {
            // Unregisters at once, so each registration made in OnAdvancedFunctionsMessage handles
            // only one message.
            WeakReferenceMessenger.Default.Unregister<ActiveOrdersExistMessage>(this);

            if (msg.ActiveOrdersExist)
            {
                // Temporary text shown for two seconds; when the tooltip closes,
                // AdvancedFunctionsToolTipClosed puts back the count-based text.
                advancedFunctionsToolTip.Content = "Posiadasz aktywne zlecenia zaawansowane";
                toolTipTimer = new DispatcherTimer();
                toolTipTimer.Interval = new TimeSpan(0, 0, 2);
                toolTipTimer.Tick += ToolTipTimerTick;
                advancedFunctionsToolTip.IsOpen = true;
                toolTipTimer.Start();
            }
        }

        private void InitAdvancedFunctionsToolTip()
        {
            advancedFunctionsToolTip = new ToolTip();
            advancedFunctionsToolTip.PlacementTarget = PinViewHeader.AdvancedFunctionsButton;
            advancedFunctionsToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            advancedFunctionsToolTip.Content = "Opcje zaawansowane";
            advancedFunctionsToolTip.Closed += AdvancedFunctionsToolTipClosed;
            PinViewHeader.AdvancedFunctionsButton.ToolTip = advancedFunctionsToolTip;
        }

        private void SetAdvancedFunctionsToolTipContent()
        {
            // Builds the base text, adds the count in parentheses when it is above zero, and adds
            // a disabled-strategies suffix only when orders exist and experts are off.
            string content = "Opcje zaawansowane";
            if (activeOrdersCount > 0)
            {
                content += string.Format(" (Aktywne zlecenia: {0})", activeOrdersCount);
                if (!enabled)
                    content += " - WYŁĄCZONE STRATEGIE";
            }
            advancedFunctionsToolTip.Content = content;
        }

        private void AdvancedFunctionsToolTipClosed(object sender, RoutedEventArgs e)
        {
            // Any close, including the one forced by the timer, replaces the temporary text with
            // the current count-based text.
            SetAdvancedFunctionsToolTipContent();
        }

        private void ToolTipTimerTick(object sender, EventArgs e)
        {
            // Closing the tooltip raises Closed, which restores its normal content.
            advancedFunctionsToolTip.IsOpen = false;
            toolTipTimer.Stop();
            toolTipTimer = null;
        }

        private void MeasureInstrumentName(TextBlock textBlock, string instrumentName)
        {
            var width = double.MaxValue;
            // Starts half a point above the current size because the loop subtracts 0.5 before its
            // first measurement, so the current size is tried first. Starting width at MaxValue
            // forces that first pass.
            var fontSize = textBlock.FontSize + 0.5;

            while (width > MaxInstrumentNameWidth)
            {
                fontSize -= 0.5;
                // If nothing fits before the size reaches zero, the method returns and leaves the
                // font size unchanged. For example, a font of 12 whose text measures 130 at 12 is
                // retried at 11.5, then 11, and so on until the width is 110 or less.
                if (fontSize <= 0)
                    return;

                var ft = new FormattedText(instrumentName,
                                           CultureInfo.CurrentCulture,
                                           FlowDirection.LeftToRight,
                                           new Typeface(textBlock.FontFamily,
                                                        textBlock.FontStyle,
                                                        textBlock.FontWeight,
                                                        textBlock.FontStretch),
                                           fontSize,
                                           Brushes.Black);

                width = ft.Width;
            }

            textBlock.FontSize = fontSize;
        }

        private void OnSettingsOpenMessage(object sender, SettingsOpenMessage msg)
        {
            log.Debug("Received settings message. Showing dialog");
            var window = new SettingsWindowView();
            window.SetViewModel(new SettingsWindowViewModel(msg.OrderOptions, msg.ChartingOptions, msg.NewsSettings, InstrumentName));

            // Shown modally with the main window handle as owner.
            window.ShowModal(mainWindowHandle);
        }

        private void OnAdvancedFunctionsMessage(object sender, AdvancedFunctionsMessage msg)
        {
            log.Debug("Received advanced functions message. Showing dialog");
            var window = new AdvancedFunctionsView();
            window.SetViewModel(new AdvancedOrdersViewModel(msg));
            window.Show();

            // Registered without a token, unlike the messages in SetViewModel, and only when not
            // already registered, because the messenger rejects a duplicate registration for the
            // same recipient and message type.
            if (!WeakReferenceMessenger.Default.IsRegistered<ActiveOrdersExistMessage>(this))
                WeakReferenceMessenger.Default.Register<ActiveOrdersExistMessage>(this, OnActiveOrdersExistMessage);
        }

        private void OnNewsArchiveMessage(object sender, NewsArchiveMessage msg)
        {
            log.Debug("Received News archive message. Showing dialog");
            var window = new NewsArchiveWindowView();
            var viewModel = new NewsArchiveWindowViewModel(msg.NewsService);

            // A non-empty InitMessage means the archive is not shown. The window has already been
            // built, and its constructor has announced an open state.
            if (string.IsNullOrEmpty(viewModel.InitMessage))
            {
                window.SetViewModel(viewModel);
                window.Show();
            }
            else
            {
                // Cancels the open-state message that the NewsArchiveWindowView constructor
                // already sent, since that window is never shown.
                WeakReferenceMessenger.Default.Send(new ArchiveNewsWindowStateMessage(false));
                // The icon depends on InitError: error when it is set, information otherwise.
                BreDialogBox.Show(mainWindowHandle, viewModel.InitMessage, "Archiwum wiadomości", BreDialogBoxButton.OK, viewModel.InitError ? BreDialogBoxIcon.Error : BreDialogBoxIcon.Information);
            }
        }

        #region ICloseable implementation
        public void Close()
        {
            log.Debug("Closing pin view");
            // Removes both the token-keyed registrations and the tokenless
            // ActiveOrdersExistMessage registration.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            viewModel.Cleanup();
        }
        #endregion


        /// <summary>
        /// Handles the Expanded event of the Expander control - notifies viewmodel about the visibility change
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainPinViewModel viewModel)
            {
                // The Expanded and Collapsed handlers run the same command with this view; nothing
                // is done while DataContext is not a MainPinViewModel.
                viewModel.ViewVisibilityChanged.Execute(this);
            }
        }

        /// <summary>
        /// Handles the Collapsed event of the Expander control - notifies viewmodel about the visibility change
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainPinViewModel viewModel)
            {
                viewModel.ViewVisibilityChanged.Execute(this);
            }
        }
    }
}
