/*
 * Places one trading order on a chart as three pinned label windows (open price, stop loss, take
 * profit), each with a line window beside it, and keeps them matched to prices and to each other.
 * Create builds all six hosts on the chart handle and then subscribes to the label views' events.
 * Tick and UpdateOrder reposition labels from prices, while the drag handlers move labels by pixel
 * offsets and turn positions back into prices. The IsDragging, IsUpdating and IsDraggedByParent
 * flags decide which of these two paths may move a label. Close must be called to unsubscribe and
 * close every host.
 */
using System;
using System.Windows;
using NLog;
using SmartOrders.Charting;
using SmartOrders.CommandResults;
using SmartOrders.MT4;
using SmartOrders.UI;
using SmartOrders.UI.Views.ChartControls;
using SmartOrders.Windows;

namespace SmartOrders.Domain.Chart {

	public class ChartOrder {
		
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Label views for the open price, stop loss and take profit, each paired with a line view
		/// that is shown only while a drag is in progress.
		/// </summary>
		public PositionView OrderView { get; private set; }
		public LineView OrderLineView { get; private set; }
		public LimitPositionView StopLossView { get; private set; }
		public LineView StopLossLineView { get; private set; }
		public LimitPositionView TakeProfitView { get; private set; }
		public LineView TakeProfitLineView { get; private set; }

		/// <summary>
		/// Each view lives in its own host pinned to the chart; labels sit at the scaled
		/// XPixelOffset and lines at x = 3.
		/// </summary>
		public PinnedWpfWindowHost OrderHost { get; private set; }
		public PinnedWpfWindowHost OrderLineHost { get; private set; }
		public PinnedWpfWindowHost StopLossHost { get; private set; }
		public PinnedWpfWindowHost TakeProfitHost { get; private set; }
		public PinnedWpfWindowHost TakeProfitLineHost { get; private set; }
		public PinnedWpfWindowHost StopLossLineHost { get; private set; }

		public ChartUIInfo ChartInfo { get; private set; }
		public ICommandManager CommandManager { get; private set; }
		public IInstrumentInfoProvider InstrumentProvider { get; set; }
		
		private ChartOrder() {}
		
		public static ChartOrder Create(
			Meta4Order order,
			IInstrumentInfoProvider instrumentProvider,
			ICommandManager commandManager,
			ISOConfig config,
			IWindowConfig windowConfig,
			IWindowManager windowManager,
			ChartUIInfo info
		) {
			// offsetY is reused for each pair, so every line host starts at the same Y as the
			// label created just before it.
			int offsetY = 0;
			ChartOrder chartOrder = new ChartOrder();
			chartOrder.ChartInfo = info;
			chartOrder.CommandManager = commandManager;
			chartOrder.InstrumentProvider = instrumentProvider;

			chartOrder.OrderView = new PositionView(order, instrumentProvider, commandManager, config, windowConfig, windowManager);
			offsetY = (int)ChartUtils.GetPixelOffset(info, order.OpenPrice);
			chartOrder.OrderHost = WindowHostBase.CreatePinWindow(info.InstrumentName, DpiHelper.ScaleX(ChartUtils.XPixelOffset), offsetY, 0, 0, info.ChartHandle, chartOrder.OrderView) as PinnedWpfWindowHost;
			chartOrder.OrderView.ToggleVisibility(ChartUtils.GetVisibility(info, offsetY));
			
			chartOrder.OrderLineView = new LineView(order, windowConfig, 3);
			chartOrder.OrderLineHost = WindowHostBase.CreatePinWindow(info.InstrumentName, 3, offsetY, 0, 0, info.ChartHandle, chartOrder.OrderLineView) as PinnedWpfWindowHost;
			
			chartOrder.StopLossView = new LimitPositionView(LimitPositionViewType.SL, order, instrumentProvider, commandManager, config, windowConfig, windowManager);
			offsetY = (int)ChartUtils.GetPixelOffset(info, order.StopLoss);
			chartOrder.StopLossHost = WindowHostBase.CreatePinWindow(info.InstrumentName, DpiHelper.ScaleX(ChartUtils.XPixelOffset), offsetY, 0, 0, info.ChartHandle, chartOrder.StopLossView) as PinnedWpfWindowHost;
			
			chartOrder.StopLossLineView = new LineView(order, windowConfig, 3);
			chartOrder.StopLossLineHost = WindowHostBase.CreatePinWindow(info.InstrumentName, 3, offsetY, 0, 0, info.ChartHandle, chartOrder.StopLossLineView) as PinnedWpfWindowHost;
			
			chartOrder.TakeProfitView = new LimitPositionView(LimitPositionViewType.TP, order, instrumentProvider, commandManager, config, windowConfig, windowManager);
			offsetY = (int)ChartUtils.GetPixelOffset(info, order.TakeProfit);
			chartOrder.TakeProfitHost = WindowHostBase.CreatePinWindow(info.InstrumentName, DpiHelper.ScaleX(ChartUtils.XPixelOffset), offsetY, 0, 0, info.ChartHandle, chartOrder.TakeProfitView) as PinnedWpfWindowHost;
			
			chartOrder.TakeProfitLineView = new LineView(order, windowConfig, 3);
			chartOrder.TakeProfitLineHost = WindowHostBase.CreatePinWindow(info.InstrumentName, 3, offsetY, 0, 0, info.ChartHandle, chartOrder.TakeProfitLineView) as PinnedWpfWindowHost;
			
			// Run after all hosts exist so that a zero stop loss or take profit goes through the
			// hidden or anchored-to-order rules instead of staying at the raw offset.
			chartOrder.UpdateStopLossViewPosition(order);
			chartOrder.UpdateTakeProfitViewPosition(order);

			// Subscriptions come last because the handlers use every host and view set above.
			chartOrder.RegisterEvents();

			return chartOrder;
		}

