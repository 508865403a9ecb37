/*
 * Window for advanced order functions, driven mostly by messenger traffic. Its constructor
 * announces it as open, and Window_Closed announces it as closed. Incoming messages keep
 * ContentChanged up to date, close the window, update the title when strategies are enabled or
 * disabled, and briefly show a tooltip. SetViewModel gives the window and the AdvancedOrders child
 * control their data contexts, and Window_Closed later reads that child context to call Cleanup.
 * Window_Closing offers to save when ContentChanged is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using BelvaNex.Forex.Windows.Controls;
using NLog;
using SmartOrders.UI.Messages;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views
{
	/// <summary>
	/// Interaction logic for AdvancedFunctionsView.xaml
	/// </summary>
	public partial class AdvancedFunctionsView : BreWindow
	{
		private static NLog.Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// One tooltip reused for running-order click messages, placed on the window itself.
		/// </summary>
		private ToolTip toolTip;
		/// <summary>
		/// Exists only while the tooltip is shown, and is set back to null on its first tick.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer toolTipTimer;

		private AdvancedFunctionsViewModel mainViewModel;

		public AdvancedFunctionsView()
		{
			InitializeComponent();
			toolTip = new ToolTip();
			toolTip.PlacementTarget = this;
			// The matching false state is sent from Window_Closed.
			WeakReferenceMessenger.Default.Send(new AdvancedFunctionsStateMessage(true));
			WeakReferenceMessenger.Default.Register<ContentChangedMessage>(this, OnContentChangedMessage);
			WeakReferenceMessenger.Default.Register<CloseWindowMessage>(this, OnCloseWindowMessage);
			WeakReferenceMessenger.Default.Register<RunningOrderClickMessage>(this, OnRunningOrderClickMessage);
			WeakReferenceMessenger.Default.Register<EAEnabledChangedMessage>(this, OnEAEnabledChanged);
		}

		public void SetViewModel(AdvancedOrdersViewModel aosvm)
		{
			// The window binds to a new functions view model wrapping aosvm, while the
			// AdvancedOrders control binds to aosvm directly.
			mainViewModel = new AdvancedFunctionsViewModel(aosvm);
			DataContext = mainViewModel;
			AdvancedOrders.DataContext = aosvm;
		}

		private void OnEAEnabledChanged(object sender, EAEnabledChangedMessage msg) 
		{
			// The warning suffix is appended only when msg.EAEnabled is false.
			Title =	"Opcje zaawansowane" + (msg.EAEnabled ? "" : " - STRATEGIE SĄ WYŁĄCZONE");
			// Flipping ContentChanged twice restores its prior value, so the save prompt decision
			// is unchanged.
			ContentChanged = !ContentChanged;
			ContentChanged = !ContentChanged;
		}

		private void OnContentChangedMessage(object sender, ContentChangedMessage msg)
		{
			ContentChanged = msg.ContentChanged;
		}

		private void OnCloseWindowMessage(object sender, CloseWindowMessage obj)
		{
			// Clearing ContentChanged before Close means Window_Closing shows no save prompt.
			ContentChanged = false;
			Close();
		}

		private void OnRunningOrderClickMessage(object sender, RunningOrderClickMessage msg)
		{
			// While the tooltip is open, further clicks are ignored, so a second message within
			// the 2 seconds neither replaces the text nor starts another timer.
			if (!toolTip.IsOpen)
			{
				toolTip.Content = msg.Text;
				toolTipTimer = new System.Windows.Threading.DispatcherTimer();
				toolTipTimer.Interval = new TimeSpan(0, 0, 2); // 2 seconds
				toolTipTimer.Tick += ToolTipTimerTick;
				toolTip.IsOpen = true;
				toolTipTimer.Start();
			}
		}

		private void ToolTipTimerTick(object sender, EventArgs e)
		{
			// Hides the tooltip and drops the timer, so the next click builds a fresh one.
			toolTip.IsOpen = false;
			toolTipTimer.Stop();
			toolTipTimer = null;
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{

		}

		private void Window_Closed(object sender, EventArgs e)
		{
			WeakReferenceMessenger.Default.Send(new AdvancedFunctionsStateMessage(false));
			var vm = (AdvancedOrdersViewModel)AdvancedOrders.DataContext;
			vm.Cleanup();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Prompts only when there are changes and SetViewModel has run. Closing is never
			// cancelled here: answering No simply closes without saving.
			if (ContentChanged && mainViewModel != null)
			{
				string dialogCaption = "Zapisywanie";
				string dialogMessage = "Czy chcesz zapisać zmiany w Opcjach zaawansowanych?";
				var ret = BreDialogBox.Show(this, dialogMessage, dialogCaption, BreDialogBoxButton.YesNo, BreDialogBoxIcon.Question, MessageBoxResult.Yes);
				if (ret == MessageBoxResult.Yes)
					mainViewModel.SaveAllOrders();
			}
		}
	}
}
