/*
 * Hosts trading panels on top of, or next to, the chart windows of the host application's main
 * window, using a dedicated STA thread that runs a WPF dispatcher. Initialize starts that thread.
 * The thread locates the main window and the MDI container, queues a one-time setup of the UI,
 * quotes and orders, and then pumps messages. After that, every create, close, pin and unpin
 * request is posted to the dispatcher through InvokeOnDispatcherSafe, so the three handle-keyed
 * window maps are changed only on that thread. Each panel is either pinned inside a chart or shown
 * as an MDI child, and a five-second timer copies MDI panel positions into the window config and
 * the state cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using BelvaNex.Forex.Windows.Controls;
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using NLog;
using SmartOrders.Config;
using SmartOrders.Domain.Helpers;
using SmartOrders.UI;
using SmartOrders.Windows;
using SmartOrders.UI.Views;
using SmartOrders.UI.Interfaces;
using System.Threading;
using System.Windows.Interop;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.Domain
{
    public class WindowManager : IWindowManager, IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This stays zero when no MDI container was found. In that case CreateMdiWindow creates
        /// pin windows instead, and UnpinWindow does nothing.
        /// </summary>
        private IntPtr mdiClientHandle;

        /// <summary>
        /// When true, the queued setup skips the live update and the news display.
        /// </summary>
        private bool isScript;
        private int localThreadId;
        private int guiThreadId;
        
        private readonly ISOConfig soConfig;
        private readonly IWindowConfig windowConfig;
        private readonly IDoMManager domManager;
        private readonly ICommandManager commandManager;
        private readonly IAdvancedOrdersManager ordersManager;
        private readonly IQuoteAggregator quoteAggregator;
        private readonly IWindowFinder windowFinder;
        private readonly IUI ui;
        private readonly IInstrumentInfoProvider instrumentProvider;
        private readonly IChartUpdateProvider chartProvider;
        private readonly ILiveUpdater liveUpdater;
        private readonly INewsManager newsManager;
        private readonly IOrdersProvider ordersProvider;
        private readonly INewsService newsService;
        private readonly IWindowStateCache windowStateCache;
        private Thread uiThread;

        /// <summary>
        /// The UI thread writes this flag and the thread calling Initialize reads it. The volatile
        /// modifier and the memory barriers on both sides keep the write visible to the reader
        /// after the wait.
        /// </summary>
        private volatile bool initializedSuccessfully;
        private Dispatcher uiDispatcher;
        /// <summary>
        /// Pinned panels, keyed by the chart handle they are embedded in.
        /// </summary>
        private readonly Dictionary<IntPtr, WindowHostBase> pinnedWindowsByChartHandle;
        /// <summary>
        /// MDI panels are indexed twice: here by their own host handle (used by CloseMdiWindow and
        /// by position saving), and in the next map by chart handle (used by close-by-chart and by
        /// the cache update). Entries are added to and removed from both maps together.
        /// </summary>
        private readonly Dictionary<IntPtr, WindowHostBase> unpinnedWindowByWindowHandle;
        private readonly Dictionary<IntPtr, WindowHostBase> unpinnedWindowByChartHandle;
        /// <summary>
        /// A manual-reset event stays signalled once set, so the later waits in EAStart return
        /// immediately.
        /// </summary>
        private readonly ManualResetEventSlim initializationDoneEvent;
        /// <summary>
        /// Created only when initialization succeeds; its Tick events run on the UI dispatcher.
        /// </summary>
        private DispatcherTimer updateGuiTimer;

        private HelperFactory helperFactory;
        private AccountSettings accountSettings;


        public IntPtr MainWindowHandle
        {
            get;
            private set;
        }
        
        public double MinLots
        {
            get;
            set;
        }
        
        
        public WindowManager(
            ISOConfig soConfig,
            IWindowConfig windowConfig, 
            IInstrumentInfoProvider instrumentProvider,
            IDoMManager domManager,
            ICommandManager commandManager,
            IUI ui,
            ILiveUpdater liveUpdater, 
            IChartUpdateProvider chartProvider, 
            IOrdersProvider ordersProvider, 
            IAdvancedOrdersManager ordersManager,
            IWindowStateCache windowStateCache,
            INewsManager newsManager,
            IQuoteAggregator quoteAggregator,
            INewsService newsService,
            IWindowFinder windowFinder)
        {
            this.ui = ui;
            this.instrumentProvider = instrumentProvider;
            this.soConfig = soConfig;
            this.windowConfig = windowConfig;
            this.domManager = domManager;
            this.commandManager = commandManager;
            this.liveUpdater = liveUpdater;
            this.chartProvider = chartProvider;
            this.ordersProvider = ordersProvider;
            this.ordersManager = ordersManager;
            this.windowStateCache = windowStateCache;
            this.newsManager = newsManager;
            this.quoteAggregator = quoteAggregator;
            this.newsService = newsService;
            this.initializationDoneEvent = new ManualResetEventSlim(false);

            this.pinnedWindowsByChartHandle = new Dictionary<IntPtr, WindowHostBase>();
            this.unpinnedWindowByWindowHandle = new Dictionary<IntPtr, WindowHostBase>();
            this.unpinnedWindowByChartHandle = new Dictionary<IntPtr, WindowHostBase>();

            // The factory is built here, but its helpers are registered with the orders manager
            // only later, during the queued setup on the UI thread.
            helperFactory = new HelperFactory(commandManager, ordersProvider, instrumentProvider, quoteAggregator);

            this.windowFinder = windowFinder;
        }
        
        
        public bool Initialize(bool isScript)
        {
            this.isScript = isScript;

            // The flag is cleared first, so a timeout or an early failure on the UI thread leaves
            // Initialize returning false.
            initializedSuccessfully = false;

            uiThread = PrepareUIThread();
            uiThread.Start();
            
            // Wait for the ui thread to be initialized...but don't wait too much if there is a deadlock
            initializationDoneEvent.Wait(6000);
            // Together with the barrier on the UI thread, this makes sure the flag read below sees
            // the value written before the event was set.
            Thread.MemoryBarrier();
            
            if (initializedSuccessfully)
            {
                log.Debug("Window manager initialized");
                // Because the timer is bound to uiDispatcher, SaveGuiPosition runs on the UI
                // thread, the same thread that changes the window maps. It fires every 5000 ms at
                // Background priority.
                updateGuiTimer = new DispatcherTimer(DispatcherPriority.Background, uiDispatcher);
                updateGuiTimer.Tick += SaveGuiPosition;
                updateGuiTimer.Interval = TimeSpan.FromMilliseconds(5000);
                updateGuiTimer.Start();
            }
            else
            {
                log.Error("Window manager did not initialize properly");
            }
            
            return initializedSuccessfully;
        }
        
        public void EAStart(int accountNumber, bool isDemo)
        {   
            // Returns as soon as initialization has been signalled, or after at most 6 s. If the
            // UI thread failed before capturing its dispatcher, uiDispatcher is still null at this
            // point.
            initializationDoneEvent.Wait(6000);
            
            // Background priority is lower than the Send priority of the setup item, so if both
            // are waiting in the queue, ordersManager.Initialize runs before LoadOrders.
            uiDispatcher.BeginInvoke((Action)(() =>
            {
                if (accountSettings != null && accountSettings.AccountNumber == accountNumber && accountSettings.IsDemo == isDemo)
                {                    
                    //No need to reload account settings and orders if nothing changed
                    return;
                }

                // The settings are replaced before the orders are loaded, so the check above skips
                // the next call for the same account and demo flag.
                accountSettings = new AccountSettings(accountNumber, isDemo);

                ordersManager.LoadOrders(accountNumber, isDemo);
            }), DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Groups the screen positions of every MDI panel by instrument. For example, two panels
        /// for instrument A at (10,20) and (300,40) produce A → [(10,20),(300,40)].
        /// </summary>
        private void SaveGuiPosition(object sender, EventArgs e)
        {
            Dictionary<string, List<Point>> positionsByInstrument = new Dictionary<string, List<Point>>();
            
            lock (unpinnedWindowByWindowHandle)
            {
                foreach (var unpinnedWindow in unpinnedWindowByWindowHandle)
                {
                    WindowHostBase mdiWindow = unpinnedWindow.Value;
                    
                    List<Point> points;
                    if (!positionsByInstrument.ContainsKey(mdiWindow.ParentInstrument))
                    {
                        points = new List<Point>();
                        positionsByInstrument[mdiWindow.ParentInstrument] = points;
                    }
                    else
                    {
                        points = positionsByInstrument[mdiWindow.ParentInstrument];
                    }
                    
                    points.Add(new Point(mdiWindow.PositionX, mdiWindow.PositionY));
                }
            }
            
            // The whole map is replaced on every tick, so positions of panels closed since the
            // last tick disappear from the config.
            windowConfig.WindowPositions = positionsByInstrument;
            
            //Update window state cache
            lock (unpinnedWindowByChartHandle)
            {
                // Only cache entries that already exist get their Point updated; chart handles
                // missing from the cache are not added.
                foreach (var unpinnedWindow in unpinnedWindowByChartHandle)
                {
                    WindowHostBase mdiWindow = unpinnedWindow.Value;
                    //Get value from the cache
                    if (windowStateCache.TryGetValue(unpinnedWindow.Key, out IWindowState cachedState))
                    {
                        cachedState.Point = new Point(mdiWindow.PositionX, mdiWindow.PositionY);
                    }
                }
            }
        }
        
        public void Dispose()
        {
            
        }
        
        /// <summary>
        /// Body of the UI thread. If the main window cannot be found, the event is set while
        /// initializedSuccessfully is still false, so Initialize returns false. Otherwise the steps
        /// run in order: capture the dispatcher, find the container, attach input, queue the setup,
        /// signal, and pump messages.
        /// </summary>
        private void MainUILoop()
        {
            log.Debug("UI thread MId = " + Thread.CurrentThread.ManagedThreadId);

            // The invariant culture on this thread keeps number and date formatting in the hosted
            // UI independent of the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            
            var mainWindowHandle = windowFinder.GetMainWindowHandle();
            if (mainWindowHandle == IntPtr.Zero)
            {
                log.Error("Could not find main window handle");
                initializationDoneEvent.Set();
                return;
            }
            MainWindowHandle = mainWindowHandle;

            // The dispatcher is captured before any other step, because the timer, EAStart and
            // InvokeOnDispatcherSafe all post work to it.
            uiDispatcher = Dispatcher.CurrentDispatcher;

            mdiClientHandle = windowFinder.GetContainerHandle(mainWindowHandle);
            // A missing container is only logged; initialization continues, and panels later fall
            // back to pin windows.
            if (mdiClientHandle == IntPtr.Zero)
            {
                log.Error("Could not find mdi client handle");
            }

            log.Debug("Mdi client handle: {0:X}", mdiClientHandle.ToInt64());

            // Attach this thread input to the mdi client with chart handle
            if (mdiClientHandle != IntPtr.Zero)
            {
                localThreadId = Kernel32.GetCurrentThreadId();
                int processId = 0;
                // Looks up the thread that owns the MDI client window; the process id is returned
                // through the reference argument and not used.
                guiThreadId = User32.GetWindowThreadProcessId(mdiClientHandle, ref processId);

                // AttachThreadInput joins the input state of this thread with that of the
                // container's thread, so the two share keyboard focus and window activation.
                bool attached = User32.AttachThreadInput(localThreadId, guiThreadId, true);
                log.Debug("Attaching local thread [{0}] to gui thread [{1}] {2}",
                    localThreadId, guiThreadId, attached ? "ok" : "failed");
            }
            
            // Switches WPF rendering to software-only for the whole process.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            
            // The setup is only queued here, at Send priority. It runs once Dispatcher.Run starts
            // pumping, which is after Initialize has already been released by the event below.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
            {
                if (uiDispatcher == null)
                    log.Debug("UI Dispatcher == null");
                else
                    log.Debug("UI Dispatcher != null. Thread MId: " + uiDispatcher.Thread.ManagedThreadId);

                SynchronizationContext syncContext = SynchronizationContext.Current;
                if (syncContext == null)
                    log.Debug("Synchronization context is NULL");
                else
                    log.Debug("Synchronization context is SET");
                
                // The UI and quotes are initialized first, and the helpers are registered before
                // ordersManager.Initialize runs.
                ui.Initialize(this, windowConfig, instrumentProvider, chartProvider, ordersProvider, commandManager, soConfig);
                
                quoteAggregator.Initialize();
                
                helperFactory.RegisterHelpers(ordersManager);
                ordersManager.Initialize();
                
                log.Debug("Before live update");
                // In script mode the live update and news display are never started.
                if (!isScript)
                {
                    log.Debug("Trying to do live update");
                    liveUpdater.BeginUpdate(uiDispatcher);

                    newsManager.BeginShow(uiDispatcher);
                }
            }), DispatcherPriority.Send);
            
            //Indicate that initialization is done
            initializedSuccessfully = true;
            // The barrier publishes the flag before the event releases the waiting thread in
            // Initialize.
            Thread.MemoryBarrier();
            initializationDoneEvent.Set();
            
            try
            {
                log.Debug("Dispatcher.Run()");
                // Run blocks until the dispatcher shuts down. An exception that escapes a
                // dispatcher item ends the loop here and is only logged, which stops all later
                // posted work.
                Dispatcher.Run();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// EnumWindows callback. The pointer must be a GCHandle to a List&lt;IntPtr&gt;, and
        /// returning true keeps the enumeration going.
        /// </summary>
        static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms633498(v=vs.85).aspx
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            List<IntPtr> list = gch.Target as List<IntPtr>;

            if (list == null)
            {
                throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
            }

            list.Add(handle);
            return true;
        }
        
        /// <summary>
        /// WPF requires an STA thread. Marking it as a background thread means it does not keep the
        /// process alive.
        /// </summary>
        private Thread PrepareUIThread()
        {
            uiThread = new Thread(MainUILoop);
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            
            return uiThread;
        }

        /// <summary>
        /// A cached state is reused only if the chart handle is cached and the instrument name
        /// still matches; a chart that switched to another instrument is treated as new. Stored
        /// coordinates are truncated to whole numbers, for example 120.7 becomes 120.
        /// </summary>
        public void CreateWindow(string instrumentName, IntPtr chartHandle)
        {
            if (windowStateCache.TryGetValue(chartHandle, out IWindowState windowState) &&
                instrumentName == windowState.InstrumentState.InstrumentName)
            {
                //Create window from cached window state
                if(windowState.IsPinWindow)
                {
                    CreatePinWindow(instrumentName, chartHandle, windowState.InstrumentState);
                    return;
                }
                
                CreateMdiWindow(instrumentName, chartHandle, (int)windowState.Point.X, (int)windowState.Point.Y, windowState.InstrumentState);
            }
            else
            {
                //Delete cached window state
                windowStateCache.Add(chartHandle, new WindowState()); 
                // A chart with no usable cached state always starts as a pinned panel.
                CreatePinWindow(instrumentName, chartHandle);
            }            
        }
        
        public void CreateMdiWindow(string instrumentName, IntPtr chartHandle, int x = 0, int y = 0, InstrumentState instrumentState = null)
        {
            // Fallback size, used when measuring the view does not produce a valid result.
            Size fixedSize = new Size(230, 210);

            InvokeOnDispatcherSafe(() =>
            {
                // A repeated request for the same chart is ignored while its MDI panel exists.
                if (unpinnedWindowByChartHandle.ContainsKey(chartHandle))
                {
                    log.Debug("UnpinnedWindowByChartHandle dictionary contains handle {0:X}", chartHandle.ToInt64());
                    return;
                }

                if (mdiClientHandle == IntPtr.Zero)
                {
                    log.Debug("No mdi handle, so creating pin window instead");
                    // Called from inside a dispatcher item, this queues a further item rather than
                    // creating the pin window immediately.
                    CreatePinWindow(instrumentName, chartHandle, instrumentState);
                    return;
                }

                MainMdiView window = new MainMdiView(MainWindowHandle);

                // Measure desired size
                Size desiredSize = fixedSize;
                
                // Measures the view inside a 650x400 limit, and the result is rounded up. For
                // example, a desired size of 231.2x198.6 produces a 232x199 host.
                window.Measure(new Size(650, 400));
                if (window.IsMeasureValid)
                {
                    desiredSize = window.DesiredSize;
                }

                // Use desired size
                WindowHostBase mdiChildWindow = WindowHostBase.CreateMdiChildWindow(
                    instrumentName,
                    x, y,
                    (int)Math.Ceiling(desiredSize.Width),
                    (int)Math.Ceiling(desiredSize.Height),
                    User32.GetParent(chartHandle),
                    mdiClientHandle,
                    window);

                // If the new host's handle is already registered, the request is abandoned before
                // a view model is attached.
                if (unpinnedWindowByWindowHandle.ContainsKey(mdiChildWindow.Handle))
                {
                    log.Debug("UnpinnedWindowByWindowHandle dictionary contains handle {0:X}", chartHandle.ToInt64());
                    return;
                }
               
                MainMdiViewModel mdiViewModel = 
                    new MainMdiViewModel(
                        instrumentName, 
                        chartHandle, 
                        mdiChildWindow.Handle, 
                        instrumentProvider, 
                        this, 
                        soConfig, 
                        windowConfig,
                        domManager,
                        commandManager,
                        ui,
                        ordersProvider,
                        ordersManager,
                        windowStateCache,
                        quoteAggregator,
                        newsManager,
                        newsService);

                window.SetViewModel(mdiViewModel);

                // A saved state is restored directly; without one, the provider is asked to send
                // the instrument info again so the new view gets filled.
                if (instrumentState != null)
                {
                    mdiViewModel.SetInstrumentState(instrumentState);
                }
                else
                {
                    //Resend instrument info to update GUI
                    instrumentProvider.ResendInstrumentInfo(instrumentName);
                }
                
                // Both maps are filled here, and CloseMdiWindow clears both.
                unpinnedWindowByWindowHandle.Add(mdiChildWindow.Handle, mdiChildWindow);
                unpinnedWindowByChartHandle.Add(chartHandle, mdiChildWindow);
                
                log.Debug("Created mdi window with chartHandle {0:X}. Window handle: {1:X}", chartHandle.ToInt64(), mdiChildWindow.Handle.ToInt64());
                
                // The shared dialog styles are reloaded after every window is created.
                LoadDialogBoxStyles();

                ui.Charting.RegisterChart(chartHandle, instrumentName);
            });
        }
        
        public void CreatePinWindow(string instrumentName, IntPtr chartHandle, InstrumentState instrumentState = null)
        {
            log.Debug("Creating on pin window");
            InvokeOnDispatcherSafe(() =>
            {
                // Prevents a second pin panel on the same chart; this is the only duplicate guard
                // before the Add below.
                if(pinnedWindowsByChartHandle.ContainsKey(chartHandle))
                {
                    log.Debug("PinnedWindowsByChartHandle dictionary contains handle {0:X}", chartHandle.ToInt64());
                    return;
                }
                
                log.Debug("Setting styles to chart {0:X}", chartHandle.ToInt64());
                // Overwrites the chart's entire style with child, visible and clip-children, which
                // removes any caption or border styles it had.
                User32.SetWindowLongPtr(
                    chartHandle,
                    GetWindowLongIndex.GWL_STYLE,
                    (IntPtr)(WindowStyles.Child | WindowStyles.Visible | WindowStyles.ClipChildren));
                
                log.Debug("Creating pin view");
                
                MainPinView window = new MainPinView(MainWindowHandle, chartHandle);
                
                log.Debug("Pin view created");
                
                log.Debug("Creating pin viewmodel");
                
                MainPinViewModel mainPinViewModel = 
                    new MainPinViewModel( 
                        instrumentName, 
                        chartHandle, 
                        instrumentProvider, 
                        this,
                        soConfig, 
                        windowConfig,
                        domManager,
                        commandManager,
                        ui,
                        ordersProvider,
                        ordersManager,
                        windowStateCache,
                        quoteAggregator,
                        newsManager,
                        newsService);

                log.Debug("Pin viewmodel created");
                
                log.Debug("Setting instrument info. Is null: " + (instrumentState == null));
                if(instrumentState != null)
                {                    
                    mainPinViewModel.SetInstrumentState(instrumentState);
                }
                else
                {
                    //Resend instrument info to update GUI
                    instrumentProvider.ResendInstrumentInfo(instrumentName);
                }
                
                log.Debug("Setting view model to pin window");
                window.SetViewModel(mainPinViewModel);
                
                log.Debug("Creating pin window in WPF window host");

                // The pin host always gets the same fixed position and size values, whatever the
                // measured size of the view.
                WindowHostBase pinWindow = WindowHostBase.CreatePinWindow(
                    instrumentName,
                    5, 18, 240, 202,
                    chartHandle,
                    window);
                
                pinnedWindowsByChartHandle.Add(chartHandle, pinWindow);
                
                log.Debug("Created pin window with handle key {0:X}", chartHandle.ToInt64());
                
                LoadDialogBoxStyles();
                
                ui.Charting.RegisterChart(chartHandle, instrumentName);

                // DPI information is refreshed from the view only after it has been placed in its
                // host.
                SmartOrders.UI.DpiHelper.UpdateFromControl(window);
            });
        }

        //The probability of both chart and window handles colliding for mdi and pin window is virtually zero 
        //because they are assigned out of the same pool.
        public void ClosePinWindow(IntPtr chartHandle)
        {
            // The panel is found with the dictionary indexer, so an unknown chart handle throws
            // KeyNotFoundException. That exception is logged as a warning by
            // InvokeOnDispatcherSafe, and the removal and unregistration below are then skipped.
            InvokeOnDispatcherSafe(() =>
            {
                log.Debug("Closing pin window {0:X}", chartHandle.ToInt64());
                WindowHostBase windowHost = pinnedWindowsByChartHandle[chartHandle];
                if (windowHost != null)
                {
                    windowHost.Close();
                }

                pinnedWindowsByChartHandle.Remove(chartHandle);
                log.Debug("Removed pin window with chartHandle {0:X}", chartHandle.ToInt64());
                ui.Charting.UnregisterChart(chartHandle);
            });
        }

        public void CloseMdiWindow(IntPtr chartHandle, IntPtr windowHandle)
        {
            // The panel is looked up by its host handle. As in ClosePinWindow, an unknown handle
            // throws KeyNotFoundException, which is logged, and the cleanup below is skipped.
            InvokeOnDispatcherSafe(() =>
            {
                log.Debug("Closing mdi window {0:X}", windowHandle.ToInt64());
                WindowHostBase windowHost = unpinnedWindowByWindowHandle[windowHandle];
                if (windowHost != null)
                {
                    windowHost.Close();
                }

                //Remove all references to the mdi window
                unpinnedWindowByWindowHandle.Remove(windowHandle);
                // The chart-keyed entry is removed as well, so the two MDI maps stay in step.
                unpinnedWindowByChartHandle.Remove(chartHandle);

                log.Debug("Removed mdi window with chartHandle {0:X}. Window handle {1:X}", chartHandle.ToInt64(), windowHandle.ToInt64());
                ui.Charting.UnregisterChart(chartHandle);
            });
        }

        public void CloseWindowByChartHandle(IntPtr chartHandle)
        {
            // Pinned panels are checked first. The matching close method posts its own dispatcher
            // item, so the panel closes after this item has finished.
            InvokeOnDispatcherSafe(() =>
            {
                log.Debug("Closing window by chart handle {0:X}", chartHandle.ToInt64());
                //Have to check if its a pin window or mdi window
                if (pinnedWindowsByChartHandle.ContainsKey(chartHandle))
                {
                    ClosePinWindow(chartHandle);
                }
                else if (unpinnedWindowByChartHandle.ContainsKey(chartHandle))
                {
                    var windowHost = unpinnedWindowByChartHandle[chartHandle];
                    CloseMdiWindow(chartHandle, windowHost.Handle);
                }
                else
                {
                    log.Error("No window with handle {0:X} have been found", chartHandle.ToInt64());
                }
            });
        }

        public void PinWindow(string instrumentName, IntPtr chartHandle, IntPtr windowHandle, InstrumentState instrumentState)
        {
            // Both calls post separate dispatcher items at the same priority, so the close runs
            // before the create. The pin window is created with the caller's instrument state.
            InvokeOnDispatcherSafe(() =>
            {
                CloseMdiWindow(chartHandle, windowHandle);
                CreatePinWindow(instrumentName, chartHandle, instrumentState);
            });
        }

        public void UnpinWindow(string instrumentName, IntPtr chartHandle, InstrumentState instrumentState)
        {
            InvokeOnDispatcherSafe(() =>
            {
                // Without an MDI container there is no way to host an unpinned panel, so the
                // pinned panel is left as it is.
                if (mdiClientHandle == IntPtr.Zero)
                {
                    log.Debug("Not unpinning window, because no mdi client handle found");
                    return;
                }
				
                ClosePinWindow(chartHandle);
                CreateMdiWindow(instrumentName, chartHandle, 0, 0, instrumentState);
            });
        }

        /// <summary>
        /// Runs on the caller's thread instead of the dispatcher. Returns the chart's former
        /// parent, or zero if it had none, so that DockChart can later put the chart back.
        /// </summary>
        public IntPtr UndockChart(string instrumentName, IntPtr chartHandle)
        {
            IntPtr windowHandle = User32.GetParent(chartHandle);
            if (windowHandle == IntPtr.Zero)
            {
                log.Error("Could not undock chart. It has no parent");
                return IntPtr.Zero;
            }

            log.Debug<string, int>("Undocking chart. Name: {0}. ChartHandle: {1:X}", instrumentName, chartHandle.ToInt32());

            // The overlapped-window style gives the chart a caption and a sizing border as a
            // top-level window.
            IntPtr style = (IntPtr)(WindowStyles.ClipSiblings | WindowStyles.ClipChildren | WindowStyles.Visible | WindowStyles.OverlappedWindow);
            // A null parent turns the chart into a top-level window.
            User32.SetParent(chartHandle, IntPtr.Zero);
            User32.SetWindowLongPtr(chartHandle, GetWindowLongIndex.GWL_STYLE, style);
            // The former parent is hidden instead of destroyed, so DockChart can show it again.
            User32.ShowWindow(windowHandle, ShowWindowCommand.Hide);

            return windowHandle;
        }

        /// <summary>
        /// Reverses UndockChart: puts the chart back under the given parent with child styles and
        /// shows the parent again. Errors are only logged at Debug level.
        /// </summary>
        public void DockChart(string instrumentName, IntPtr chartHandle, IntPtr parent)
        {
            try
            {
                if (parent == IntPtr.Zero)
                {
                    log.Error("Could not undock chart. It has no parent");
                    return;
                }
				
                log.Debug<string, int>("Docking chart. Name: {0}. ChartHandle: {1:X}", instrumentName, chartHandle.ToInt32());

                IntPtr style = (IntPtr)(WindowStyles.Child | WindowStyles.Visible | WindowStyles.ClipChildren);
                User32.SetParent(chartHandle, parent);
                User32.SetWindowLongPtr(chartHandle, GetWindowLongIndex.GWL_STYLE, style);
                User32.ShowWindow(parent, ShowWindowCommand.Show);
            }
            catch (Exception e)
            {
                log.Debug("Exception: " + e.Message);
                log.Debug("Stack trace: " + e.StackTrace);
            }
        }
        
        /// <summary>
        /// Runs the action on the UI dispatcher without waiting for it; the caller cannot observe
        /// when it finishes or whether it failed.
        /// </summary>
        public void UIAction(Action<IUI> action)
        {
            InvokeOnDispatcherSafe(() =>
            {
                action(ui);
            });
        }
        
        /// <summary>
        /// Posts the action at the default Normal priority and returns immediately. Items posted
        /// this way run in the order they were posted.
        /// </summary>
        private void InvokeOnDispatcherSafe(Action action)
        {
            try
            {                
                log.Debug("BeginInvoke");
                uiDispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        try
                        {
                            // Exceptions from the action are logged as warnings here, so they
                            // never reach Dispatcher.Run and cannot stop the UI thread's message
                            // loop.
                            action();
                        }
                        catch (ExternalException e)
                        {
                            log.Warn("Caught external exception while invoking method in dispatcher");
                            log.Warn(e.Message);
                            log.Warn(e.StackTrace);
                        }
                        catch(System.Runtime.CompilerServices.RuntimeWrappedException rwe)
                        {
                            log.Warn("Caught non-exception exception while invoking method in dispatcher");
                            log.Warn(rwe.Message);
                        }
                        catch (Exception e)
                        {
                            log.Warn("Caught exception while invoking method in dispatcher");
                            log.Warn(e.Message);
                            log.Warn(e.StackTrace);
                        }
                    }));
                
                log.Debug("EndInvoke");
            }
            catch (Exception e)
            {
                // Reached if posting itself fails, for example when uiDispatcher is still null
                // because initialization did not get that far.
                log.Error("Error while invoking action on dispatcher");
                log.Error(e.Message);
            }
        }

        private void LoadDialogBoxStyles()
        {
            try
            {
                ResourceDictionary resources = new ResourceDictionary();
                resources.Source = new Uri("/SmartOrders.UI;component/Styles/MtwStyles.xaml", UriKind.Relative);
                
                // The dictionary is assigned to a static property, so every BreDialogBox shares
                // the most recently loaded styles.
                BreDialogBox.Resources = resources;

                log.Debug("Loaded styles");
            }
            catch (Exception e)
            {
                log.Debug("Error while loading styles: " + e.Message);
            }
        }
        
        private void LogSynchContext()
        {
            SynchronizationContext synch = SynchronizationContext.Current;

            if (synch == null)
            {
                log.Debug("Synch Context == null");
                return;
            }
            
            log.Debug("Synch Context != null. Type: " + synch.GetType().FullName);
        }
    }
}