		public void Close() {
			// Unsubscribe before closing so no handler runs against a closed host.
			UnregisterEvents();

			OrderHost.Close();
			OrderLineHost.Close();
			StopLossHost.Close();
			StopLossLineHost.Close();
			TakeProfitHost.Close();
			TakeProfitLineHost.Close();
		}

		public void Tick() {
			Point pos = ChartUtils.GetPixelPosition(ChartInfo, OrderView.Order.OpenPrice);
			// The order label follows the open price only when the user is not dragging it and no
			// edit is pending or just finished. Its visibility is refreshed either way.
			if(!OrderView.IsDragging && !OrderView.IsUpdating && !OrderView.WasUpdatingRecently) OrderHost.MoveTo(pos);
			OrderView.ToggleVisibility(ChartUtils.GetVisibility(ChartInfo, pos.Y));

			// Limit labels also stay put while the order label drags them along
			// (IsDraggedByParent).
			if(!TakeProfitView.IsDragging && !TakeProfitView.IsUpdating && !TakeProfitView.WasUpdatingRecently && !TakeProfitView.IsDraggedByParent) UpdateTakeProfitViewPosition(OrderView.Order);
			if(!StopLossView.IsDragging && !StopLossView.IsUpdating && !StopLossView.WasUpdatingRecently && !StopLossView.IsDraggedByParent) UpdateStopLossViewPosition(OrderView.Order);
		}

		public void UpdateOrder(Meta4Order newOrder) {
			OrderView.UpdateOrder(newOrder);
			StopLossView.UpdateOrder(newOrder);
			TakeProfitView.UpdateOrder(newOrder);

			// Unlike Tick, WasUpdatingRecently is not checked here, so new order data can
			// reposition a limit label right after an edit.
			if(!TakeProfitView.IsDragging && !TakeProfitView.IsUpdating && !TakeProfitView.IsDraggedByParent) UpdateTakeProfitViewPosition(newOrder);
			if(!StopLossView.IsDragging && !StopLossView.IsUpdating && !StopLossView.IsDraggedByParent) UpdateStopLossViewPosition(newOrder);
		}

		private void UpdateTakeProfitViewPosition(Meta4Order order) {
			UpdateLimitViewOnPrice(TakeProfitView, TakeProfitHost, order.TakeProfit);
		}
		private void UpdateStopLossViewPosition(Meta4Order order) {
			UpdateLimitViewOnPrice(StopLossView, StopLossHost, order.StopLoss);
		}

