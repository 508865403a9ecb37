/*
 * Edits order, charting and news-channel settings for a settings window: the constructor copies
 * values from the given OrderSettings, ChartingSettings and NewsSettings into bindable properties
 * and builds the choice lists from enum values. Confirm builds new settings objects from those
 * properties and sends them in one SettingsSaveMessage through WeakReferenceMessenger.Default,
 * while Cancel sends a SettingsCancelMessage. The window location is one value mirrored into four
 * checked flags by UpdateButtonChecks, and UpdatePermissions keeps CanAdd and CanRemove in step
 * with the number of order sizes after every add or remove. SlTpUnitViewModel wraps an SlTpUnit
 * with equality by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using SmartOrders.Config;
using SmartOrders.Data;
using SmartOrders.UI.Messages;
using SmartOrders.UI.Sorters;

namespace SmartOrders.UI.ViewModels
{
    public class SettingsWindowViewModel : ViewModel
    {
        /// <summary>
        /// One static NLog logger for the class, used for debug messages about location clicks and
        /// order-size edits.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        #region Fields
        /// <summary>
        /// Order-size input settings; the constructor fixes them at 2, 0.1 and 0.01 and nothing in
        /// this class assigns them again.
        /// </summary>
        private decimal orderSizesFractionPlaces;
        private decimal orderSizesDefaultValue;
        private decimal orderSizesMinimumValue;
        private bool              confirmOrders;
        private bool              confirmCloseAll;
        /// <summary>
        /// Checked state of the four window-location buttons; UpdateButtonChecks derives all four
        /// from myWindowLocation, leaving at most one true.
        /// </summary>
        private bool              ulChecked;
        private bool              llChecked;
        private bool              urChecked;
        private bool              lrChecked;
        private string            windowTitle;
        private bool              canAdd;
        private bool              canRemove;
        /// <summary>
        /// Selected notification window location, the single value the four flags above are
        /// recomputed from.
        /// </summary>
        private WindowLocationID  myWindowLocation;
        /// <summary>
        /// Working copy of the order sizes edited in the dialog; filled from orderSettings by
        /// InitOrderSizes and passed into the new OrderSettings on Confirm.
        /// </summary>
        private ObservableCollection<decimal> orderSizes;
        private List<PLUnitViewModel>  plUnits;
        private List<SlTpUnitViewModel>   sltpUnits;
        private List<HedgeClosePriorityViewModel> hedgeClosePriorities;
        private SlTpUnitViewModel slTpUnit;
        private PLUnitViewModel   plUnit;
        private HedgeClosePriorityViewModel   hedgeClosePriority;
        /// <summary>
        /// Kept from the constructor: newsSettings supplies the channel mask and the NewsInfoUri
        /// reused on Confirm, and orderSettings supplies the stored order sizes.
        /// </summary>
        private readonly NewsSettings newsSettings;
        private readonly OrderSettings orderSettings;
        private readonly string instrumentName;
        private bool              includeCommission;
        private bool              preventHedging;
        private string            version;
        private bool isNotificationChecked;
        private List<CloseActionViewModel> closeActions;
        private CloseActionViewModel defaultCloseAction;
        private bool chartingEnabled;
        private List<ChartColorViewModel> chartingColors;
        private ChartColorViewModel chartingColor;

        /// <summary>
        /// One flag per news channel; SetChannels fills them from the NewsChannelType mask and
        /// GetChannels packs them back into one.
        /// </summary>
        private bool technicalAnalysis;
        private bool macroAnalysis;
        private bool englishLanguageAnalysis;
        private bool promotions;
        private bool training;
        private bool fenroVexNews;

        #endregion

        #region Properties
        /// <summary>
        /// Every property setter in this region assigns and raises change notification only when
        /// the value differs, so re-assigning the same value notifies no binding.
        /// </summary>
        public decimal    OrderSizesFractionPlaces
        {
            get { return orderSizesFractionPlaces; }
            set
            { 
                if (orderSizesFractionPlaces != value)
                {
                    orderSizesFractionPlaces = value; 
                    RaisePropertyChanged(() => OrderSizesFractionPlaces);
                }
            }
        }

        public decimal    OrderSizesDefaultValue
        {
            get { return orderSizesDefaultValue; }
            set
            { 
                if (orderSizesDefaultValue != value)
                {
                    orderSizesDefaultValue = value; 
                    RaisePropertyChanged(() => OrderSizesDefaultValue);
                }
            }
        }

        public decimal    OrderSizesMinimumValue
        {
            get { return orderSizesMinimumValue; }
            set
            { 
                if (orderSizesMinimumValue != value)
                {
                    orderSizesMinimumValue = value; 
                    RaisePropertyChanged(() => OrderSizesMinimumValue);
                }
            }
        }

        public bool ConfirmOrders
        {
            get { return confirmOrders; }
            set
            {
                if (confirmOrders != value)
                {
                    confirmOrders = value;
                    RaisePropertyChanged(() => ConfirmOrders);
                }
            }
        }

        public bool ConfirmCloseAll
        {
            get { return confirmCloseAll; }
            set
            {
                if (confirmCloseAll != value)
                {
                    confirmCloseAll = value;
                    RaisePropertyChanged(() => ConfirmCloseAll);
                }
            }
        }

        /// <summary>
        /// Set by UpdatePermissions; OnAddOrderSize also reads it, so the size limit holds even if
        /// the command is invoked without the view checking it.
        /// </summary>
        public bool CanAdd
        {
            get 
            { 
                return canAdd; 
            }
            set
            {
                if (canAdd != value)
                {
                    canAdd = value;
                    RaisePropertyChanged(() => CanAdd);
                }
            }
        }

        /// <summary>
        /// Set by UpdatePermissions; false only when exactly one order size is left.
        /// </summary>
        public bool CanRemove
        {
            get { return canRemove; }
            set
            {
                if (canRemove != value)
                {
                    canRemove = value;
                    RaisePropertyChanged(() => CanRemove);
                }
            }
        }

        public bool LLChecked
        {
            get { return llChecked; }
            set
            {
                if (llChecked != value)
                {
                    llChecked = value;
                    RaisePropertyChanged(() => LLChecked);
                }
            }
        }

        public bool URChecked
        {
            get { return urChecked; }
            set
            {
                if (urChecked != value)
                {
                    urChecked = value;
                    RaisePropertyChanged(() => URChecked);
                }
            }
        }

        public bool LRChecked
        {
            get { return lrChecked; }
            set
            {
                if (lrChecked != value)
                {
                    lrChecked = value;
                    RaisePropertyChanged(() => LRChecked);
                }
            }
        }

        public bool ULChecked
        {
            get { return ulChecked; }
            set
            {
                if (ulChecked != value)
                {
                    ulChecked = value;
                    RaisePropertyChanged(() => ULChecked);
                }
            }
        }

        public string WindowTitle
        {
            get { return windowTitle; }
            set
            {
                if (windowTitle != value)
                {
                    windowTitle = value;
                    RaisePropertyChanged(() => WindowTitle); 
                }
            }
        }

        /// <summary>
        /// UpdateButtonChecks runs even when the value is unchanged, so the four flags are
        /// recomputed if one of them was set through its own public setter while the location
        /// stayed the same.
        /// </summary>
        public WindowLocationID MyWindowLocation
        {
            get { return myWindowLocation; }
            set
            {
                if (myWindowLocation != value)
                {
                    log.Debug("Changing Window loc to " + myWindowLocation);

                    myWindowLocation = value;
                    RaisePropertyChanged(() => MyWindowLocation);
                }
                
                UpdateButtonChecks();
            }
        }

        /// <summary>
        /// The setter is private; adds and removes change this same collection instance, so views
        /// follow its collection-change events rather than a property change.
        /// </summary>
        public ObservableCollection<decimal> OrderSizes
        {
            get { return orderSizes; }
            private set
            {
                if (orderSizes != value)
                {
                    orderSizes = value;
                    RaisePropertyChanged(() => OrderSizes);
                }
            }
        }

        public List<PLUnitViewModel> PLUnits
        {
            get { return plUnits; }
            private set 
            {
                if (plUnits != value)
                {
                    plUnits = value; 
                    RaisePropertyChanged(() => PLUnits);
                }
            }
        }

        public bool IncludeCommission
        {
            get { return includeCommission; }
            set
            {
                if (includeCommission != value)
                {
                    includeCommission = value;
                    RaisePropertyChanged(() => IncludeCommission);
                }
            }
        }

        /// <summary>
        /// SlTpUnit choices; the constructor leaves out any unit whose description is Ignore.
        /// </summary>
        public List<SlTpUnitViewModel> SlTpUnits
        {
            get { return sltpUnits; }
            private set 
            {
                if (sltpUnits != value)
                {
                    sltpUnits = value; 
                    RaisePropertyChanged(() => SlTpUnits);
                }
            }
        }

        /// <summary>
        /// The constructor assigns a new wrapper, not an entry of SlTpUnits; SlTpUnitViewModel
        /// compares equal by Unit, but != here is reference comparison, so assigning another
        /// wrapper with the same Unit still raises a change.
        /// </summary>
        public SlTpUnitViewModel SlTpUnit
        {
            get { return slTpUnit; }
            set 
            {
                if (slTpUnit != value)
                { 
                    slTpUnit = value; 
                    RaisePropertyChanged(() => SlTpUnit);
                }
            }
        }

        public PLUnitViewModel PLUnit
        {
            get { return plUnit; }
            set 
            {
                if (plUnit != value)
                { 
                    plUnit = value; 
                    RaisePropertyChanged(() => PLUnit);
                }
            }
        }

        public List<HedgeClosePriorityViewModel> HedgeClosePriorities
        {
            get { return hedgeClosePriorities; }
            set
            {
                if (hedgeClosePriorities != value)
                {
                    hedgeClosePriorities = value;
                    RaisePropertyChanged(() => HedgeClosePriorities);
                }
            }
        }

        public HedgeClosePriorityViewModel HedgeClosePriority
        {
            get { return hedgeClosePriority; }
            set 
            {
                if (hedgeClosePriority != value)
                {
                    hedgeClosePriority = value;
                    RaisePropertyChanged(() => HedgeClosePriority);
                }
            }
        }

        public bool PreventHedging
        {
            get { return preventHedging; }
            set
            {
                if (preventHedging != value)
                {
                    preventHedging = value;
                    RaisePropertyChanged(() => PreventHedging);
                }
            }
        }

        /// <summary>
        /// One entry per CloseType value, built in the constructor.
        /// </summary>
        public List<CloseActionViewModel> CloseActions
        {
            get { return closeActions; }
            private set 
            {
                if (closeActions != value)
                {
                    closeActions = value; 
                    RaisePropertyChanged(() => CloseActions);
                }
            }
        }

        public CloseActionViewModel DefaultCloseAction
        {
            get { return defaultCloseAction; }
            set 
            {
                if (defaultCloseAction != value)
                { 
                    defaultCloseAction = value; 
                    RaisePropertyChanged(() => DefaultCloseAction);
                }
            }
        }

        public bool IsNotificationChecked
        {
            get { return isNotificationChecked; }
            set
            {
                if (isNotificationChecked != value)
                {
                    isNotificationChecked = value;
                    RaisePropertyChanged(() => IsNotificationChecked);
                }
            }
        }

        public bool TechnicalAnalysis 
        {
            get { return technicalAnalysis; }
            set 
            {
                if(technicalAnalysis != value)
                {
                    technicalAnalysis = value;
                    RaisePropertyChanged(() => TechnicalAnalysis);
                }
            }
        }

        public bool MacroAnalysis 
        {
            get { return macroAnalysis; }
            set 
            {
                if(macroAnalysis != value)
                {
                    macroAnalysis = value;
                    RaisePropertyChanged(() => MacroAnalysis);
                }
            }
        }
        public bool EnglishLanguageAnalysis 
        {
            get { return englishLanguageAnalysis; }
            set 
            {
                if(englishLanguageAnalysis != value)
                {
                    englishLanguageAnalysis = value;
                    RaisePropertyChanged(() => EnglishLanguageAnalysis);
                }
            }
        }
        public bool Promotions 
        {
            get { return promotions; }
            set 
            {
                if(promotions != value)
                {
                    promotions = value;
                    RaisePropertyChanged(() => Promotions);
                }
            }
        }
        public bool Training 
        {
            get { return training; }
            set 
            {
                if(training != value)
                {
                    training = value;
                    RaisePropertyChanged(() => Training);
                }
            }
        }
        public bool FenroVexNews 
        {
            get { return fenroVexNews; }
            set 
            {
                if(fenroVexNews != value)
                {
                    fenroVexNews = value;
                    RaisePropertyChanged(() => FenroVexNews);
                }
            }
        }

        /// <summary>
        /// The private setter is used only by the constructor, so the view can read but not change
        /// it.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
            private set 
            { 
                if (version != value)
                { 
                    version = value; 
                    RaisePropertyChanged(() => Version);
                }
            }
        }

        public bool ChartingEnabled
        {
            get { return chartingEnabled; }
            set 
            {
                if (chartingEnabled != value)
                { 
                    chartingEnabled = value; 
                    RaisePropertyChanged(() => ChartingEnabled);
                }
            }
        }

        public List<ChartColorViewModel> ChartingColors
        {
            get { return chartingColors; }
            set 
            {
                if (chartingColors != value)
                { 
                    chartingColors = value; 
                    RaisePropertyChanged(() => ChartingColors);
                }
            }
        }

        /// <summary>
        /// After construction it wraps either Color or Monochrome, never any other stored colour
        /// value.
        /// </summary>
        public ChartColorViewModel ChartingColor
        {
            get { return chartingColor; }
            set 
            {
                if (chartingColor != value)
                { 
                    chartingColor = value; 
                    RaisePropertyChanged(() => ChartingColor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Each location command only sets MyWindowLocation, whose setter refreshes the four
        /// checked flags.
        /// </summary>
        public RelayCommand ChangeWindowLocationToUpperRight { get; private set; }
        public RelayCommand ChangeWindowLocationToUpperLeft { get; private set; }
        public RelayCommand ChangeWindowLocationToLowerRight { get; private set; }
        public RelayCommand ChangeWindowLocationToLowerLeft { get; private set; }
        public RelayCommand ConfirmCommand          { get; private set; }
        public RelayCommand CancelCommand           { get; private set; }
        /// <summary>
        /// Takes an Object because the view passes the parameter untyped; OnAddOrderSize accepts
        /// only a boxed decimal and OnRemoveOrderSize expects an IList of boxed decimals.
        /// </summary>
        public RelayCommand<Object> AddOrderSize    { get; private set; }
        public RelayCommand<Object>  RemoveOrderSize { get; private set; }
        public RelayCommand ManualOpenCommand { get; private set; }

        #region Constructor
        /// <summary>
        /// Order of steps matters: newsSettings must be stored before SetChannels reads it, the
        /// collections must exist before InitOrderSizes and the enum loops add to their fields, and
        /// UpdatePermissions must follow InitOrderSizes so the flags reflect the loaded count.
        /// orderSettings, chartingSettings and newsSettings are all dereferenced, so none of them
        /// may be null.
        /// </summary>
        public SettingsWindowViewModel(OrderSettings orderSettings, ChartingSettings chartingSettings, NewsSettings newsSettings, string instrumentName)
        {
            WindowTitle              = "Ustawienia";
            // The version is that of the assembly declaring IWindowConfig, formatted by
            // Version.ToString().
            Version                  = typeof(IWindowConfig).Assembly.GetName().Version.ToString();
            this.newsSettings        = newsSettings;
            this.orderSettings       = orderSettings;
            this.instrumentName      = instrumentName;
            IsNotificationChecked    = orderSettings.NotificationSettings.IsNotificationChecked;
            ConfirmOrders            = orderSettings.ConfirmOrders;
            ConfirmCloseAll          = orderSettings.ConfirmCloseAll;
            // Assigning through the property also runs UpdateButtonChecks, so the four location
            // flags are already set at this point.
            MyWindowLocation         = orderSettings.NotificationSettings.WindowLocation;
            SetChannels();
            // The private setters raise a property change for each new collection; the loops below
            // then add to the backing fields directly, and List<T> raises nothing for those adds.
            OrderSizes               = new ObservableCollection<decimal>();
            PLUnits                  = new List<PLUnitViewModel>();
            SlTpUnits                = new List<SlTpUnitViewModel>();
            CloseActions             = new List<CloseActionViewModel>();
            HedgeClosePriorities     = new List<HedgeClosePriorityViewModel>();
            // Fixed order-size input limits, not read from orderSettings.
            OrderSizesFractionPlaces = 2;
            OrderSizesDefaultValue   = 0.1M;
            OrderSizesMinimumValue   = 0.01M;

            InitOrderSizes();

            // Enum.GetValues returns the values sorted by their underlying numbers, so every
            // PLUnit value gets an entry in that order.
            Array plUnitValues       = Enum.GetValues(typeof(PLUnit));
            
            foreach (PLUnit unit in plUnitValues)
            {
                plUnits.Add(new PLUnitViewModel(unit));
            } 

            Array hedgeClosePrioritiesValues = Enum.GetValues(typeof(HedgeClosePriority));
            foreach (HedgeClosePriority priority in hedgeClosePrioritiesValues)
            {
                HedgeClosePriorities.Add(new HedgeClosePriorityViewModel(priority));
            }

            Array slTpUnitValues     = Enum.GetValues(typeof(SlTpUnit)); 
            
            foreach (SlTpUnit unit in slTpUnitValues)
            {
                // Any unit whose GetDescription text is Ignore is left out of the choices,
                // although the stored orderSettings.SlTpUnit is still wrapped as it is below.
                if (unit.GetDescription() != "Ignore") sltpUnits.Add(new SlTpUnitViewModel(unit));
            }

            // The selections are new wrappers of the stored values, not items taken from the lists
            // built above.
            SlTpUnit                 = new SlTpUnitViewModel(orderSettings.SlTpUnit);
            PLUnit                   = new PLUnitViewModel(orderSettings.PLUnit);
            HedgeClosePriority       = new HedgeClosePriorityViewModel(orderSettings.HedgeClosePriority);
            PreventHedging           = orderSettings.PreventHedging;
            IncludeCommission        = orderSettings.IncludeCommission;

            // Every CloseType value becomes a choice, in underlying-value order.
            Array closeActionValues  = Enum.GetValues(typeof(CloseType));
            foreach(CloseType closeType in closeActionValues)
            {
                closeActions.Add(new CloseActionViewModel(closeType));
            }

            DefaultCloseAction       = new CloseActionViewModel(orderSettings.CloseAction);

            ChartingEnabled          = chartingSettings.Enabled;
            // Only these two colour choices are offered.
            ChartingColors = new List<ChartColorViewModel>()
            {   new ChartColorViewModel(SmartOrders.Config.ChartingColor.Color), 
                new ChartColorViewModel(SmartOrders.Config.ChartingColor.Monochrome) 
            };

            // Any stored colour other than Monochrome (e.g. 0) is shown as Color, the default, so
            // Confirm always has a colour.
            if(chartingSettings.ChartingColor == SmartOrders.Config.ChartingColor.Monochrome)
                ChartingColor = new ChartColorViewModel(SmartOrders.Config.ChartingColor.Monochrome);
            else
                ChartingColor = new ChartColorViewModel(SmartOrders.Config.ChartingColor.Color);

            // Permissions follow the loaded count: 10 stored sizes give CanAdd false, and 1 stored
            // size gives CanRemove false.
            UpdatePermissions();

            // Commands are created last; nothing earlier in the constructor invokes them.
            ConfirmCommand                  = new RelayCommand(OnConfirmCommand);
            CancelCommand                   = new RelayCommand(OnCancelCommand);
            ChangeWindowLocationToUpperRight= new RelayCommand(OnChangeWindowLocationToUpperRight);
            ChangeWindowLocationToUpperLeft = new RelayCommand(OnChangeWindowLocationToUpperLeft);
            ChangeWindowLocationToLowerRight= new RelayCommand(OnChangeWindowLocationToLowerRight);
            ChangeWindowLocationToLowerLeft = new RelayCommand(OnChangeWindowLocationToLowerLeft);
            AddOrderSize                    = new RelayCommand<Object>(OnAddOrderSize);
            RemoveOrderSize                 = new RelayCommand<Object>(OnRemoveOrderSize);
            ManualOpenCommand               = new RelayCommand(OnManualOpen);

            // Repeats the flag update already done when MyWindowLocation was assigned; on this
            // second pass unchanged flags raise no notification.
            UpdateButtonChecks();
        }

        /// <summary>
        /// Copies each stored size into this view model's own collection in stored order, without
        /// sorting, so adds and removes in the dialog leave orderSettings.OrderSizes untouched;
        /// orderSettings.OrderSizes must not be null.
        /// </summary>
        private void InitOrderSizes()
        {
            ObservableCollection<decimal> newOrderSizes = orderSettings.OrderSizes;
            foreach(decimal orderSize in newOrderSizes)
            {
                orderSizes.Add(orderSize);
            }
        }

        /// <summary>
        /// Sets each flag from one comparison with MyWindowLocation: for LowerLeft only LLChecked
        /// is true, and a location outside these four leaves all of them false.
        /// </summary>
        private void UpdateButtonChecks()
        {
            ULChecked = MyWindowLocation == WindowLocationID.UpperLeft;
            LLChecked = MyWindowLocation == WindowLocationID.LowerLeft;
            URChecked = MyWindowLocation == WindowLocationID.UpperRight;
            LRChecked = MyWindowLocation == WindowLocationID.LowerRight;
        }

        /// <summary>
        /// Each location handler logs the click and assigns MyWindowLocation; the setter logs the
        /// change and refreshes the flags.
        /// </summary>
        protected void OnChangeWindowLocationToUpperRight()
        {
            log.Debug("UR Click");

            MyWindowLocation = WindowLocationID.UpperRight;
        }

        protected void OnChangeWindowLocationToUpperLeft()
        {
            log.Debug("UL Click");

            MyWindowLocation = WindowLocationID.UpperLeft;
        }

        protected void OnChangeWindowLocationToLowerRight()
        {
            log.Debug("LR Click");

            MyWindowLocation = WindowLocationID.LowerRight;
        }

        protected void OnChangeWindowLocationToLowerLeft()
        {
            log.Debug("LL Click");

            MyWindowLocation = WindowLocationID.LowerLeft;
        }

        /// <summary>
        /// Builds a new OrderSettings from the current property values, including the dialog's own
        /// OrderSizes collection, plus new ChartingSettings and NewsSettings, and sends all three
        /// in one SettingsSaveMessage; nothing is saved or closed here. SlTpUnit, PLUnit,
        /// HedgeClosePriority, DefaultCloseAction and ChartingColor are dereferenced, so each must
        /// be non-null; the constructor sets all of them.
        /// </summary>
        protected void OnConfirmCommand()
        {
            var newOrderSettings = new OrderSettings(confirmOrders, confirmCloseAll, SlTpUnit.Unit, 
                                    PLUnit.Unit, IncludeCommission, HedgeClosePriority.Unit, preventHedging,
                                    DefaultCloseAction.CloseType,
                                    new NotificationSettings(IsNotificationChecked, MyWindowLocation), OrderSizes);
                                    
            var newChartingSettings = new ChartingSettings(ChartingColor.ChartingColor, chartingEnabled);

            // Only the channel mask changes; NewsInfoUri is carried over from the settings passed
            // to the constructor.
            var newNewsSettings = new NewsSettings(newsSettings.NewsInfoUri, GetChannels());

            WeakReferenceMessenger.Default.Send(new SettingsSaveMessage(newOrderSettings, newChartingSettings, newNewsSettings));
        }

        /// <summary>
        /// Sends a message carrying no data; the edited properties are not sent anywhere.
        /// </summary>
        protected void OnCancelCommand()
        {
            WeakReferenceMessenger.Default.Send(new SettingsCancelMessage());
        }
         
        /// <summary>
        /// CanAdd stays true up to nine sizes and turns false at ten or more; CanRemove is false
        /// only at exactly one, so an empty list still reports true. E.g. 9 sizes: both true; 10
        /// sizes: CanAdd false.
        /// </summary>
        protected void UpdatePermissions()
        {
            CanAdd = OrderSizes.Count > 9 ? false : true;
            CanRemove = OrderSizes.Count == 1 ? false : true;
        }

        /// <summary>
        /// A boxed decimal passes the Nullable&lt;decimal&gt; test because a boxed nullable is
        /// stored as its underlying value; null, any other type, or CanAdd false all take the else
        /// branch and only log. Zero and values already present are skipped without a log. A new
        /// value is appended, the collection is passed to ObservableCollectionSorter.Sort and the
        /// permissions are refreshed, e.g. nine sizes plus a new one turns CanAdd false.
        /// </summary>
        public void OnAddOrderSize(Object pOrderSize)
        {
            if (pOrderSize is Nullable<decimal> && CanAdd)
            {
                decimal? orderSize = (decimal?) pOrderSize;
                if (orderSize.HasValue && orderSize.Value != 0M && !OrderSizes.Contains(orderSize.Value))
                {
                    OrderSizes.Add(orderSize.Value);
                    ObservableCollectionSorter.Sort(orderSizes);
                    log.Debug("Added " + orderSize  + " to orderSizes");
                    UpdatePermissions();
                }
                
            }
            else
            {
                log.Debug("Wrong value passed as a parameter");
            }
             
        }

        /// <summary>
        /// The parameter must be an IList of boxed decimals, such as a multi-selection; any other
        /// type fails the cast with InvalidCastException. The list is passed to IListSorter.Sort
        /// and then consumed: the loop removes each value from both OrderSizes and the passed list
        /// until it is empty, so the caller's list ends up emptied.
        /// </summary>
        public void OnRemoveOrderSize(Object selectedSizes)
        {
            IList sizesToRemove = (IList)selectedSizes;
            IListSorter.Sort(sizesToRemove);

            // If as many sizes are selected as exist, the entry at index 0 after sorting is
            // dropped from the removal list so one size remains; e.g. selecting all of three sizes
            // keeps the first after sorting, and CanRemove then turns false.
            if (sizesToRemove.Count == orderSizes.Count)
            {
                sizesToRemove.RemoveAt(0);
            }

            // Each pass takes the value at index 0 and removes it from both lists; removing it
            // from the passed list shortens that list by one, which ends the loop once it is
            // empty.
            while (sizesToRemove.Count != 0)
            {
                decimal orderSize = (decimal)sizesToRemove[0];
                OrderSizes.Remove(orderSize);
                sizesToRemove.Remove(orderSize);
                log.Debug(orderSize + " has been removed from orderSizes collection");
            }

            UpdatePermissions();
        }

        /// <summary>
        /// Opens a fixed web address; UseShellExecute true hands it to the operating system's
        /// default handler, which Process.Start needs for a web address on .NET Core and later,
        /// where the default is false.
        /// </summary>
        private void OnManualOpen()
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = @"https://www.broker.example/manual",
                UseShellExecute = true,
                
            };
            
            System.Diagnostics.Process.Start(psi);
        }

        /// <summary>
        /// Tests each flag against the stored mask; e.g. Channels = TechnicalAnalysis | Training
        /// sets only TechnicalAnalysis and Training true. newsSettings must be assigned before this
        /// runs.
        /// </summary>
        private void SetChannels()
        {
            TechnicalAnalysis = (newsSettings.Channels & NewsChannelType.TechnicalAnalysis) == NewsChannelType.TechnicalAnalysis;
            MacroAnalysis = (newsSettings.Channels & NewsChannelType.MacroAnalysis) == NewsChannelType.MacroAnalysis;
            EnglishLanguageAnalysis = (newsSettings.Channels & NewsChannelType.EnglishLanguageAnalysis) == NewsChannelType.EnglishLanguageAnalysis;
            Promotions = (newsSettings.Channels & NewsChannelType.Promotion) == NewsChannelType.Promotion;
            Training = (newsSettings.Channels & NewsChannelType.Training) == NewsChannelType.Training;
            FenroVexNews = (newsSettings.Channels & NewsChannelType.FenroVexNews) == NewsChannelType.FenroVexNews;
        }

        /// <summary>
        /// Inverse of SetChannels: starts from None and ORs in each checked channel, so with
        /// nothing checked the result is None.
        /// </summary>
        private NewsChannelType GetChannels()
        {
            var channels = NewsChannelType.None;

            // E.g. with MacroAnalysis and Promotions checked the result is MacroAnalysis |
            // Promotion; the Promotions property maps to the NewsChannelType.Promotion flag.
            channels |= TechnicalAnalysis ? NewsChannelType.TechnicalAnalysis : NewsChannelType.None;
            channels |= MacroAnalysis ? NewsChannelType.MacroAnalysis : NewsChannelType.None;
            channels |= EnglishLanguageAnalysis ? NewsChannelType.EnglishLanguageAnalysis : NewsChannelType.None;
            channels |= Promotions ? NewsChannelType.Promotion : NewsChannelType.None;
            channels |= Training ? NewsChannelType.Training : NewsChannelType.None;
            channels |= FenroVexNews ? NewsChannelType.FenroVexNews : NewsChannelType.None;

            return channels;
        }

        #endregion
    }

    /// <summary>
    /// Wraps one SlTpUnit for the choice list: ToString gives the display text, and equality and
    /// hash both use Unit, so two wrappers of the same unit count as equal in list lookups.
    /// </summary>
    public class SlTpUnitViewModel : IEquatable<SlTpUnitViewModel>
    {
        public SlTpUnit Unit { get; private set; }

        public SlTpUnitViewModel(SlTpUnit unit)
        {
            Unit = unit;
        }

        public override string ToString()
        {
            return Unit.GetDescription();
        }

        public override bool Equals(Object obj)
        {
            if (obj is SlTpUnitViewModel)
                return Equals((SlTpUnitViewModel)obj);
            else
                return false;
        }

        /// <summary>
        /// Compares only Unit, so wrappers built separately from the same value are equal.
        /// </summary>
        public bool Equals(SlTpUnitViewModel obj)
        {
            return Unit == obj.Unit;
        }

        /// <summary>
        /// The enum's integer value, so equal Units give equal hashes, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Unit;
        }
    }
}
