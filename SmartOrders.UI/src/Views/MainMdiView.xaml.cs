/*
 * Hosted window view for one instrument that does not move or resize itself. Header drags and
 * resize messages are raised as WindowMoveRequest and WindowResizeRequest events for the host to
 * act on. SetViewModel registers message handlers on the channel of the view model's InternalId,
 * binds the view model, shrinks the instrument name to fit, and only then asks for the initial
 * messages so the handlers receive them. Messages open the settings, news archive and advanced
 * functions windows and update the advanced functions button and its tooltip. Close unregisters
 * every handler and cleans up the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Messages;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using SmartOrders.Windows;

namespace SmartOrders.UI.Views
{
	/// <summary>
	/// Interaction logic for MainMdiView.xaml
	/// </summary>
	public partial class MainMdiView : UserControl, ICustomWindow, ICloseable
	{
		/// <summary>
		/// Width in device-independent units that the instrument name must fit into;
		/// MeasureInstrumentName lowers the font size until it does.
		/// </summary>
		const double MaxInstrumentNameWidth = 110;
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// Cursor position in screen coordinates from the previous mouse event, used to compute
		/// drag offsets.
		/// </summary>
		private Point lastMousePosition;
		/// <summary>
		/// Native main window handle, disabled while the settings dialog is modal and used as owner
		/// of the news archive dialog box.
		/// </summary>
		private IntPtr mainWindowHandle;

		private MainViewModelBase viewModel;
		public RelayCommand PinCommand { get; private set; }

		private ToolTip advancedFunctionsToolTip;
		private System.Windows.Threading.DispatcherTimer toolTipTimer;
		/// <summary>
		/// Last values from ActiveOrdersCountMessage; they drive both the button template and the
		/// tooltip text.
		/// </summary>
		private int activeOrdersCount;
		private bool enabled;
		public string InstrumentName { get; private set; }

		public event Action<Vector> WindowMoveRequest;
		public event Action<Size> WindowResizeRequest;
		public event Action MoveToFrontRequest;

		public MainMdiView(IntPtr mainWindowHandle)
		{
			InitializeComponent();
			InitAdvancedFunctionsToolTip();
			this.mainWindowHandle = mainWindowHandle;
		}
	

		public void SetViewModel(MainMdiViewModel viewModel)
		{
			// Keyed by InternalId, so only messages sent on this view model's channel reach this
			// view.
			WeakReferenceMessenger.Default.Register<ResizeWindowMessage, string>(this, viewModel.InternalId, OnResizeWindowMessage);
			WeakReferenceMessenger.Default.Register<SettingsOpenMessage, string>(this, viewModel.InternalId, OnSettingsOpenMessage);
			WeakReferenceMessenger.Default.Register<NewsArchiveMessage, string>(this, viewModel.InternalId, OnNewsArchiveMessage);
			WeakReferenceMessenger.Default.Register<AdvancedFunctionsMessage, string>(this, viewModel.InternalId, OnAdvancedFunctionsMessage);
			WeakReferenceMessenger.Default.Register<ActiveOrdersCountMessage, string>(this, viewModel.InternalId, OnActiveOrdersCountMessage);

			DataContext = this.viewModel = viewModel;

			MeasureInstrumentName(instrumentAndSizeView.TextBoxInstrumentName, viewModel.InstrumentName);
			InstrumentName = viewModel.InstrumentName;
			viewModel.SendInitialMessages();
		}

		private void OnActiveOrdersCountMessage(object sender, ActiveOrdersCountMessage msg)
		{
			activeOrdersCount = msg.ActiveOrdersCount;
			enabled = msg.ExpertsEnabled;

			// Template choice: 3 orders with experts enabled gives the green button, 3 with
			// experts disabled gives the red pulse button, and 0 orders gives the plain button
			// whatever the enabled flag says.
			var state = activeOrdersCount > 0 ? (enabled ?  "GreenAdvancedFunctionsButton" : "RedPulseAdvancedFunctionsButton") : "AdvancedFunctionsButton"; 
			var templateControlState = (ControlTemplate) Resources[state];
			header.AdvancedFunctionsButton.Template = templateControlState;
			SetAdvancedFunctionsToolTipContent();
		}

		private void OnActiveOrdersExistMessage(object sender, ActiveOrdersExistMessage msg)
		{
			// One-shot handler that unregisters itself on the first message, so the timed tooltip
			// appears at most once per registration in OnAdvancedFunctionsMessage.
			WeakReferenceMessenger.Default.Unregister<ActiveOrdersExistMessage>(this);
			if (msg.ActiveOrdersExist)
			{
				advancedFunctionsToolTip.Content = "Posiadasz aktywne zlecenia zaawansowane";
				toolTipTimer = new System.Windows.Threading.DispatcherTimer();
				toolTipTimer.Interval = new TimeSpan(0, 0, 2); // 2 seconds
				toolTipTimer.Tick += ToolTipTimerTick;
				advancedFunctionsToolTip.IsOpen = true;
				toolTipTimer.Start();
			}
		}

		private void InitAdvancedFunctionsToolTip()
		{
			advancedFunctionsToolTip = new ToolTip();
			advancedFunctionsToolTip.PlacementTarget = header.AdvancedFunctionsButton;
			advancedFunctionsToolTip.Placement = PlacementMode.Top;
			advancedFunctionsToolTip.Content = "Opcje zaawansowane";
			// When the timed popup closes, the content is rebuilt from the current counts,
			// replacing the temporary text.
			advancedFunctionsToolTip.Closed += AdvancedFunctionsToolTipClosed;
			header.AdvancedFunctionsButton.ToolTip = advancedFunctionsToolTip;
		}

		private void SetAdvancedFunctionsToolTipContent()
		{
			string content = "Opcje zaawansowane";
			if (activeOrdersCount > 0)
			{
				// For example, 2 orders with strategies disabled gives "Opcje zaawansowane
				// (Aktywne zlecenia: 2) - WYŁĄCZONE STRATEGIE".
				content += $" (Aktywne zlecenia: {activeOrdersCount})";
				if (!enabled)
					content += " - WYŁĄCZONE STRATEGIE";
			}
			advancedFunctionsToolTip.Content = content;
		}

		private void AdvancedFunctionsToolTipClosed(object sender, RoutedEventArgs e)
		{
			SetAdvancedFunctionsToolTipContent();
		}

		private void ToolTipTimerTick(object sender, EventArgs e)
		{
			advancedFunctionsToolTip.IsOpen = false;
			toolTipTimer.Stop();
			toolTipTimer = null;
		}

		private void MeasureInstrumentName(TextBlock textBlock, string instrumentName)
		{
			double width = double.MaxValue;
			// Starts 0.5 above the current size so the first pass measures at the current size.
			// Each pass drops 0.5 until the width is at most 110; for example, a name 130 wide at
			// size 14 is retried at 13.5, 13 and so on. If the size reaches 0, the method returns
			// and leaves the font unchanged.
			double fontSize = textBlock.FontSize + 0.5;
			while (width > MaxInstrumentNameWidth)
			{
				fontSize -= 0.5;
				if (fontSize <= 0)
					return;
				FormattedText text = new FormattedText(
					instrumentName,
					System.Globalization.CultureInfo.CurrentCulture,
					FlowDirection.LeftToRight,
					new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
					fontSize,
					Brushes.Black);
				width = text.Width;
			}
			textBlock.FontSize = fontSize;
		}

		private void OnResizeWindowMessage(object sender, ResizeWindowMessage msg)
		{
			// Resizing is left to the host through the WindowResizeRequest event.
			InvalidateVisual();
			log.Debug("View received receize message");
			OnWindowResizeRequest(msg.Size);
			InvalidateVisual();
		}

		private void OnSettingsOpenMessage(object sender, SettingsOpenMessage msg)
		{
			log.Debug("Received settings message. Showing dialog");
			var window = new SettingsWindowView();
			window.SetViewModel(new SettingsWindowViewModel(msg.OrderOptions, msg.ChartingOptions, msg.NewsSettings, InstrumentName));
			// ShowModal keeps the main window disabled until the dialog closes.
			window.ShowModal(mainWindowHandle);			
		}

		private void OnAdvancedFunctionsMessage(object sender, AdvancedFunctionsMessage msg)
		{
			log.Debug("Received Advanced functions message. Showing dialog");
			var window = new AdvancedFunctionsView();
			window.SetViewModel(new AdvancedOrdersViewModel(msg));
			window.Show();
			// The advanced functions window is modeless. The one-shot ActiveOrdersExist handler is
			// re-armed only if the earlier registration has already fired or was never made.
			if (!WeakReferenceMessenger.Default.IsRegistered<ActiveOrdersExistMessage>(this))
				WeakReferenceMessenger.Default.Register<ActiveOrdersExistMessage>(this, OnActiveOrdersExistMessage);
		}

		private void OnNewsArchiveMessage(object sender, NewsArchiveMessage msg)
		{
			log.Debug("Received News archive message. Showing dialog");
			var window = new NewsArchiveWindowView();
			var viewModel = new NewsArchiveWindowViewModel(msg.NewsService);
			// A non-empty InitMessage means the archive is not opened. Instead it sends a closed
			// archive state and shows the message, with the error icon when InitError is set.
			if (String.IsNullOrEmpty(viewModel.InitMessage))
			{
				window.SetViewModel(viewModel);
				window.Show();
			}
			else
			{
				WeakReferenceMessenger.Default.Send(new ArchiveNewsWindowStateMessage(false));
				BreDialogBox.Show(mainWindowHandle, viewModel.InitMessage, "Archiwum wiadomości", BreDialogBoxButton.OK, viewModel.InitError ? BreDialogBoxIcon.Error : BreDialogBoxIcon.Information);
			}
		}

		private void header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Capturing the mouse keeps move events arriving at the header even when a fast drag
			// leaves its bounds.
			Mouse.Capture(header);

			POINT point;
			// Screen coordinates are used because positions relative to the control would shift as
			// the host moves it.
			User32.GetCursorPos(out point);
			lastMousePosition = new Point(point.X, point.Y);
			capturing = true;
		}

		private void header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			capturing = false;
			Mouse.Capture(null);
		}

		private bool capturing = false; 
		private void header_MouseMove(object sender, MouseEventArgs e)
		{
			if (!capturing)
				return;

			POINT point;
			User32.GetCursorPos(out point);
			var newPoint = new Point(point.X, point.Y);
			// For example, last (100,50) and now (104,47) give an offset of (4,-3), which is then
			// forwarded to the host.
			var offset = newPoint - lastMousePosition;
			lastMousePosition = newPoint;
			OnWindowMoveRequest(offset);
		}

		protected virtual void OnWindowMoveRequest(Vector offset)
		{
			// The handler is copied to a local so the null check and the call use the same
			// delegate.
			var handler = WindowMoveRequest;
			if (handler != null) handler(offset);
		}

		protected virtual void OnWindowResizeRequest(Size size)
		{
			var handler = WindowResizeRequest;
			if (handler != null) handler(size);
		}

		public void Close()
		{
			log.Debug("Closing mdi window");
			// Removes all registrations, including those on the InternalId channel and the
			// one-shot ActiveOrdersExist handler.
			CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(this);
			viewModel.Cleanup();
		}
	}
}