		/// <summary>
		/// A price of 0 means the limit is not set. The label then shows only while the order label
		/// is hovered, anchored one order-label height away. Otherwise it sits at the price's pixel
		/// offset.
		/// </summary>
		private void UpdateLimitViewOnPrice(LimitPositionView view, PinnedWpfWindowHost host, decimal price) {
			if(price == 0) {
				if(OrderView.IsMouseOver) {
					int orderOffset = (int)ChartUtils.GetPixelOffset(ChartInfo, OrderView.Order.OpenPrice);
					int offset = (int)GetOffsetForAnchoredLimit(orderOffset, view);
					var visibility = ChartUtils.GetVisibility(ChartInfo, offset);
					if(visibility == Visibility.Visible) {
						host.MoveTo(DpiHelper.ScaleX(ChartUtils.XPixelOffset), offset);
						view.ToggleVisibility(true);
					}
					else {
						view.ToggleVisibility(false);
					}
				}
				else {
					// Stays visible while the pointer is over the limit label itself.
					if(!view.IsMouseOver) view.ToggleVisibility(false);
				}
			}
			else {
				int offset = (int)ChartUtils.GetPixelOffset(ChartInfo, price);
				Visibility visibility = ChartUtils.GetVisibility(ChartInfo, offset);
				// The host is moved only while the label is visible. A hidden label keeps its old
				// position until its visibility is toggled back on.
				if(view.Visible) {
					host.MoveTo(DpiHelper.ScaleX(ChartUtils.XPixelOffset), offset);
				}
				view.ToggleVisibility(visibility);
			}
		}

		/// <summary>
		/// All three hosts are raised in a fixed order, so the order label ends on top. The sender
		/// is then raised once more so that it ends up frontmost.
		/// </summary>
		private void ViewMoveToFrontRequest(PositionView sender) {
			this.StopLossHost.MoveToFront();
			this.TakeProfitHost.MoveToFront();
			this.OrderHost.MoveToFront();

			if(sender == OrderView) {
				OrderHost.MoveToFront();
			}
			else if(sender == StopLossView) {
				StopLossHost.MoveToFront();
			}
			else if(sender == TakeProfitView) {
				TakeProfitHost.MoveToFront();
			}
		}
		/// <summary>
		/// Moves the dragged label by the pixel delta and reports the price at its new Y as a
		/// pending price. If the host refuses the move, nothing else moves.
		/// </summary>
		private void ViewMoveRequest(PositionView view, Vector offset) {
			PinnedWpfWindowHost host = GetHostFromView(view);
			bool moved = host.MoveBy(offset);
			if(!moved) return;

			if(IsSLView(view)) {
				StopLossLineHost.MoveBy(offset);
			}
			else if(IsTPView(view)) {
				TakeProfitLineHost.MoveBy(offset);
			}

			Point pos = host.Position;
			double price = ChartUtils.GetPriceFromOffset(ChartInfo, pos.Y);
			view.SetUpdatingPrice(price);

			// Dragging the order label carries both limit labels and their lines along, each only
			// if its own host moved. Their pending prices and visibility are recomputed from the
			// new Y.
			if(IsOrderView(view)) {
				OrderLineHost.MoveBy(offset);

				if(TakeProfitHost.MoveBy(offset)) {
					TakeProfitLineHost.MoveBy(offset);
					pos = TakeProfitHost.Position;
					price = ChartUtils.GetPriceFromOffset(ChartInfo, pos.Y);
					TakeProfitView.SetUpdatingPrice(price);
					var visibility = ChartUtils.GetVisibility(ChartInfo, pos.Y);
					TakeProfitView.ToggleVisibility(visibility);
					TakeProfitLineView.ToggleVisibility(visibility);
				}
				if(StopLossHost.MoveBy(offset)) {
					StopLossLineHost.MoveBy(offset);
					pos = StopLossHost.Position;
					price = ChartUtils.GetPriceFromOffset(ChartInfo, pos.Y);
					StopLossView.SetUpdatingPrice(price);
					var visibility = ChartUtils.GetVisibility(ChartInfo, pos.Y);
					StopLossView.ToggleVisibility(visibility);
					StopLossLineView.ToggleVisibility(visibility);
				}
			}
		}
		/// <summary>
		/// For an order drag, the limit hosts are first snapped to their stored prices, so the
		/// carried labels start from real price positions rather than from a hover anchor. The
		/// lines of hidden limit labels stay hidden.
		/// </summary>
		private void ViewDraggingBegin(PositionView view) {
			if(IsOrderView(view)) {
				PrepareLineHostToDragging(OrderLineHost, OrderHost, OrderLineView);

				TakeProfitHost.MoveTo(DpiHelper.ScaleX(ChartUtils.XPixelOffset), (int)ChartUtils.GetPixelOffset(ChartInfo, TakeProfitView.Order.TakeProfit));
				PrepareLineHostToDragging(TakeProfitLineHost, TakeProfitHost, TakeProfitLineView);
				if(!TakeProfitView.Visible) TakeProfitLineView.ToggleVisibility(Visibility.Hidden);

				StopLossHost.MoveTo(DpiHelper.ScaleX(ChartUtils.XPixelOffset), (int)ChartUtils.GetPixelOffset(ChartInfo, StopLossView.Order.StopLoss));
				PrepareLineHostToDragging(StopLossLineHost, StopLossHost, StopLossLineView);
				if(!StopLossView.Visible) StopLossLineView.ToggleVisibility(Visibility.Hidden);

				// Blocks Tick and UpdateOrder from repositioning the limit labels while the parent
				// drag is in progress.
				this.TakeProfitView.IsDraggedByParent = true;
				this.StopLossView.IsDraggedByParent = true;
			}
			else if(IsTPView(view)) {
				PrepareLineHostToDragging(TakeProfitLineHost, TakeProfitHost, TakeProfitLineView);
			}
			else if(IsSLView(view)) {
				PrepareLineHostToDragging(StopLossLineHost, StopLossHost, StopLossLineView);
			}
		}
		private void ViewDraggingEnd(PositionView view) {
			// While an edit is still pending, the flags stay set. ViewFinishedUpdating clears them
			// once the order label's update completes.
			if(!view.IsUpdating) {
				TakeProfitView.IsDraggedByParent = false;
				StopLossView.IsDraggedByParent = false;
			}

			OrderLineView.ToggleVisibility(Visibility.Hidden);
			StopLossLineView.ToggleVisibility(Visibility.Hidden);
			TakeProfitLineView.ToggleVisibility(Visibility.Hidden);
		}
		/// <summary>
		/// Only the order view's UpdateFinished is subscribed. When it fires, both limit labels get
		/// a finish time stamp and are released from the parent drag.
		/// </summary>
		private void ViewFinishedUpdating(PositionView view, CommandResult cmdResult) {
			if(!IsOrderView(view)) return;
			TakeProfitView.FinishedUpdating = DateTime.Now;
			StopLossView.FinishedUpdating = DateTime.Now;
			TakeProfitView.IsDraggedByParent = false;
			StopLossView.IsDraggedByParent = false;
		}
		
