/*
 * Builds a depth-of-market table from an order book: each index of the bid and offer arrays
 * becomes one row pairing the bid and ask at that level, with volumes scaled to the configured
 * unit and rounded to two places. A side with fewer levels contributes zeros, and the result is
 * padded with empty rows up to five levels. The price precision and volume unit passed to the
 * constructor stay fixed and go into every filled row.
 */
using System;
using System.Collections.Generic;
using DoM.ProxyBridge.Data;
using SmartOrders.Config;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Converters
{
    public class DoMConverter
    {
        #region Constructors

        public DoMConverter(int pricePrecision, DisplayDoMVolume displayDoMVolume)
        {
            this.pricePrecision = pricePrecision;
            this.displayDoMVolume = displayDoMVolume;
        }

        #endregion

        #region Methods

        public DepthOfMarketRow[] Convert(OrderBookPacket orderBook)
        {
            if (orderBook == null)
                throw new ArgumentNullException("orderBook");

            List<DepthOfMarketRow> rows = new List<DepthOfMarketRow>();

            // The number of rows should be calculated.
            int maxDepth = 0;
            // A null array counts as zero levels, and the row count follows the longer side; for
            // example, 3 bids and 5 offers give five rows, the last two with zero bid price and
            // volume.
            if (orderBook.Bids != null)
                maxDepth = orderBook.Bids.Length;

            if (orderBook.Offers != null)
                maxDepth = orderBook.Offers.Length > maxDepth ? orderBook.Offers.Length : maxDepth;

            #region Copy the Depth Of Marker into DepthOfMarketRow tables

            for (int i = 0; i < maxDepth; i++)
            {
                decimal bidPrice = default(decimal);
                decimal bidVolume = default(decimal);
                decimal askPrice = default(decimal);
                decimal askVolume = default(decimal);

                if (orderBook.Bids != null && i < orderBook.Bids.Length)
                {
                    bidPrice = orderBook.Bids[i].Price;
                    bidVolume = ComputeDoMVolume(orderBook.Bids[i].Volume);
                }

                if (orderBook.Offers != null && i < orderBook.Offers.Length)
                {
                    askPrice = orderBook.Offers[i].Price;
                    askVolume = ComputeDoMVolume(orderBook.Offers[i].Volume);
                }

                rows.Add(new DepthOfMarketRow(bidPrice, askPrice, bidVolume, askVolume, pricePrecision, displayDoMVolume));
            }
            #endregion

            #region Insert empty rows to match the expected depth

            // Padding only happens with fewer than five levels: 2 levels get three empty rows, and
            // 7 levels get none, so the table is never cut down. Empty rows use the four-argument
            // constructor, without precision or volume unit.
            for (int i = 0; i < ExpectedDepth - maxDepth; i++)
            {
                rows.Add(new DepthOfMarketRow(0, 0, 0, 0));
            }

            #endregion

            return rows.ToArray();
        }

        private decimal ComputeDoMVolume(decimal volume)
        {
            // Million divides by 1,000,000, Lot by 100,000, and every other setting by 1,000.
            decimal divider = (displayDoMVolume == DisplayDoMVolume.Million ?
                OneMillion : (displayDoMVolume == DisplayDoMVolume.Lot ? OneLot : OneThousand));

            decimal rounded = Math.Round(volume / divider, VolumePrecision, MidpointRounding.AwayFromZero);
            // Keeps a small positive volume from showing as zero: 4 units in thousands is 0.004,
            // which rounds to 0.00 and is then shown as 0.01.
            if (volume > 0 && rounded == 0)
            {
                rounded = MinVolumeValue;
            }
            return rounded;
        }

        #endregion

        #region Private members

        private static decimal OneMillion = 1000000;

        private decimal OneLot = 100000;

        private decimal OneThousand = 1000;

        private static decimal MinVolumeValue = 0.01m;

        private static int VolumePrecision = 2;

        private static int ExpectedDepth = 5;

        private int pricePrecision;

        private DisplayDoMVolume displayDoMVolume;

        #endregion
    }
}
