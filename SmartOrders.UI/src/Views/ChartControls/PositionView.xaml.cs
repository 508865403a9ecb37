/*
 * Shows one order as a chart overlay: an order-number tag that expands on hover into profit,
 * open-price and close panels, plus, for orders other than Buy and Sell, a drag handle for moving
 * the order vertically. Each vertical mouse step is passed on through MoveRequest. On release,
 * OnModifyCommand takes the price last stored by SetUpdatingPrice and sends a modify command that
 * shifts open price, stop loss and take profit by the same delta. While that command is pending,
 * IsUpdating blocks new drags. OnCommandResult clears it and sets a short block that lasts until
 * the next UpdateOrder or for one second. Styles are picked from resources by colour mode, long or
 * short side, and brightness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;
using NLog;
using BelvaNex.Forex.Windows.Controls;
using System;
using System.Windows.Media;
using BelvaNex.NativeLib;
using BelvaNex.NativeLib.Structures;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SmartOrders.Config;
using SmartOrders.Windows;
using SmartOrders.CommandResults;
using SmartOrders.MT4;

namespace SmartOrders.UI.Views.ChartControls
{
    public partial class PositionView : UserControl, ICloseable
    {
        protected IInstrumentInfoProvider instrumentProvider;
        protected ICommandManager commandManager;
        protected ISOConfig config;
        protected IWindowConfig windowConfig;
        protected IWindowManager windowManager;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private bool isDragging = false;
        private bool isDragable = false;
        private bool isExpanded = false;
        private bool isUpdating = false;

        /// <summary>
        /// Cursor position in screen coordinates from the previous mouse step. Each move is
        /// measured relative to it.
        /// </summary>
        private Point lastDragPoint;
        /// <summary>
        /// Running total of the vertical movement since the drag began. It is reset to zero on
        /// mouse down.
        /// </summary>
        private Vector dragOffset;

        /// <summary>
        /// Price stored by SetUpdatingPrice during a drag. OnModifyCommand uses it as the new open
        /// price.
        /// </summary>
        protected double updatingPrice;
        /// <summary>
        /// Id of the pending modify command. OnCommandResult only reacts to a result carrying this
        /// id.
        /// </summary>
        protected int updatingCommandId;
        /// <summary>
        /// Time the last modify result arrived. Until one is received it keeps the DateTime
        /// default, so WasUpdatingRecently is false.
        /// </summary>
        private DateTime finishedUpdating;

        private bool updatingBlocked;

        protected bool isBright;

        public event Action<PositionView> MoveToFrontRequest;
        public event Action<PositionView, Vector> MoveRequest;
        public event Action<int> CloseCommand;
        public event Action<PositionView> DraggingBegin;
        public event Action<PositionView> DraggingEnd;
        public event Action<PositionView, CommandResult> UpdateFinished;

        #region Properties

        public bool IsDragable
        {
            get { return isDragable; }
            set
            {
                if (isDragable != value)
                {
                    isDragable = value;
                    OnIsDragableChanged();
                }
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnIsExpandedChanged();
                }
            }
        }

        public bool IsDragging
        {
            get { return isDragging; }
            set
            {
                if (isDragging != value)
                {
                    isDragging = value;
                }
            }
        }

        public bool IsUpdating
        {
            get { return isUpdating; }
            set
            {
                if (isUpdating != value)
                {
                    isUpdating = value;
                }
            }
        }

        public DateTime FinishedUpdating
        {
            get { return finishedUpdating; }
            set { finishedUpdating = value; }
        }

        public bool WasUpdatingRecently
        {
            get
            {
                // True for 1000 ms after the last modify result. Example: a result at 12:00:00.200
                // counts as recent until 12:00:01.200.
                return (DateTime.Now - finishedUpdating).TotalMilliseconds < 1000;
            }
        }

        public bool UpdatingBlocked
        {
            // Blocks new drags only while both hold: the flag set by OnCommandResult has not yet
            // been cleared by OnUpdateOrder, and the result is under one second old. The block
            // therefore lifts on whichever happens first.
            get { return updatingBlocked && WasUpdatingRecently; }
            protected set { updatingBlocked = value; }
        }

        public Meta4Order Order
        {
            get;
            private set;
        }

        public bool Visible
        {
            get
            {
                return Main.Visibility == Visibility.Visible;
            }
        }

        #endregion

        public PositionView(Meta4Order order, IInstrumentInfoProvider infoProvider, ICommandManager commandManager, ISOConfig config, IWindowConfig windowConfig, IWindowManager windowManager)
        {
            this.commandManager = commandManager;
            this.instrumentProvider = infoProvider;
            this.config = config;
            this.windowConfig = windowConfig;
            this.windowManager = windowManager;

            // Must run before UpdateOrder, because OnUpdateOrder writes to named elements created
            // here.
            InitializeComponent();
            UpdateOrder(order);
            OrderText.Text = String.Format("#{0}", order.Order);
            // The field is already false, so this setter does not fire. The explicit calls below
            // apply the initial panel visibility instead.
            IsExpanded = false;

            OnIsExpandedChanged();
            // Needed when the order is Buy or Sell. OnUpdateOrder then leaves IsDragable at its
            // false default without triggering the change handler, so without this call the drag
            // panel would keep its initial visibility.
            OnIsDragableChanged();

            InvalidateMeasure();
            UpdateLayout();
            ReApplyStyles();
        }

        #region Public methods

        public void UpdateOrder(Meta4Order order)
        {
            Order = order;
            // Order is assigned first, because OnUpdateOrder reads both the property and the
            // parameter.
            OnUpdateOrder(order);
        }

        public virtual void SetUpdatingPrice(double price)
        {
            InstrumentInfo instrument = instrumentProvider.TryGetInstrumentInfo(Order.Symbol);
            // Uses the instrument's digit count, or 5 when the symbol is unknown. Example: with 3
            // digits and price 145.1234, the text becomes "O: 145.123".
            string format = "F" + (instrument == null ? 5 : instrument.Digits);
            OpenPriceText.Text = "O: " + price.ToString(format);
            updatingPrice = price;
        }

        public void Close()
        {
            log.Debug("Position View Close");
        }

        #endregion

        #region Protected & private

        protected virtual void OnIsDragableChanged()
        {
            DragDropPanel.Visibility = isDragable ? Visibility.Visible : Visibility.Hidden;            
        }

        protected virtual void OnIsExpandedChanged()
        {
            // Market orders show profit and close panels on hover and never the open price. Other
            // orders never show profit but show the close panel, plus the open price on hover or
            // while being dragged.
            Visibility visiblityValue = isExpanded ? Visibility.Visible : Visibility.Hidden;

            if (Order.Type.IsMarket())
            {
                ProfitPanel.Visibility = visiblityValue;
                CloseOrderPanel.Visibility = visiblityValue;
                OpenPricePanel.Visibility = Visibility.Hidden;
            }
            else
            {
                ProfitPanel.Visibility = Visibility.Hidden;
                CloseOrderPanel.Visibility = visiblityValue;

                // if the order is being moved, and toggled to pending,
                // open price panel should be shown
                if (IsDragging)
                    OpenPricePanel.Visibility = Visibility.Visible;
                else
                    OpenPricePanel.Visibility = visiblityValue;
            }
        }

        #region Mouse events

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            IsExpanded = true;
            OnMoveToFrontRequest();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            IsExpanded = false;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignores presses while a modify command is pending or just after its result, so a
            // second drag cannot start on stale order data.
            if (IsUpdating || UpdatingBlocked)
                return;
            
            POINT point = new POINT();
            if (IsDragable)
            {
                // The cursor is read in screen coordinates through the Windows API rather than
                // from the event args. If the call fails, no drag begins.
                if (!User32.GetCursorPos(out point))
                    return;

                lastDragPoint = new Point(point.X, point.Y);

                dragOffset = new Vector(0, 0);
                
                IsDragging = true;
                // Capturing the mouse keeps move and button-up events coming to this control even
                // after the cursor leaves it during a drag.
                Mouse.Capture(this);
                OnDraggingBegin();
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                IsDragging = false;
                Mouse.Capture(null);
                // The modify command is issued before DraggingEnd handlers run, so they already
                // see IsUpdating set when a command was sent.
                OnModifyCommand();
                OnDraggingEnd();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            POINT current = new POINT();
            if (IsDragging)
            {

                if (User32.GetCursorPos(out current))
                {
                    Point point = new Point(current.X, current.Y);
                    Vector offset = point - lastDragPoint;
                    // Horizontal movement is discarded, so only vertical offsets are reported.
                    // Example: a step from (100, 200) to (104, 190) reports (0, -10).
                    offset.X = 0;
                    
                    lastDragPoint = point;
                    dragOffset += offset;

                    OnMoveRequest(offset);
                }
            }
        }

        #endregion

        protected virtual void OnClosePosition(object sender, RoutedEventArgs e)
        {
            string questionString = String.Format("Czy chcesz zamknąć pozycję #{0}?", Order.Order);
            string caption = "Potwierdzenie zamknięcia pozycji";
            int commandId;
            // The confirmation dialog appears only when ConfirmOrders is set. Any answer other
            // than Yes cancels the close.
            if (windowConfig.OrderSettings.ConfirmOrders)
            {
                MessageBoxResult result = BreDialogBox.Show(windowManager.MainWindowHandle, questionString, caption,
                                                            BreDialogBoxButton.YesNo, BreDialogBoxIcon.Question);
                if (result != MessageBoxResult.Yes)
                    return;
            }
            commandId = commandManager.CloseOrder(Order.Order, Order.Symbol, false);
            OnCommand(commandId);
        }

        protected virtual void OnModifyCommand()
        {
            double currentPrice = updatingPrice;

            // The whole order moves by the same delta, and a stop loss or take profit of 0 stays
            // 0. Example: open 1.10000, stored price 1.10250, stop loss 1.09500, take profit 0:
            // the delta is 0.00250, the new stop is 1.09750, and take profit stays 0.
            double priceDelta = currentPrice - (double)Order.OpenPrice;
            double currentStopPrice = Order.StopLoss == 0 ? 0 : (double)Order.StopLoss + priceDelta;
            double currentTakeProfit = Order.TakeProfit == 0 ? 0 : (double)Order.TakeProfit + priceDelta;
            // A move smaller than one instrument point sends nothing and leaves IsUpdating false,
            // so the drag ends with no command.
            if (Math.Abs(priceDelta) < GetMinimumDelta())
                return;

            IsUpdating = true;
            updatingCommandId = commandManager.ModifyOrder(Order.Order, Order.Symbol, currentPrice, currentStopPrice,
                                                            currentTakeProfit, false);
            OnCommand(updatingCommandId);
        }

        /// <summary>
        /// Smallest price change that counts as a move: the instrument's Point, or 0.00001 when the
        /// symbol is unknown.
        /// </summary>
        protected double GetMinimumDelta()
        {
            InstrumentInfo instrument = instrumentProvider.TryGetInstrumentInfo(Order.Symbol);
            if (instrument == null)
                return 0.00001;
            return (double)instrument.Point;
        }


        /// <summary>
        /// Results with any other command id, or that arrive when no modify is pending, are
        /// ignored.
        /// </summary>
        public virtual void OnCommandResult(CommandResult commandResult)
        {
            if (IsUpdating && updatingCommandId == commandResult.CommandId)
            {
                IsUpdating = false;
                UpdatingBlocked = true;
                finishedUpdating = DateTime.Now;
                OnUpdateFinished(commandResult);
            }
        }

        protected virtual void OnUpdateOrder(Meta4Order order)
        {
            // Only Buy and Sell orders are fixed. Every other order type gets the drag handle.
            if (Order.Type == OrderCommand.Buy || Order.Type == OrderCommand.Sell)
            {
                IsDragable = false;
            }
            else
            {
                IsDragable = true;
            }

            OnIsExpandedChanged();

            ProfitInCcyText.Text = "PLN: " + order.Profit.ToString("F2");
            ProfitInPipsText.Text = "pips: " + ConvertPointsToPips(order.PipProfit).ToString("0.###");
            
            // The open price is not overwritten while dragging or while a modify is pending, so
            // the price shown by SetUpdatingPrice stays visible.
            if (Order.Type.IsPending() && !IsDragging && !IsUpdating)
            {
                InstrumentInfo instrument = instrumentProvider.TryGetInstrumentInfo(order.Symbol);
                string format = "F" + (instrument == null ? 5 : instrument.Digits);
                OpenPriceText.Text = "O: " + order.OpenPrice.ToString(format);
            }

            // A fresh order update lifts the post-result block at once, without waiting out the
            // one-second window.
            UpdatingBlocked = false;
        }


        protected virtual void OnDraggingBegin()
        {
            var handler = DraggingBegin;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected virtual void OnDraggingEnd()
        {
            var handler = DraggingEnd;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected virtual void OnUpdateFinished(CommandResult commandResult)
        {
            var handler = UpdateFinished;
            if (handler != null)
            {
                handler(this, commandResult);
            }
        }

        protected virtual void OnMoveToFrontRequest()
        {
            var handler = MoveToFrontRequest;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected virtual void OnMoveRequest(Vector offset)
        {
            var handler = MoveRequest;
            if (handler != null)
            {
                handler(this, offset);
            }
        }

        /// <summary>
        /// Raises CloseCommand with the command id. Both the close and the modify paths report
        /// through this event.
        /// </summary>
        protected virtual void OnCommand(int commandId)
        {
            var handler = CloseCommand;
            if (handler != null)
            {
                handler(commandId);
            }
        }

        /// <summary>
        /// Returns the points unchanged when the symbol has no settings or no instrument info.
        /// Otherwise it scales by 10 to the power of minus (Digits + PipPosition). Example: Digits
        /// 5 and PipPosition -4 give a factor of 0.1, so 25 points become 2.5.
        /// </summary>
        protected decimal ConvertPointsToPips(int points)
        {
            string symbol = Order.Symbol;
            InstrumentSettings settings;
            if (!config.InstrumentsSettings.TryGetValue(symbol, out settings))
                return points;

            var info = instrumentProvider.TryGetInstrumentInfo(symbol);
            if (info == null)
                return points;

            return (decimal) Math.Pow(10.0, -(info.Digits + settings.PipPosition))*points;
        }

        #endregion

        /// <summary>
        /// Restyling happens only when the brightness actually changes.
        /// </summary>
        public void ToggleBright(bool bright)
        {
            if (isBright != bright)
            {
                isBright = bright;
                ReApplyStyles();
            }
        }

        /// <summary>
        /// Border, text and drag-handle styles are applied only when their resource is found;
        /// otherwise the current style stays. The close button style is assigned even when no
        /// resource matched, and a null style reverts it to the default.
        /// </summary>
        public void ReApplyStyles()
        {
            Style style = TryFindBorderStyle();
            TryApplyBorderStyle(style);

            style = TryFindTextBlockStyle();
            TryApplyTextBlockStyle(style);

            Style rectangleStyle = null;
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                rectangleStyle = TryFindResource("HandleFillColor") as Style;
            }
            else
            {
                rectangleStyle = TryFindResource("HandleFillMono") as Style;
            }

            if (rectangleStyle != null)
            {
                foreach (StackPanel panel in DragDropPanel.Children.OfType<StackPanel>())
                {
                    foreach (Rectangle rect in panel.Children.OfType<Rectangle>())
                    {
                        rect.Style = rectangleStyle;
                    }
                }
            }

            Style buttonStyle = null;
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                if (Order.Type.IsLong())
                    buttonStyle = TryFindResource("ButtonLong") as Style;
                else if (Order.Type.IsShort())
                    buttonStyle = TryFindResource("ButtonShort") as Style;
            }
            else
            {
                buttonStyle = TryFindResource("ButtonMono") as Style;
            }
            CloseOrderButton.Style = buttonStyle;
        }

        protected virtual Style TryFindBorderStyle()
        {
            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                // Builds names such as "BorderLongBright" or "BorderShort". Any order that is not
                // long uses the Short variant.
                string styleName = "Border" + (Order.Type.IsLong() ? "Long" : "Short") + (isBright ? "Bright" : "");
                return TryFindResource(styleName) as Style;
            }
            else
            {
                return TryFindResource("BorderMono" + (isBright ? "Bright" : "")) as Style;
            }
        }

        protected virtual Style TryFindTextBlockStyle()
        {

            if (windowConfig.ChartingSettings.ChartingColor == ChartingColor.Color)
            {
                return TryFindResource(Order.Type.IsLong() ? "TextBlockLong" : "TextBlockShort") as Style;
            }
            else
            {
                return TryFindResource("TextBlockMono") as Style;
            }

        }

        protected void TryApplyBorderStyle(Style style)
        {
            if (style != null)
            {
                OrderTextPanel.Style = style;
                OpenPriceBorder.Style = style;
                ProfitInCcyBorder.Style = style;
                ProfitBorder.Style = style;
            }
        }

        protected void TryApplyTextBlockStyle(Style style)
        {
            if (style != null)
            {
                OrderText.Style = style;
                OpenPriceText.Style = style;
                ProfitInCcyText.Style = style;
                ProfitInPipsText.Style = style;
            }
        }

        public void ToggleVisibility(bool visible)
        {
            ToggleVisibility(visible ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Changes only the Main element, which is what the Visible property reads back.
        /// </summary>
        public virtual void ToggleVisibility(Visibility visibility)
        {
            if (Main.Visibility != visibility)
            {
                Main.Visibility = visibility;
            }
        }
    }
}