		/// <summary>
		/// Every subscription here must be mirrored in UnregisterEvents.
		/// </summary>
		private void RegisterEvents() {
			OrderView.MoveToFrontRequest += ViewMoveToFrontRequest;
			StopLossView.MoveToFrontRequest += ViewMoveToFrontRequest;
			TakeProfitView.MoveToFrontRequest += ViewMoveToFrontRequest;

			OrderView.MoveRequest += ViewMoveRequest;
			StopLossView.MoveRequest += ViewMoveRequest;
			TakeProfitView.MoveRequest += ViewMoveRequest;

			OrderView.DraggingBegin += ViewDraggingBegin;
			OrderView.DraggingEnd += ViewDraggingEnd;
			StopLossView.DraggingBegin += ViewDraggingBegin;
			StopLossView.DraggingEnd += ViewDraggingEnd;
			TakeProfitView.DraggingBegin += ViewDraggingBegin;
			TakeProfitView.DraggingEnd += ViewDraggingEnd;

			OrderView.UpdateFinished += ViewFinishedUpdating;

			OrderView.MouseEnter += ViewMouseEnter;
			OrderView.MouseLeave += ViewMouseLeave;
			StopLossView.MouseEnter += ViewMouseEnter;
			StopLossView.MouseLeave += ViewMouseLeave;
			TakeProfitView.MouseEnter += ViewMouseEnter;
			TakeProfitView.MouseLeave += ViewMouseLeave;
		}

		/// <summary>
		/// Hovering any of the three labels brightens all three, so the order reads as one group.
		/// </summary>
		private void ViewMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			OrderView.ToggleBright(true);
			TakeProfitView.ToggleBright(true);
			StopLossView.ToggleBright(true);
		}

