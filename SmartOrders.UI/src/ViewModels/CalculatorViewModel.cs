/*
 * Computes trading figures for one instrument in a calculator panel and exposes each one as a
 * number and as a PLN string for binding. The figures are spread value, point value, swaps,
 * contract value, margin, commission and effective spread. The constructor builds an InstrumentFX,
 * InstrumentEquity or InstrumentCFD model according to the instrument group, registers for
 * instrument callbacks and computes every figure once. After that, OnPriceChanged feeds in live
 * quotes, a SizeChangedMessage rescales the figures to a new contract size, and commission-rate
 * edits are both broadcast to and received from other calculators of the same group. Each
 * recalculation updates PointValue and Commission before RecalculateEffectiveSpread, which reads
 * both.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DoM.ProxyBridge.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;

using SmartOrders.Config;
using SmartOrders.UI.Messages;

namespace SmartOrders.UI.ViewModels
{
    public class CalculatorViewModel : ViewModel, IInstrumentSink
    {
        static NLog.Logger log = LogManager.GetCurrentClassLogger();

        int stepPosition = -6;
        int fractionPlaces = 6;
        int stepSize = 5;
        decimal commissionRate;
        decimal commission;
        decimal spreadValue;
        decimal effectiveSpread;
        decimal effectiveSpreadValue;
        decimal pointValue;
        decimal marginRequired;
        /// <summary>
        /// Per-unit margin from the last price tick for the calculator's own instrument.
        /// OnSizeChanged uses it to rescale MarginRequired without waiting for a new tick. It stays
        /// zero until the first such tick arrives.
        /// </summary>
        decimal unitMarginRequired;
        decimal contractValue;
        decimal swapLong;
        decimal swapShort;
        decimal contractSize;
        string toolTip;
        /// <summary>
        /// Shared format for the currency strings. N applies the group and decimal separators of
        /// cultureInfo, so 12345.6 renders as "12 345.60 PLN".
        /// </summary>
        const string stringFormat = "{0:N} PLN";

        InstrumentBase instrument;
        CultureInfo cultureInfo;

        InstrumentInfo instrumentInfo;

        /// <summary>
        /// Last bid and ask seen for each instrument name. OnPriceChanged uses it to drop ticks
        /// that repeat the previous quote.
        /// </summary>
        Dictionary<String, Quote> keyQuotes;
        IQuoteAggregator quoteAggregator;
        IInstrumentInfoProvider instrumentInfoProvider;

        /// <summary>
        /// Owner token. OnSizeChanged reacts only to messages whose Sender is this same object, and
        /// the token is passed along in outgoing commission-rate messages.
        /// </summary>
        object sender;
        InstrumentGroup instrumentGroup;




        public CalculatorViewModel(string instrumentName, decimal bid, decimal ask, decimal contractSize, InstrumentSettings instrumentSettings, IInstrumentInfoProvider instrumentInfoProvider, IQuoteAggregator quoteAggregator, object sender)
        {
            // Polish culture with a space as thousands separator and a dot as decimal separator;
            // every Formatted property formats with it.
            cultureInfo = new CultureInfo("pl-PL");
            cultureInfo.NumberFormat.NumberGroupSeparator = " ";
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";

            this.instrumentInfoProvider = instrumentInfoProvider;
            // Subscribes to instrument callbacks such as OnPriceChanged; Cleanup reverses this.
            instrumentInfoProvider.RegisterAll(this, true);
            this.quoteAggregator = quoteAggregator;
            this.sender = sender;

            keyQuotes = new Dictionary<String, Quote>();

            // WeakReferenceMessenger holds this recipient weakly, so these registrations do not
            // keep the view model alive.
            WeakReferenceMessenger.Default.Register<SizeChangedMessage>(this, OnSizeChanged);
            WeakReferenceMessenger.Default.Register<CommissionRateChangedMessage>(this, OnCommissionRateChanged);
            // A null result means no Instrument is created, and every figure stays at zero.
            instrumentInfo = instrumentInfoProvider.TryGetInstrumentInfo(instrumentName);
            instrumentGroup = instrumentSettings.InstrumentGroup;

            if (instrumentInfo != null)
            {
                // Forex and the three equity groups get dedicated models that take a commission
                // rate. Every other group falls back to a CFD model built without a commission
                // argument.
                switch (instrumentSettings.InstrumentGroup)
                {
                    case InstrumentGroup.Forex:
                        Instrument = new InstrumentFX(bid, ask, instrumentSettings, quoteAggregator, instrumentSettings.CommissionRate);
                        break;
                    case InstrumentGroup.EquitiesUK:
                    case InstrumentGroup.EquitiesUS:
                    case InstrumentGroup.EquitiesDE:
                        Instrument = new InstrumentEquity(bid, ask, instrumentSettings, quoteAggregator, instrumentSettings.CommissionRate, instrumentSettings.MinimumQuantity, instrumentSettings.InstrumentGroup);
                        break;
                    default:
                        Instrument = new InstrumentCFD(bid, ask, instrumentSettings, quoteAggregator);
                        break;
                }

                // Indices measure the effective spread in index points and all other groups in
                // pips. FormattedEffectiveSpread picks its unit the same way.
                var tooltip = "Wartość spreadu efektywnego wyrażona w ";
                tooltip += instrumentGroup == InstrumentGroup.Indices ? "punktach indeksowych" : "pipsach";
                ToolTipText = tooltip;
                // Must run after Instrument is assigned, because the ContractSize setter writes
                // through to the instrument model.
                ContractSize = contractSize;
                PointValue = ContractSize * instrumentInfo.TickValue;

                // Converts the quoted spread through Digits. With size 1, ask − bid 0.0002, Digits
                // 5 and TickValue 4: 1 × 0.0002 × 4 × 100000 = 80.
                SpreadValue = ContractSize * (ask - bid) * instrumentInfo.TickValue * (decimal)(Math.Pow(10, instrumentInfo.Digits));
                SwapLong = ContractSize * instrumentInfo.SwapLong * instrumentInfo.TickValue;
                SwapShort = ContractSize * instrumentInfo.SwapShort * instrumentInfo.TickValue;

                ContractValue = Instrument.ContractValue();
                MarginRequired = marginRequired * ContractSize;
                // The commissionRate field is still zero at this point. If the model's rate is
                // non-zero, the setter runs in full: it recomputes commission and effective spread
                // and broadcasts the rate.
                CommissionRate = Instrument.CommissionRate;
                Commission = Instrument.Commission();
                RecalculateEffectiveSpread();
            }
            else
            {
                log.Debug("Instrument Info or instrument Settings is null");
            }
        }

        /// <summary>
        /// Pricing model for the calculator's instrument. It is null when instrument info was not
        /// found at construction, and only the constructor assigns it.
        /// </summary>
        internal InstrumentBase Instrument
        {
            get
            {
                return instrument;
            }
            private set
            {
                if (instrument != value)
                {
                    instrument = value;
                }
            }
        }
        public int StepPosition
        {
            get { return stepPosition; }
            set
            {
                if (stepPosition != value)
                {
                    stepPosition = value;
                    RaisePropertyChanged(() => StepPosition);
                }
            }
        }
        public int StepSize
        {
            get { return stepSize; }
            set
            {
                if (stepSize != value)
                {
                    stepSize = value;
                    RaisePropertyChanged(() => StepSize);
                }
            }
        }
        public int FractionPlaces
        {
            get { return fractionPlaces; }
            set
            {
                if (fractionPlaces != value)
                {
                    fractionPlaces = value;
                    RaisePropertyChanged(() => FractionPlaces);
                }
            }
        }
        /// <summary>
        /// This setter and the ones after it also raise a notification for the matching Formatted
        /// string, because those strings are computed on every read.
        /// </summary>
        public decimal Commission
        {
            get { return commission; }
            set
            {
                if (commission != value)
                {
                    commission = value;
                    RaisePropertyChanged(() => Commission);
                    RaisePropertyChanged(() => FormattedCommission);
                }
            }
        }
        /// <summary>
        /// Pushes the rate into the instrument model, recomputes commission and effective spread,
        /// then broadcasts the rate so other calculators of the same group adopt it. Requires a
        /// non-null instrument.
        /// </summary>
        public decimal CommissionRate
        {
            get { return commissionRate; }
            set
            {
                if (value != commissionRate)
                {
                    commissionRate = value;
                    instrument.CommissionRate = value;
                    Commission = instrument.Commission();
                    RaisePropertyChanged(() => CommissionRate);
                    RecalculateEffectiveSpread();
                    WeakReferenceMessenger.Default.Send<CommissionRateChangedMessage>(new CommissionRateChangedMessage(this, sender, instrumentGroup, CommissionRate));
                }
            }
        }
        public decimal SpreadValue
        {
            get { return spreadValue; }
            set
            {
                if (spreadValue != value)
                {
                    spreadValue = value;
                    RaisePropertyChanged(() => SpreadValue);
                    RaisePropertyChanged(() => FormattedSpreadValue);
                }
            }
        }
        public decimal EffectiveSpread
        {
            get { return effectiveSpread; }
            set
            {
                if (effectiveSpread != value)
                {
                    effectiveSpread = value;
                    RaisePropertyChanged(() => EffectiveSpread);
                    RaisePropertyChanged(() => FormattedEffectiveSpread);
                }
            }
        }
        public decimal EffectiveSpreadValue
        {
            get { return effectiveSpreadValue; }
            set
            {
                if (effectiveSpreadValue != value)
                {
                    effectiveSpreadValue = value;
                    RaisePropertyChanged(() => EffectiveSpreadValue);
                    RaisePropertyChanged(() => FormattedEffectiveSpread);
                }
            }
        }
        /// <summary>
        /// Writes through to the instrument model so that its ContractValue and Commission use the
        /// new size.
        /// </summary>
        public decimal ContractSize
        {
            get { return contractSize; }
            set
            {
                if (contractSize != value)
                {
                    contractSize = value;
                    instrument.ContractSize = value;
                }
            }
        }
        public decimal PointValue
        {
            get { return pointValue; }
            set
            {
                if (pointValue != value)
                {
                    pointValue = value;
                    RaisePropertyChanged(() => PointValue);
                    RaisePropertyChanged(() => FormattedPointValue);
                }
            }
        }
        public decimal MarginRequired
        {
            get { return marginRequired; }
            set
            {
                if (marginRequired != value)
                {
                    marginRequired = value;
                    RaisePropertyChanged(() => MarginRequired);
                    RaisePropertyChanged(() => FormattedMarginRequired);
                }
            }
        }
        public decimal ContractValue
        {
            get { return contractValue; }
            set
            {
                if (contractValue != value)
                {
                    contractValue = value;
                    RaisePropertyChanged(() => ContractValue);
                    RaisePropertyChanged(() => FormattedContractValue);
                }
            }
        }
        public decimal SwapLong
        {
            get { return swapLong; }
            set
            {
                if (swapLong != value)
                {
                    swapLong = value;
                    RaisePropertyChanged(() => SwapLong);
                    RaisePropertyChanged(() => FormattedSwapLong);
                }
            }
        }
        public decimal SwapShort
        {
            get { return swapShort; }
            set
            {
                if (swapShort != value)
                {
                    swapShort = value;
                    RaisePropertyChanged(() => SwapShort);
                    RaisePropertyChanged(() => FormattedSwapShort);
                }
            }
        }
        public string ToolTipText
        {
            get { return toolTip; }
            set
            {
                if (toolTip != value)
                {
                    toolTip = value;
                    RaisePropertyChanged(() => ToolTipText);
                }
            }
        }
        public string FormattedCommission
        {
            get { return String.Format(cultureInfo, stringFormat, Commission); }
        }
        public string FormattedSpreadValue
        {
            get { return String.Format(cultureInfo, stringFormat, SpreadValue); }
        }
        public string FormattedEffectiveSpread
        {
            get
            {
                // Example: an effective spread of 2.1 on a non-index instrument shows as "2.10
                // pips".
                var unit = instrumentGroup == InstrumentGroup.Indices ? "pkt" : "pips";
                return String.Format(cultureInfo, "{0:N} " + unit, EffectiveSpread, EffectiveSpreadValue);
            }
        }
        public string FormattedPointValue
        {
            get { return String.Format(cultureInfo, stringFormat, PointValue); }
        }
        public string FormattedMarginRequired
        {
            get { return String.Format(cultureInfo, stringFormat, MarginRequired); }
        }
        public string FormattedContractValue
        {
            get { return String.Format(cultureInfo, stringFormat, ContractValue); }
        }
        public string FormattedSwapLong
        {
            get { return String.Format(cultureInfo, stringFormat, SwapLong); }
        }
        public string FormattedSwapShort
        {
            get { return String.Format(cultureInfo, stringFormat, SwapShort); }
        }

        /// <summary>
        /// Handles a tick for any instrument the model is SensitiveTo, which may include names
        /// other than its own. A tick whose bid and ask equal the cached quote is ignored;
        /// otherwise the cache is refreshed or filled. Only a tick for the instrument's own name
        /// updates SpreadValue, the model's prices and the margin. Every accepted tick then
        /// recomputes contract value, commission and effective spread, so moves in a related
        /// instrument still flow through.
        /// </summary>
        public void OnPriceChanged(string instrumentName, decimal bid, decimal ask, decimal spread, decimal marginRequired)
        {
            if (instrument != null && instrument.SensitiveTo(instrumentName))
            {
                Quote quote;
                if (keyQuotes.TryGetValue(instrumentName, out quote))
                {
                    if (quote.Equals(new Quote(bid, ask)))
                    {
                        return;
                    }
                    else
                    {
                        quote.Update(bid, ask);
                    }
                }
                else
                {
                    keyQuotes.Add(instrumentName, new Quote(bid, ask));
                }

                if (instrumentInfo != null && instrument.Name == instrumentName)
                {
                    SpreadValue = ContractSize * spread * instrumentInfo.TickValue;
                    instrument.Update(bid, ask);
                    // The incoming margin is per unit; keeping it lets a later size change rescale
                    // MarginRequired.
                    unitMarginRequired = marginRequired;
                    MarginRequired = marginRequired * ContractSize;
                }
                ContractValue = instrument.ContractValue();
                Commission = instrument.Commission();
                RecalculateEffectiveSpread();
            }
        }

        /// <summary>
        /// These IInstrumentSink callbacks are left empty; the calculator reacts only to price
        /// changes.
        /// </summary>
        public void OnInfoChanged(InstrumentInfo info)
        { }

        public void OnAggregationChanged(decimal totalPosition, decimal totalPL, decimal totalPLWithCommission, decimal totalPipsPL, decimal totalPipsPLWithCommission, decimal totalAverage, decimal balance)
        { }
        public void OnDepthOfMarketChanged(OrderBookPacket orderBook)
        { }

        public void OnSubcribedDoMInstrument()
        { }
        public void OnUnsuscribedDoMInstrument(bool connectionFailed)
        { }
        /// <summary>
        /// Stops instrument callbacks only; the weak messenger registrations are not removed here.
        /// </summary>
        public override void Cleanup()
        {
            instrumentInfoProvider.UnregisterAll(this);
        }


        /// <summary>
        /// Recomputes every size-dependent figure when the owning panel, matched by sender, changes
        /// the contract size. ContractSize is assigned first because the model's ContractValue and
        /// Commission read it.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedMessage msg)
        {
            if (this.sender == msg.Sender && instrument != null)
            {
                ContractSize = msg.ContractSize;

                // Same formula as in the constructor, applied to the model's current bid and ask.
                SpreadValue = ContractSize * (instrument.Ask - instrument.Bid) * instrumentInfo.TickValue * (decimal)(Math.Pow(10, instrumentInfo.Digits));
                PointValue = ContractSize * instrumentInfo.TickValue;
                SwapLong = ContractSize * instrumentInfo.SwapLong * instrumentInfo.TickValue;
                SwapShort = ContractSize * instrumentInfo.SwapShort * instrumentInfo.TickValue;

                ContractValue = instrument.ContractValue();
                // The last per-unit margin is scaled by the new size. Example: a per-unit
                // margin of 500 becomes 1500 at size 3.
                MarginRequired = unitMarginRequired * ContractSize;
                Commission = instrument.Commission();
                RecalculateEffectiveSpread();
            }
        }

        /// <summary>
        /// Adopts a rate broadcast by another calculator of the same instrument group and ignores
        /// messages this instance sent. Assigning CommissionRate broadcasts again, but any
        /// calculator that already holds the rate stops at the equality check.
        /// </summary>
        void OnCommissionRateChanged(object sender, CommissionRateChangedMessage msg)
        {
            if (instrumentGroup == msg.InstrumentGroup && msg.Sender != this)
            {
                log.Debug("Commission han been changed for {0}", Instrument.Name);
                if (CommissionRate != msg.CommissionRate)
                {
                    CommissionRate = msg.CommissionRate;
                    instrument.CommissionRate = msg.CommissionRate;
                    Commission = instrument.Commission();
                    RecalculateEffectiveSpread();
                }
            }
        }

        /// <summary>
        /// Adds commission per point to the quoted spread scaled by Digits. Non-index example:
        /// Commission 10, PointValue 10, ask − bid 0.0002, Digits 5 gives 0.1 × (1 + 20) = 2.1.
        /// Indices scale by 10^(Digits − 1), floored at 10^0. Index example: Commission 5,
        /// PointValue 1, ask − bid 1.5, Digits 2 gives 5 + 15 = 20.
        /// </summary>
        void RecalculateEffectiveSpread()
        {
            try
            {
                if (instrumentGroup == InstrumentGroup.Indices)
					EffectiveSpread = Commission / (PointValue) + (Instrument.Ask - Instrument.Bid) * (decimal)Math.Pow(10, Math.Max((instrumentInfo.Digits - 1), 0));
                else
					EffectiveSpread = 0.1m * (Commission / (PointValue) + (Instrument.Ask - Instrument.Bid) * (decimal)Math.Pow(10, instrumentInfo.Digits));
			}
			catch (Exception)
            {
                // Any failure, such as a zero PointValue or a null Instrument or instrumentInfo,
                // leaves the effective spread at zero instead of throwing.
                EffectiveSpread = decimal.Zero;
            }
        }


    }
}
