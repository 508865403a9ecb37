/*
 * Runs a background loop that shows the news window when news is available. BeginShow creates the
 * window on the dispatcher thread and then polls every 100 ms with no exit from the loop. When the
 * window exists, is not yet shown and account settings have been set, it downloads news through
 * the service; if any comes back, the window is laid out and shown on the dispatcher.
 * SetAccountSettings replaces the service's settings when the account number or demo flag changes
 * and aborts any request in flight, and AbortNewsRequest aborts it on demand.
 */
using System;
using SmartOrders.UI.Views;
using System.Threading;
using System.Net;
using NLog;
using System.Windows.Threading;
using SmartOrders.Config;
using System.Threading.Tasks;

namespace SmartOrders.Domain
{
	public class NewsManager : INewsManager
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private readonly INewsService newsService;

		private NewsView newsWindow;

		private readonly object mutex = new object();

		/// <summary>
		/// Passed by ref to DownloadNews, which may assign it; SetAccountSettings and
		/// AbortNewsRequest read this same field to abort the request from other threads.
		/// </summary>
		HttpWebRequest newsRequest = null;

		#region Ctor
		public NewsManager(INewsService newsService)
		{
			this.newsService = newsService;
		}
		#endregion Ctor

		public void BeginShow(Dispatcher dispatcher)
		{
			Task.Factory.StartNew(() => 
			{
				dispatcher.Invoke(() =>
				{
					newsWindow = new NewsView(newsService);
				}, DispatcherPriority.Send);

				while (true)
				{
					bool downloadPermission = false;

					// The window's state is read on the dispatcher thread, since WPF objects may
					// only be accessed from the thread that owns them.
					dispatcher.Invoke(() =>
					{
						downloadPermission = (newsWindow != null && !newsWindow.IsShown && IsInitialized());
					}, DispatcherPriority.Send);

					if (downloadPermission)
					{
						var newsInfos = newsService.DownloadNews(ref newsRequest, dispatcher);

						if (newsInfos != null)
						{
							dispatcher.Invoke(() =>
							{
								newsWindow.CreateLayout(newsInfos);
								newsWindow.Show();
							}, DispatcherPriority.Send);
						}
					}
					Thread.Sleep(100);
				} 
			}).IgnoreException();
		}

		public void SetAccountSettings(int accountNumber, bool isDemo)
		{
			lock (mutex)
			{
				try
				{
					// Settings are replaced only when the number or demo flag differs, so
					// repeating the same account does not abort a running download.
					if (newsService.AccountSettings == null ||
						newsService.AccountSettings.AccountNumber != accountNumber ||
						newsService.AccountSettings.IsDemo != isDemo)
					{
						newsService.AccountSettings = new AccountSettings(accountNumber, isDemo); ;
						if (newsRequest != null)
							newsRequest.Abort();
					}
				}
				catch (Exception ex)
				{
					log.Error("Error while aborting NewsRequest");
					log.Error(ex.Message);
				}

			}

		}

		private bool IsInitialized()
		{
			lock (mutex)
			{
				return (newsService.AccountSettings != null);
			}
		}

		public void AbortNewsRequest()
		{
			try
			{
				if (newsRequest != null)
					newsRequest.Abort();
			}
			catch (Exception ex)
			{
				log.Error("Error while aborting NewsRequest");
				log.Error(ex.Message);
			}
		}
	}
}
