/*
 * Shows short-lived notification windows for order results and general messages, but only when
 * notifications are enabled in config. Each new window is placed in the configured corner of the
 * screen that holds the main window. Every window already open is animated away from that corner
 * by the new window's height plus 5. A 3 s timer then starts a 2 s fade, after which the window is
 * closed and removed from openedWindows. That list is the set every shift operates on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NLog;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.UI;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Views;
using SmartOrders.Windows;

namespace SmartOrders.Domain
{
	public class NotificationManager : INotificationManager
	{
		private IWindowManager windowManager;
		private IWindowConfig windowConfig;

		/// <summary>
		/// Windows currently shown: a new window is added only after the others are shifted, so it
		/// is never moved by its own arrival, and it is removed when its fade completes.
		/// </summary>
		private List<NotifyWindowView> openedWindows = new List<NotifyWindowView>();

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public void Initialize(IWindowManager windowManager, IWindowConfig windowConfig)
		{
			this.windowManager = windowManager;
			this.windowConfig = windowConfig;
		}

		public void OrderNotify(int orderId, bool success, string shortDescription, string longDescription)
		{
			if (windowConfig.OrderSettings.NotificationSettings.IsNotificationChecked)
			{
				try
				{
					// For orderId 42 the title is "OrderID #42"; success selects the Info icon and
					// failure the Error icon.
					string title = String.Format("OrderID #{0}", orderId);

					var notifyIcon = success ? NotifyIcon.Info : NotifyIcon.Error;
					DoNotify(notifyIcon, title, shortDescription, longDescription);
				}
				catch (Exception e)
				{
					log.Error("Error while notifying - fallback to messagebox");
					log.Error(e.Message);
					log.Error(e.StackTrace);

					// The message box fallback runs only if an exception escapes the first try
					// block; a failure there is logged as well.
					try
					{
						NotifyThroughMessageBox(orderId, success, shortDescription, longDescription);
					}
					catch (Exception e2)
					{
						log.Error("Error while notifying - fallback to messagebox");
						log.Error(e2.Message);
						log.Error(e2.StackTrace);
					}
				}
			}
		}

		public void Notify(NotifyIcon notifyIcon, string title, string description)
		{
			if (windowConfig.OrderSettings.NotificationSettings.IsNotificationChecked)
			{
				// The title is passed as the short description, and the window title is empty.
				DoNotify(notifyIcon, string.Empty, title, description);
			}
		}

		private void NotifyThroughMessageBox(int orderId, bool success, string shortDescription, string longDescription)
		{
			// Shows only the id and success flag, for example "42 True".
			System.Windows.MessageBox.Show(orderId.ToString() + " " + success.ToString());
		}

		private void DoNotify(NotifyIcon notifyIcon, string title, string shortDescription, string longDescription)
		{
			try
			{
				var screen = GetScreenForNotifications();

				var notifyView = new NotifyWindowView();
				notifyView.SetDataContext(new NotifyWindowViewModel(notifyIcon, title, shortDescription, longDescription));

				// Positioning uses the view's Width and Height, so the data context is set first
				// and the view is placed before Show.
				var windowPosition = GetNotifyWindowPosition(notifyView, screen);

				notifyView.Left = windowPosition.X;
				notifyView.Top = windowPosition.Y;

				notifyView.Show();

				log.Debug("Notify view WxH: " + notifyView.Width.ToString() + ":" + notifyView.Height.ToString());

				// The other windows are shifted before the new one is added to the list.
				MoveNotificationWindows(notifyView, screen);

				AddNotifyToList(notifyView);

				BeginCloseWindow(notifyView);
			}
			catch (Exception e)
			{
				log.Error("Caught exception while doing notify");
				log.Error(e.Message);
				log.Error(e.StackTrace);
			}
		}

		private void AddNotifyToList(NotifyWindowView notifyView)
		{
			openedWindows.Add(notifyView);
		}

		private void MoveNotificationWindows(NotifyWindowView notifyView, Screen screen)
		{
			// A TargetTop of 0 is taken as unset and based on the current Top; otherwise it
			// accumulates, so a window still moving shifts from its last target. With upper
			// placement, a window at Top 0 and 100-high notifications gets TargetTop 105, then
			// 210.
			var stepY = notifyView.Height;
			log.Debug("Moving other windows by " + stepY.ToString());

			foreach (var window in openedWindows)
			{
				var locationID = windowConfig.OrderSettings.NotificationSettings.WindowLocation;

				if (locationID == WindowLocationID.UpperLeft || locationID == WindowLocationID.UpperRight)
				{
					if (window.TargetTop == 0)
						window.TargetTop = window.Top + stepY + 5;
					else
						window.TargetTop += stepY + 5;
				}
				else
				{
					if (window.TargetTop == 0)
						window.TargetTop = window.Top - stepY - 5;
					else
						window.TargetTop -= stepY + 5;
				}

				var animation = new DoubleAnimation(window.Top, window.TargetTop, new Duration(TimeSpan.FromSeconds(0.5)));
				animation.AutoReverse = false;
				animation.RepeatBehavior = new RepeatBehavior(1.0);

				// Clearing the running animation and then using SnapshotAndReplace makes the new
				// move start from the window's current Top.
				window.BeginAnimation(Window.TopProperty, null);
				window.BeginAnimation(Window.TopProperty, animation, HandoffBehavior.SnapshotAndReplace);
			}
		}

		private void BeginCloseWindow(NotifyWindowView notifyView)
		{
			// Each window gets its own timer, and Tag carries the view to the tick handler.
			DispatcherTimer dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Interval = TimeSpan.FromSeconds(3.0);
			dispatcherTimer.Tick += DispatcherTimerTick;
			dispatcherTimer.Tag = notifyView;
			dispatcherTimer.Start();
		}

		private void DispatcherTimerTick(object sender, EventArgs e)
		{
			DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
			if (dispatcherTimer != null)
			{
				NotifyWindowView notifyView = dispatcherTimer.Tag as NotifyWindowView;
				if (notifyView != null)
				{
					DoubleAnimation anim = new DoubleAnimation(notifyView.Opacity, 0, new Duration(TimeSpan.FromSeconds(2.0)));
					anim.AutoReverse = false;
					anim.RepeatBehavior = new RepeatBehavior(1.0);
					// The handler is declared before it is assigned, so the lambda can unsubscribe
					// itself from Completed.
					EventHandler completedHandler = null;
					completedHandler = (_o, _ea) => 
						{
							try
							{
								log.Debug("Trying to close notify window");
								notifyView.Close();
								log.Debug("Closed window");
							}
							catch (Exception ex)
							{
								log.Error("Error while closing notify window");
								log.Error(ex.Message);
							}
							// The window is removed from the list even if Close threw.
							openedWindows.Remove(notifyView);
							notifyView = null;

							anim.Completed -= completedHandler;
							anim = null;
						};
					anim.Completed += completedHandler;
					notifyView.BeginAnimation(UIElement.OpacityProperty, null);
					notifyView.BeginAnimation(UIElement.OpacityProperty, anim);

					// The timer is stopped and unhooked after its first tick, so each window fades
					// only once.
					dispatcherTimer.Tick -= DispatcherTimerTick;
					dispatcherTimer.Stop();
					dispatcherTimer = null;
				}
			}
		}

		/// <summary>
		/// Uses the primary screen when there is no main window handle or its screen reports a
		/// zero-sized working area; a null screen throws, and DoNotify catches it.
		/// </summary>
		private Screen GetScreenForNotifications()
		{
			var mainWindowHandle = windowManager.MainWindowHandle;
			Screen screen = null;

			if (mainWindowHandle == IntPtr.Zero)
			{
				screen = Screen.Primary;
			}
			else
			{
				screen = Screen.GetScreenFromHandle(mainWindowHandle);
				if (screen.WorkingArea.Width == 0 || screen.WorkingArea.Height == 0)
				{
					screen = Screen.Primary;
				}
			}

			if (screen == null)
				throw new Exception("Could not get screen for notification");

			return screen;
		}

		/// <summary>
		/// Working-area edges are divided by the DpiHelper scale factors before the window size is
		/// subtracted: with Right 1920, scale 1.25 and Width 300, X is 1536 − 300 = 1236. A
		/// location matching no case leaves (0, 0).
		/// </summary>
		private Point GetNotifyWindowPosition(NotifyWindowView notifyView, Screen screen)
		{
			var workingArea = screen.WorkingArea;

			Point point = new Point();

			var locationID = windowConfig.OrderSettings.NotificationSettings.WindowLocation;

			switch (locationID)
			{
				case WindowLocationID.UpperRight:
					{
						point.X = workingArea.Right / DpiHelper.ScaleX(1.0) - notifyView.Width;
						point.Y = workingArea.Top / DpiHelper.ScaleY(1.0);
						break;
					}
				case WindowLocationID.LowerRight:
					{
						point.X = workingArea.Right / DpiHelper.ScaleX(1.0) - notifyView.Width;
						point.Y = workingArea.Bottom / DpiHelper.ScaleY(1.0) - notifyView.Height;
						break;
					}
				case WindowLocationID.UpperLeft:
					{
						point.X = workingArea.Left / DpiHelper.ScaleX(1.0);
						point.Y = workingArea.Top / DpiHelper.ScaleY(1.0);
						break;
					}
				case WindowLocationID.LowerLeft:
					{
						point.X = workingArea.Left / DpiHelper.ScaleX(1.0);
						point.Y = workingArea.Bottom / DpiHelper.ScaleY(1.0) - notifyView.Height;
						break;
					}
			}

			log.Debug("Getting notification window location from mtConfig. Window Location : " + locationID.ToString());
			log.Debug("Setting notify window position to: " + point.ToString());

			return point;
		}

	}
}