		private void ViewMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			OrderView.ToggleBright(false);
			TakeProfitView.ToggleBright(false);
			StopLossView.ToggleBright(false);
		}

		private void UnregisterEvents() {
			OrderView.MoveToFrontRequest -= ViewMoveToFrontRequest;
			StopLossView.MoveToFrontRequest -= ViewMoveToFrontRequest;
			TakeProfitView.MoveToFrontRequest -= ViewMoveToFrontRequest;

			OrderView.MoveRequest -= ViewMoveRequest;
			StopLossView.MoveRequest -= ViewMoveRequest;
			TakeProfitView.MoveRequest -= ViewMoveRequest;

			OrderView.DraggingBegin -= ViewDraggingBegin;
			OrderView.DraggingEnd -= ViewDraggingEnd;
			StopLossView.DraggingBegin -= ViewDraggingBegin;
			StopLossView.DraggingEnd -= ViewDraggingEnd;
			TakeProfitView.DraggingBegin -= ViewDraggingBegin;
			TakeProfitView.DraggingEnd -= ViewDraggingEnd;
			
			OrderView.UpdateFinished -= ViewFinishedUpdating;

			OrderView.MouseEnter -= ViewMouseEnter;
			OrderView.MouseLeave -= ViewMouseLeave;
			StopLossView.MouseEnter -= ViewMouseEnter;
			StopLossView.MouseLeave -= ViewMouseLeave;
			TakeProfitView.MouseEnter -= ViewMouseEnter;
			TakeProfitView.MouseLeave -= ViewMouseLeave;
		}
		
		/// <summary>
		/// Places the line centred on its label's Y at x = 3, sizes it from the chart window and
		/// shows it.
		/// </summary>
		private void PrepareLineHostToDragging(PinnedWpfWindowHost host, PinnedWpfWindowHost parent, LineView view) {
			host.MoveTo(3, ChartUtils.CenterLine(parent.PositionY));
			view.SetWidth(ChartInfo.ChartHandle);
			view.ToggleVisibility(Visibility.Visible);
		}

		/// <summary>
		/// Only this order's three label views are accepted. Any other view throws.
		/// </summary>
		private PinnedWpfWindowHost GetHostFromView(PositionView view) {
			if(view == OrderView) return OrderHost;
			if(view == StopLossView) return StopLossHost;
			if(view == TakeProfitView) return TakeProfitHost;
			throw new ArgumentException("view");
		}
		private bool IsOrderHost(PinnedWpfWindowHost host) {
			return host == OrderHost;
		}
		private bool IsLimitHost(PinnedWpfWindowHost host) {
			return host == StopLossHost || host == TakeProfitHost;
		}
		private bool IsOrderView(PositionView view) {
			return view == OrderView;
		}
		private bool IsSLView(PositionView view) {
			return view == StopLossView;
		}
		private bool IsTPView(PositionView view) {
			return view == TakeProfitView;
		}
		private bool IsLimitView(PositionView view) {
			return view == StopLossView || view == TakeProfitView;
		}

		/// <summary>
		/// Command results are passed to all three labels, and each one decides whether the result
		/// concerns it.
		/// </summary>
		public void OnCommandResult(CommandResult commandResult) {
			OrderView.OnCommandResult(commandResult);
			StopLossView.OnCommandResult(commandResult);
			TakeProfitView.OnCommandResult(commandResult);
		}

		public void ReApplyStyles() {
			OrderView.ReApplyStyles();
			OrderLineView.ReApplyStyles();

			StopLossView.ReApplyStyles();
			StopLossLineView.ReApplyStyles();
			
			TakeProfitView.ReApplyStyles();
			TakeProfitLineView.ReApplyStyles();
		}

		/// <summary>
		/// Returns the base offset plus or minus the order label's height. Example: a long order at
		/// offset 200 with a 20-pixel label puts the stop loss at 220 and the take profit at 180; a
		/// short order swaps them. Any other view gets the base offset.
		/// </summary>
		private decimal GetOffsetForAnchoredLimit(int baseOffset, LimitPositionView view) {
			decimal offset = baseOffset;
			decimal m = 1;
			if(OrderView.Order.Type.IsShort()) m *= -1;
			if(view == TakeProfitView) m *= -1;
			else if(view == StopLossView) m *= 1;
			else m = 0;
			return offset + (decimal)OrderView.ActualHeight * m;
		}
	}
}
