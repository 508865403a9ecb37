/*
 * Draws one stop-loss or take-profit level of an order as a draggable chart marker, showing the
 * level's price together with its distance from the open price in pips and in money. The
 * constructor labels the marker and calls OnUpdateOrder, which refreshes it from the order unless
 * a drag or a pending change is in progress. While the user drags, SetUpdatingPrice stores the
 * candidate price and previews the figures. OnModifyCommand then sends that price to the platform
 * if it moved far enough. A level of zero counts as unset; the marker is then grayed out and its
 * detail panels are hidden.
 */
using System;
using System.Windows;
using NLog;
using SmartOrders.Config;
using SmartOrders.MT4;

namespace SmartOrders.UI.Views.ChartControls
{
    public class LimitPositionView : PositionView
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raises OnIsDraggedByParentChanged only when the value actually changes.
        /// </summary>
        public bool IsDraggedByParent 
        { 
            get { return this.isDraggedByParent; } 
            set
            {
                if (this.isDraggedByParent != value)
                {
                    this.isDraggedByParent = value;
                    this.OnIsDraggedByParentChanged();
                }
            }
        }

        public bool IsActive
        {
            get 
            {
                // A stored level of 0 means this stop loss or take profit is not set.
                return this.limitType == LimitPositionViewType.TP ? 
                    Order.TakeProfit != 0 : 
                    Order.StopLoss != 0;
            }
        }

        public LimitPositionView(LimitPositionViewType limitType, Meta4Order order, IInstrumentInfoProvider infoProvider,
            ICommandManager commandManager, ISOConfig config, IWindowConfig windowConfig, IWindowManager windowManager) 
            : base(order, infoProvider, commandManager, config, windowConfig, windowManager)
        {
            this.limitType = limitType;
            if (limitType == LimitPositionViewType.TP)
            {
                this.OrderText.Text = "TP #" + order.Order;
            }
            else if (limitType == LimitPositionViewType.SL)
            {
                this.OrderText.Text = "SL #" + order.Order;
            }
            // Fills the price and profit labels straight away, because the marker starts out not
            // dragging and not updating.
            this.OnUpdateOrder(order);
        }

        /// <summary>
        /// Reapplies panel visibility every time, but reloads the price from the order only when no
        /// drag, parent drag or sent modification is under way, so a pending price is not
        /// overwritten by the order's older value.
        /// </summary>
        protected override void OnUpdateOrder(Meta4Order order)
        {
            this.IsDragable = true;
            this.OnIsExpandedChanged();
            if (!this.IsDragging && !this.IsUpdating && !this.IsDraggedByParent)
            {
                this.ToggleGrayout(!this.IsActive);
                UpdateOrder(order, this.limitType == LimitPositionViewType.SL ? order.StopLoss : order.TakeProfit);
                this.UpdatingBlocked = false;
            }
        }

        /// <summary>
        /// With no instrument info, the profit labels show "-" and the price is printed with five
        /// decimals. Otherwise the price is rounded to the instrument's digits and the pip factor
        /// is 10 to the power of the digits, or of minus PipPosition when settings exist. Example:
        /// digits 5, no settings, open 1.10000, level 1.10250 gives 0.00250 × 100000 = 250 pips;
        /// with PipPosition -4 it gives 25 pips. Short orders flip the sign.
        /// </summary>
        private void UpdateOrder(Meta4Order order, decimal newPrice)
        {
            InstrumentInfo instrumentInfo = this.instrumentProvider.TryGetInstrumentInfo(order.Symbol);
            InstrumentSettings instrumentSettings;
            bool settingsExist = this.config.InstrumentsSettings.TryGetValue(order.Symbol, out instrumentSettings);
            if (instrumentInfo == null)
            {
                this.ProfitInPipsText.Text = this.ProfitInCcyText.Text = "-";
                this.OpenPriceText.Text = newPrice.ToString("F5");
            }
            else
            {
                newPrice = Math.Round(newPrice, instrumentInfo.Digits);

                int pipLength = instrumentInfo.Digits;
                if (settingsExist) pipLength = -instrumentSettings.PipPosition;
                decimal factorToPips = (decimal)Math.Pow(10, pipLength);
                decimal priceDelta = newPrice - order.OpenPrice;
                decimal profitInPips = factorToPips * priceDelta;
                if (order.Type.IsShort())
                {
                    priceDelta *= -1;
                    profitInPips *= -1;
                }

                // While dragging, the pips always show three decimals; at rest, trailing zeros are
                // dropped.
                if (this.IsDragging)
                    this.ProfitInPipsText.Text = string.Format("pips: {0:0.000}", profitInPips);
                else
                    this.ProfitInPipsText.Text = string.Format("pips: {0:0.###}", profitInPips);
                this.ProfitInCcyText.Text = string.Format("PLN: {0:F2}", CalculateCcyProfit(priceDelta));

                string priceFormat = "F" + (instrumentInfo == null ? 5 : instrumentInfo.Digits);
                this.OpenPriceText.Text = newPrice.ToString(priceFormat);
            }
        }

