/*
 * Wraps one OrderData as one leg of an OCO order. Each editable property reads from and writes to
 * the wrapped order, and a real change raises its own notification, plus the formatted one for
 * prices. A real change also calls SendContentChanged(true) and fires ContentChangedEvent.
 * InstrumentInfo supplies the decimal places used for display, and Digits and PipPosition fall
 * back to values derived from settings or from the rate when it is missing. DeepCopyFrom loads
 * another order's values through the same setters.
 */
using NLog;
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.Orders;
using System;


namespace SmartOrders.UI.ViewModels
{
    public class OcoSingleOrderViewModel : ViewModel
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private OrderData order;
        private decimal stopLossStartValue;
        private decimal takeProfitStartValue;
        private InstrumentInfo  instrumentInfo;
        private InstrumentSettings instrumentSettings;

        public event EventHandler ContentChangedEvent;

        /// <summary>
        /// Both start values begin at the open price, or at zero when o is null. The getters such
        /// as ID read order without a null check.
        /// </summary>
        public OcoSingleOrderViewModel(OrderData o, InstrumentInfo instrumentInfo, InstrumentSettings instrumentSettings)
        {
            this.order = o;
            this.InstrumentInfo = instrumentInfo;
            this.InstrumentSettings = instrumentSettings;
            this.StopLossStartValue = o != null ? o.OpenPrice : 0m;
            this.TakeProfitStartValue = o != null ? o.OpenPrice : 0m;
        }

        public int ID { get { return this.order.ID; } }

        public string InstrumentName
        {
            get
            {
                return this.order.InstrumentName;
            }
            set
            {
                if (this.order.InstrumentName != value)
                {
                    this.order.InstrumentName = value;
                    RaisePropertyChanged(() => InstrumentName);
                    SendContentChanged(true);
                    // Every property that writes through to order ends this way, so listeners on
                    // ContentChangedEvent hear about each real edit.
                    RiseContentChangedEvent();
                }
            }
        }

