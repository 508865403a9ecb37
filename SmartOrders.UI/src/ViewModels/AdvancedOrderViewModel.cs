/*
 * Base view model for one advanced order shown in the orders list. One button-resource dictionary
 * is loaded once by the static constructor and shared by every instance, while each instance loads
 * its own order-state dictionary. IsRunning picks which resource the state and button getters
 * return, and IsModified drives a "*" marker. Renaming through OrderShortName marks the order
 * modified and reports unsaved content. Subclasses supply ToolTip and may extend click handling by
 * overriding OnClickControlCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using NLog;
using SmartOrders.Orders;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;
using CommunityToolkit.Mvvm.Input;

namespace SmartOrders.UI.ViewModels
{
    public abstract class AdvancedOrderViewModel : ViewModel
    {
        protected static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static and shared. The static constructor sets its Source before any instance can read
        /// StartButtonTemplate or PauseButtonTemplate.
        /// </summary>
        protected static readonly ResourceDictionary ButtonsResources = new ResourceDictionary();
        /// <summary>
        /// Per-instance dictionary whose "ActiveOrder" and "PausedOrder" entries VisualOrderState
        /// returns.
        /// </summary>
        protected ResourceDictionary orderResources;

        static AdvancedOrderViewModel()
        {
            ButtonsResources.Source = new Uri("/SmartOrders.UI;component/Styles/AdvancedFunctionsStyles/ButtonStyles.xaml", UriKind.Relative);
        }

        public AdvancedOrderViewModel()
        {
            orderResources = new ResourceDictionary();
            orderResources.Source = new Uri("/SmartOrders.UI;component/Styles/AdvancedFunctionsStyles/OrderStates.xaml", UriKind.Relative);
            // The command is routed through the virtual OnClickControlCommand so that subclasses
            // can add their own click behaviour.
            ClickControlCommand = new RelayCommand(OnClickControlCommand);
        }

        public AdvancedOrderType AdvancedOrderType
        {
            get {
                return advancedOrderType; 
            } set {
                if(advancedOrderType != value)
                    advancedOrderType = value;
            }
        }

        public string OrderShortName
        {
            get { return orderShortName; }
            // Only a real change does anything. Assigning the same name leaves IsModified and the
            // content-changed state untouched.
            set { if (orderShortName != value)
                {
                    orderShortName = value;
                    RaisePropertyChanged(() => OrderShortName);
                    // FormattedOrderName is built from OrderShortName, so bindings to it need
                    // their own notification.
                    RaisePropertyChanged(() => FormattedOrderName);
                    // Reports unsaved content to the base class. Setting IsModified next also
                    // raises the notification for the "*" marker.
                    SendContentChanged(true);
                    IsModified = true;
                }
            }
        }

        public string OrderFullName
        {
            get { return orderFullName; }
            set { if (orderFullName != value) 
                { 
                    orderFullName = value; 
                    RaisePropertyChanged(() => OrderFullName); 
                } 
            }
        }
        public bool IsRunning
        {
            get { return isRunning; }
            set { if (isRunning != value) 
                { 
                    isRunning = value; 
                    RaisePropertyChanged(() => IsRunning);
                    // VisualOrderState and the start/pause button templates depend on IsRunning.
                    RaisePropertyChanged(() => VisualOrderState);
                    RaisePropertyChanged(() => StartButtonTemplate);
                    RaisePropertyChanged(() => PauseButtonTemplate);
                } 
            }
        }

        public bool IsModified
        {   
            get { return isModified; }
            set {
                if (isModified != value)
                {
                    isModified = value;
                    RaisePropertyChanged(() => IsModified);
                    // FormattedModificationState is computed from IsModified, so it must be
                    // re-read whenever IsModified flips.
                    RaisePropertyChanged(() => FormattedModificationState);
                }
            }
        }

        public bool UserChangedOrderName
        {
            get { return userChangedOrderName; }
            set {
                if(userChangedOrderName != value)
                    userChangedOrderName = value;
            }
        }

        public long ID
        {
            get { return id; }
            set { if(id != value)
                {
                    id = value;
                }
            }
        }

        /// <summary>
        /// The resource is looked up on every read, not cached. The result follows IsRunning as
        /// soon as its change notification is raised.
        /// </summary>
        public object VisualOrderState
        {
            get { return IsRunning ? 
                orderResources["ActiveOrder"] :
                orderResources["PausedOrder"]; }
        }

        /// <summary>
        /// A running order gets "ActiveOrderButton" and a paused one gets "ActivateOrderButton".
        /// PauseButtonTemplate mirrors this with the pause pair of keys.
        /// </summary>
        public object StartButtonTemplate
        {
            get { return IsRunning ?
                ButtonsResources["ActiveOrderButton"] :
                ButtonsResources["ActivateOrderButton"]; }
        }

        public object PauseButtonTemplate
        {
            get { return IsRunning ?
                ButtonsResources["PauseOrderButton"] :
                ButtonsResources["PausedOrderButton"]; }
        }

        public string FormattedModificationState
        {
            // Returns the marker appended to an edited order's name, or an empty string when
            // nothing is unsaved.
            get { return IsModified ? "*" : ""; }
        }

        public string FormattedOrderName
        {
            // Joins the type's short description and the order's short name. A description "X" and
            // a name "Y" give "X: Y". A null name gives "X: ", since string concatenation treats
            // null as empty.
            get {  return AdvancedOrderType.GetDescription()+": "+OrderShortName; }
        }
        public override string ToString()
        {
            return FormattedOrderName;
        }

        public RelayCommand ClickControlCommand { get; private set; }

        /// <summary>
        /// When the order is running, broadcasts a RunningOrderClickMessage with a fixed
        /// user-facing warning. A paused order triggers nothing here.
        /// </summary>
        protected virtual void OnClickControlCommand()
        {
            if(IsRunning)
            {
                WeakReferenceMessenger.Default.Send(new RunningOrderClickMessage("Nie można modyfikować aktywnego zlecenia. W celu modyfikacji należy dezaktywować zlecenie."));
            }
        }

        /// <summary>
        /// Each concrete order kind supplies its own tooltip text.
        /// </summary>
        public abstract string ToolTip {get;}

        #region Private fields
        private bool isRunning;
        private bool isModified;
        private bool userChangedOrderName;
        private long id;

        private string orderShortName;
        private string orderFullName;
        private AdvancedOrderType advancedOrderType;
        #endregion
    }
}