        /// <summary>
        /// An unset level that is not being dragged hides all three panels. A drag shows the profit
        /// and price panels but never the close panel. Otherwise, all three follow IsExpanded.
        /// </summary>
        protected override void OnIsExpandedChanged()
        {
            Visibility visibility = this.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            
            if (!this.IsActive && !this.IsDragging)
            {
                this.CloseOrderPanel.Visibility = Visibility.Collapsed;
                this.ProfitPanel.Visibility = Visibility.Collapsed;
                this.OpenPricePanel.Visibility = Visibility.Collapsed;
            }
            else if (this.IsDragging)
            {
                this.CloseOrderPanel.Visibility = Visibility.Collapsed;
                this.ProfitPanel.Visibility = Visibility.Visible;
                this.OpenPricePanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.CloseOrderPanel.Visibility = visibility;
                this.ProfitPanel.Visibility = visibility;
                this.OpenPricePanel.Visibility = visibility;
            }
        }

        /// <summary>
        /// Converts the price move to points (10^digits) and then multiplies by tick value and
        /// lots: a 0.0025 move at 5 digits is 250 points × TickValue × Lots. Called only from
        /// UpdateOrder's branch where the instrument info was found.
        /// </summary>
        protected decimal CalculateCcyProfit(decimal priceDelta)
        {
            InstrumentInfo instrumentInfo = this.instrumentProvider.TryGetInstrumentInfo(this.Order.Symbol);
            return priceDelta * (decimal)Math.Pow(10, instrumentInfo.Digits) * instrumentInfo.TickValue * this.Order.Lots;
        }

        /// <summary>
        /// Removes only this marker's level by sending 0 for it, and resends the order's other
        /// level unchanged.
        /// </summary>
        protected override void OnClosePosition(object sender, RoutedEventArgs e)
        {
            decimal sl = this.Order.StopLoss;
            decimal tp = this.Order.TakeProfit;

            if (this.limitType == LimitPositionViewType.SL)
                sl = 0;
            else if (this.limitType == LimitPositionViewType.TP)
                tp = 0;

            int id = this.commandManager.ModifyOrder(this.Order.Order, this.Order.Symbol,
                this.Order.OpenPrice, sl, tp, false);
            this.OnCommand(id);
        }

        protected override void OnModifyCommand()
        {
            // Prepare variables
            double sl = (double)this.Order.StopLoss;
            double tp = (double)this.Order.TakeProfit;
            // Choose which will be updated. Ignore if new values are close enough to the old ones.
            if (this.limitType == LimitPositionViewType.SL)
            {
                log.Debug("Setting stop loss. delta: " + Math.Abs(this.updatingPrice - (double)this.Order.StopLoss));
                // A drag that ends closer than GetMinimumDelta to the current level sends nothing.
                if (Math.Abs(this.updatingPrice - (double)this.Order.StopLoss) < this.GetMinimumDelta())
                    return;
                sl = this.updatingPrice;
            }
            else
            {
                log.Debug("Setting take profit. delta: " + Math.Abs(this.updatingPrice - (double)this.Order.TakeProfit));
                if (Math.Abs(this.updatingPrice - (double)this.Order.TakeProfit) < this.GetMinimumDelta())
                    return;
                tp = this.updatingPrice;
            }
            // Send command to MT
            this.IsUpdating = true;
            this.updatingCommandId = this.commandManager.ModifyOrder(this.Order.Order, 
                this.Order.Symbol, (double)this.Order.OpenPrice, sl, tp, false);

            this.OnCommand(this.updatingCommandId);
        }

        /// <summary>
        /// Stores the price that OnModifyCommand will send, and previews its labels without
        /// changing the order.
        /// </summary>
        public override void SetUpdatingPrice(double price)
        {
            this.updatingPrice = price;
            UpdateOrder(this.Order, (decimal)price);
        }

        private bool isDraggedByParent;
        private LimitPositionViewType limitType;

        private void OnIsDraggedByParentChanged()
        {
        }

        private void OnIsActiveChanged()
        {
        }

        private bool isGrayedOut;
        /// <summary>
        /// Restyles only when the grayed-out state actually changes.
        /// </summary>
        public void ToggleGrayout(bool grayedOut)
        {
            if (this.isGrayedOut != grayedOut)
            {
                this.isGrayedOut = grayedOut;
                this.ReApplyStyles();
            }
        }

        /// <summary>
        /// When grayed out, picks the inactive style: in color mode long or short by order type
        /// (any non-long type gets the short one), otherwise the mono one. Every other case falls
        /// back to the base style.
        /// </summary>
        protected override Style TryFindBorderStyle()
        {
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                if (this.isGrayedOut)
                    return this.TryFindResource(this.Order.Type.IsLong() ? "BorderLongInactive" : "BorderShortInactive") as Style;
            }
            else
            {
                if (this.isGrayedOut) return this.TryFindResource("BorderMonoInactive") as Style;
            }
            return base.TryFindBorderStyle();
        }

        /// <summary>
        /// Same choice as TryFindBorderStyle, applied to text blocks.
        /// </summary>
        protected override Style TryFindTextBlockStyle()
        {
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                if (this.isGrayedOut)
                    return this.TryFindResource(this.Order.Type.IsLong() ? "TextBlockLongInactive" : "TextBlockShortInactive") as Style;
            }
            else
            {
                if (this.isGrayedOut) return this.TryFindResource("TextBlockMonoInactive") as Style;
            }
            return base.TryFindTextBlockStyle();
        }
    }
}