        public decimal LotSize
        {
            get
            {
                return this.order.Lots;
            }
            set
            {
                if(this.order.Lots != value)
                {
                    this.order.Lots = value;
                    RaisePropertyChanged(() => LotSize);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }

        public decimal Rate
        {
            get
            {
                return this.order.OpenPrice;
            }
            set
            {
                if(this.order.OpenPrice != value)
                {
                    this.order.OpenPrice = value;
                    RaisePropertyChanged(() => Rate);
                    RaisePropertyChanged(() => FormattedRate);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }
        
        public decimal StopLoss
        {
            get
            {
                return this.order.StopLoss;
            }
            set
            {
                if(this.order.StopLoss != value)
                {
                    this.order.StopLoss = value;
                    RaisePropertyChanged(() => StopLoss);
                    RaisePropertyChanged(() => FormattedStopLoss);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }

        /// <summary>
        /// Kept apart from the wrapped order, so changing it neither marks content changed nor
        /// fires ContentChangedEvent.
        /// </summary>
        public decimal StopLossStartValue
        {
            get
            {
                return this.stopLossStartValue;
            }
            set
            {
                if (this.stopLossStartValue != value)
                {
                    this.stopLossStartValue = value;
                    RaisePropertyChanged(() => StopLossStartValue);
                }
            }
        }

        public decimal TakeProfitStartValue
        {
            get
            {
                return this.takeProfitStartValue;
            }
            set
            {
                if(this.takeProfitStartValue != value)
                {
                    this.takeProfitStartValue = value;
                    RaisePropertyChanged(() => TakeProfitStartValue);
                }
            }
        }

        public decimal TakeProfit
        {
            get
            {
                return this.order.TakeProfit;
            }
            set
            {
                if(this.order.TakeProfit != value)
                {
                    this.order.TakeProfit = value;
                    RaisePropertyChanged(() => TakeProfit);
                    RaisePropertyChanged(() => FormattedTakeProfit);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }

        public PositionType PositionType
        {
            get
            {
                return this.order.PositionType;
            }
            set
            {
                if (this.order.PositionType != value)
                {
                    this.order.PositionType = value;
                    RaisePropertyChanged(() => PositionType);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }

        public PendingType PendingType
        {
            get
            {
                return this.order.PendingType;
            }
            set
            {
                if (this.order.PendingType != value)
                {
                    this.order.PendingType = value;
                    RaisePropertyChanged(() => PendingType);
                    SendContentChanged(true);
                    RiseContentChangedEvent();
                }
            }
        }

        /// <summary>
        /// Assigning Digits only raises its notification, because that setter ignores the value.
        /// Once a non-null value is held, replacing it with null throws, since the Digits line
        /// reads through the property after the assignment.
        /// </summary>
        public InstrumentInfo InstrumentInfo
        {
            get
            {
                return this.instrumentInfo;
            }
            set
            {
                if (this.instrumentInfo != value)
                {
                    this.instrumentInfo = value;
                    this.Digits = this.InstrumentInfo.Digits;
                    RaisePropertyChanged(() => InstrumentInfo);
                }
            }
        }

        /// <summary>
        /// The PipPosition assignment likewise only raises a notification. The same limit applies:
        /// once a value is held, null cannot replace it.
        /// </summary>
        public InstrumentSettings InstrumentSettings
        {
            get
            {
                return this.instrumentSettings;
            }
            set
            {
                if(this.instrumentSettings != value)
                {
                    this.instrumentSettings = value;
                    this.PipPosition = this.InstrumentSettings.PipPosition;
                    RaisePropertyChanged(() => InstrumentSettings);
                }
            }
        }

        public string FormattedRate
        {
            get
            {
                return FormatPrice(this.order.OpenPrice);
            }
        }

        public string FormattedStopLoss
        {
            get
            {
                return FormatPrice(this.order.StopLoss);
            }
        }

        public string FormattedTakeProfit
        {
            get
            {
                return FormatPrice(this.order.TakeProfit);
            }
        }

        /// <summary>
        /// Without InstrumentInfo the digits come from the pip position, so PipPosition -4 gives
        /// |-4 - 1| = 5. That branch requires InstrumentSettings to be set.
        /// </summary>
        public int Digits
        {
            get
            {
                if (this.instrumentInfo == null)
                    return Math.Abs(this.InstrumentSettings.PipPosition - 1);
                else
                    return this.InstrumentInfo.Digits;
            }
            set
            {
                RaisePropertyChanged(() => Digits);
            }
        }

        /// <summary>
        /// Without settings, the position is guessed from the fractional part of Rate. A fraction
        /// of exactly 0.1 gives 0; otherwise the result is minus the length of its text less 3.
        /// Rate 1.2345 gives 0.2345, which is 6 characters, so -3. Decimal keeps trailing zeros, so
        /// 1.2300 also gives -3.
        /// </summary>
        public int PipPosition
        {
            get
            {
                if (this.instrumentSettings == null)
                {
                    var checker = this.Rate - (int)this.Rate;
                    if (checker == 0.1m)
                        return 0;
                    else
                        return -1 * (checker.ToString().Length - 3);
                }
                else
                    return this.InstrumentSettings.PipPosition;
            }
            set
            {
                RaisePropertyChanged(() => PipPosition);
            }
        }

        public override string ToString()
        {
            return order.ToString();
        }

        /// <summary>
        /// Zero or negative prices and a missing InstrumentInfo give an empty string, so an unset
        /// stop loss or take profit shows blank. With 5 digits, 1.1 shows as "1.10000" in the
        /// current culture.
        /// </summary>
        private string FormatPrice(decimal rate)
        {
            if (this.instrumentInfo != null && rate > 0m)
            {
                return rate.ToString("F" + this.instrumentInfo.Digits.ToString());
            }
            else

                return string.Empty;
        }

        /// <summary>
        /// The null check lets the event be raised when nothing is subscribed.
        /// </summary>
        private void RiseContentChangedEvent()
        {
            if (ContentChangedEvent != null)
            {
                ContentChangedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// ID is written straight to the order without notification. The other values go through
        /// the setters, so each one that differs notifies and fires ContentChangedEvent, and equal
        /// values do nothing. The start values are not changed, and the null limits of the
        /// instrument setters still apply.
        /// </summary>
        public void DeepCopyFrom(OrderData orderData, InstrumentSettings instrumentSettings, InstrumentInfo instrumentInfo)
        {
            this.order.ID = orderData.ID;
            this.StopLoss = orderData.StopLoss;
            this.TakeProfit = orderData.TakeProfit;
            this.LotSize = orderData.Lots;
            this.Rate = orderData.OpenPrice;
            this.InstrumentName = orderData.InstrumentName;
            this.PositionType = orderData.PositionType;
            this.PendingType = orderData.PendingType;
            this.InstrumentSettings = instrumentSettings;
            this.InstrumentInfo = instrumentInfo;
        }
    }
}
