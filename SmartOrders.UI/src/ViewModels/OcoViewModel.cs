/*
 * Edits a one-cancels-the-other order made of two OcoSingleOrderViewModel legs. When a leg's
 * instrument changes, the matching command reseeds that leg from the quote aggregator, the
 * instrument info provider and the settings dictionary, and regenerates the short name. Any leg
 * edit raises ContentChangedEvent, which marks the order modified and refreshes the computed
 * ToolTip, a Polish sentence describing both legs. The short name follows the legs' instruments
 * until the OrderShortNameChanged command records that the user named the order.
 */
using CommunityToolkit.Mvvm.Input;
using NLog;
using SmartOrders.Config;
using SmartOrders.Enums;
using SmartOrders.Orders;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartOrders.UI.ViewModels
{
	public class OcoViewModel : AdvancedOrderViewModel
	{
		OcoSingleOrderViewModel firstOrder;
		OcoSingleOrderViewModel secondOrder;
		List<string> instrumentList;
		List<PositionType> positionTypeList;
		List<PendingType> orderConditions;

		readonly IInstrumentInfoProvider instrumentInfoProvider;
		readonly IQuoteAggregator quoteAggregator;
		Dictionary<string, InstrumentSettings> instrumentsSettings;
		RelayCommand<string> firstOrderInstrumentNameChanged;
		RelayCommand<string> secondOrderInstrumentNameChanged;
		RelayCommand orderShortNameChanged;

		public OcoSingleOrderViewModel FirstOrder { get { return firstOrder; } }
		public OcoSingleOrderViewModel SecondOrder { get { return secondOrder; } }
		public List<PositionType> PositionTypeList
		{
			get { return positionTypeList; }
			set
			{
				if (positionTypeList != value)
				{
					positionTypeList = value;
					RaisePropertyChanged(() => PositionTypeList);
				}
			}
		}
		public List<string> InstrumentList
		{
			get
			{
				return instrumentList;
			}
			set
			{
				if (instrumentList != value)
				{
					instrumentList = value;
					// Adds each leg's current instrument if it is absent, so bound pickers still
					// find their selection; this changes the list instance passed in. Requires
					// both legs, which the constructor creates first.
					if (!instrumentList.Contains(firstOrder.InstrumentName)) instrumentList.Add(firstOrder.InstrumentName);
					if (!instrumentList.Contains(secondOrder.InstrumentName)) instrumentList.Add(secondOrder.InstrumentName);
					RaisePropertyChanged(() => InstrumentList);
				}
			}
		}
		public List<PendingType> OrderConditions
		{
			get { return orderConditions; }
			set
			{
				if (orderConditions != value)
				{
					orderConditions = value;
					RaisePropertyChanged(() => OrderConditions);
				}
			}
		}
		public RelayCommand<string> FirstOrderInstrumentNameChanged { get { return firstOrderInstrumentNameChanged; } }
		public RelayCommand<string> SecondOrderInstrumentNameChanged { get { return secondOrderInstrumentNameChanged; } }
		public RelayCommand OrderShortNameChanged { get { return orderShortNameChanged; } }
		public OcoViewModel(long id, IQuoteAggregator quoteAggregator, IInstrumentInfoProvider instrumentInfoProvider, Dictionary<string, InstrumentSettings> instrumentsSettings)
		{
			ID = id;
			// Legs start blank, with no instrument info or settings; those arrive through
			// UpdateOrderViewModel once an instrument is picked.
			firstOrder = new OcoSingleOrderViewModel(new OrderData(0), null, null);
			secondOrder = new OcoSingleOrderViewModel(new OrderData(0), null, null);

			firstOrder.ContentChangedEvent += HandleContentChanged;
			secondOrder.ContentChangedEvent += HandleContentChanged;

			this.quoteAggregator = quoteAggregator;
			this.instrumentInfoProvider = instrumentInfoProvider;
			this.instrumentsSettings = instrumentsSettings;
			AdvancedOrderType = AdvancedOrderType.OneCancelsTheOther;
			OrderFullName = AdvancedOrderType.GetLongDescription();
			PositionTypeList = new List<PositionType> { PositionType.Long, PositionType.Short };
			OrderConditions = new List<PendingType> { PendingType.Stop, PendingType.Limit };
			firstOrderInstrumentNameChanged = new RelayCommand<string>(OnFirstOrderInstrumentNameChanged);
			secondOrderInstrumentNameChanged = new RelayCommand<string>(OnSecondOrderInstrumentNameChanged);
			orderShortNameChanged = new RelayCommand(OnOrderShortNameChanged);
		}
		/// <summary>
		/// Resets a leg for a newly chosen instrument: SL and TP go to zero and the rate is seeded
		/// from the live quote. Missing quotes, info or settings only log and return, leaving the
		/// leg unchanged.
		/// </summary>
		private void UpdateOrderViewModel(OcoSingleOrderViewModel ovm, string instrumentName)
		{
			var quote = quoteAggregator.TryGetQuote(instrumentName);
			if (quote == null)
			{
				log.Debug("Failed to update order. No quotes for : "+instrumentName);
				return;
			}

			var instrumentInfo = instrumentInfoProvider.TryGetInstrumentInfo(instrumentName);
			InstrumentSettings instrumentSettings = null;
			if (instrumentInfo == null)
			{
				log.Debug("instrumentInfo is null");
				return;
			}
			if (!instrumentsSettings.TryGetValue(instrumentName, out instrumentSettings))
			{
				log.Debug("instrumentsSettings is null");
				return;
			}

			//set initial values
			ovm.StopLoss = decimal.Zero;
			ovm.TakeProfit = decimal.Zero;

			// A long leg enters at Ask and starts its SL and TP pickers from Bid; a short leg
			// mirrors this. Example: bid 1.1000 and ask 1.1002 on a long leg give Rate 1.1002 and
			// start values 1.1000.
			if (ovm.PositionType == PositionType.Long)
			{
				ovm.Rate = quote.Ask;
				ovm.StopLossStartValue = quote.Bid;
				ovm.TakeProfitStartValue = quote.Bid;
			}
			else
			{
				ovm.Rate = quote.Bid;
				ovm.StopLossStartValue = quote.Ask;
				ovm.TakeProfitStartValue = quote.Ask;
			}

			// Recomputed before info and settings are attached; it returns the current name
			// unchanged if the user has renamed the order.
			OrderShortName = MakeOrderShortName();
			ovm.InstrumentInfo = instrumentInfo;
			ovm.InstrumentSettings = instrumentSettings;
			IsModified = true;
		}

		void OnFirstOrderInstrumentNameChanged(string instrumentName)
		{
			// Acts only when the parameter matches the leg's current name, so a notification
			// carrying any other name is ignored.
			if (FirstOrder.InstrumentName == instrumentName) UpdateOrderViewModel(firstOrder, instrumentName);
		}
		void OnSecondOrderInstrumentNameChanged(string instrumentName)
		{
			if (SecondOrder.InstrumentName == instrumentName) UpdateOrderViewModel(secondOrder, instrumentName);
		}
		public override string ToolTip
		{
			get { return MakeToolTip(); }
		}

		string MakeToolTip()
		{
			return String.Format("{0} ALBO {1}", OrderDescription(FirstOrder), OrderDescription(SecondOrder));
		}

		public override string ToString()
		{
			return String.Format("{0} : Is running {1} \n\tFirst order: {2} \n\tSecond order: {3}", OrderShortName, IsRunning, firstOrder.ToString() , secondOrder.ToString());
		}

		void OnOrderShortNameChanged()
		{
			log.Debug("OnOrderShortNameChanged has been called");
			// Only the first call sets the flag and marks the order modified; from then on
			// MakeOrderShortName keeps the user's name.
			if (!UserChangedOrderName)
			{
				UserChangedOrderName = true;
				IsModified = true;
			}
		}

		/// <summary>
		/// Legs on EURUSD and GBPUSD give "EURUSD GBPUSD"; two legs on EURUSD give just "EURUSD".
		/// </summary>
		private string MakeOrderShortName()
		{
			if (UserChangedOrderName)
				return OrderShortName;
			else if (FirstOrder.InstrumentName == SecondOrder.InstrumentName)
				return FirstOrder.InstrumentName;
			else
				return String.Format("{0} {1}", FirstOrder.InstrumentName, SecondOrder.InstrumentName);
		}

		/// <summary>
		/// For Long, Limit picks "spadnie" and any other condition "wzrośnie"; Short swaps them.
		/// Position types other than these two leave both words empty.
		/// </summary>
		string OrderDescription(OcoSingleOrderViewModel order)
		{
			string orderType = "";
			string activation = "";
			PendingType condition = order.PendingType;
			switch (order.PositionType)
			{
				case PositionType.Long:
					orderType = "Kup";
					activation = (condition == PendingType.Limit) ? "spadnie" : "wzrośnie";
					break;
				case PositionType.Short:
					orderType = "Sprzedaj";
					activation = (condition == PendingType.Limit) ? "wzrośnie" : "spadnie";
					break;
			}
			return String.Format("{0} {1} {2} jeżeli cena {3} {4} do {5} (SL: {6} TP: {7})", orderType, order.LotSize, GetLotDeclension(order.LotSize), order.InstrumentName, activation, order.Rate, order.StopLoss, order.TakeProfit);

		}

		/// <summary>
		/// Picks the Polish noun form for the lot count. Examples: 0.5 gives "lota", 1 gives "lot",
		/// 3 and 22 give "loty", and 5, 14 and 25 give "lotów". Endings 2 to 4 count only above 19,
		/// so 12 to 14 fall through to "lotów".
		/// </summary>
		string GetLotDeclension(decimal lotSize)
		{
			if (lotSize % 1 != 0) return "lota";

			if (lotSize == 1m) return "lot";

			if (lotSize == 2 || lotSize == 3 || lotSize == 4 ||
				(lotSize > 19 && (lotSize % 10 == 2 || lotSize % 10 == 3 || lotSize % 10 == 4))) return "loty";

			return "lotów";
		}
		/// <summary>
		/// ToolTip is rebuilt on every read, so raising its change is enough to show the edited
		/// leg.
		/// </summary>
		void HandleContentChanged(object sender, EventArgs a)
		{
			IsModified = true;
			RaisePropertyChanged(() => ToolTip);
		}
	}

}
