/*
 * Immutable row of a depth-of-market ladder that pairs a bid level and an offer level with their
 * volumes. Prices are formatted with a fixed number of decimals. Volumes get a "k" suffix in Lot
 * display mode. Brushes turn transparent for zero or negative values, so empty levels render
 * blank.
 */
using SmartOrders.Config;
using System.Windows.Media;

namespace SmartOrders.UI.ViewModels
{
    public class DepthOfMarketRow
    {
        /// <summary>
        /// Default precision used by the four-argument constructor, which also leaves
        /// displayDoMVolume at its default enum value.
        /// </summary>
        readonly int pricePrecison = 5;
        DisplayDoMVolume displayDoMVolume;
        public DepthOfMarketRow(decimal bid, decimal offer, decimal bidVolume, decimal offerVolume, int pricePrecison, DisplayDoMVolume displayDoMVolume)
            : this(bid, offer, bidVolume, offerVolume)
        {
            this.pricePrecison = pricePrecison;
            this.displayDoMVolume = displayDoMVolume;
        }
        public DepthOfMarketRow(decimal bid, decimal offer, decimal bidVolume, decimal offerVolume)
        {
            Bid = bid;
            Offer = offer;
            BidVolume = bidVolume;
            OfferVolume = offerVolume;
        }

        public decimal Bid { get; private set; }
        public decimal Offer { get; private set; }
        public decimal BidVolume { get; private set; }
        public decimal OfferVolume { get; private set; }

        public string FormattedBid
        {
            // Fixed-point rounding to pricePrecison decimals in the current culture; with
            // precision 3, 1.23456 becomes "1.235" where the decimal separator is a dot.
            get { return Bid.ToString("F" + pricePrecison.ToString()); ; }
        }

        public string FormattedOffer
        {
            get { return Offer.ToString("F" + pricePrecison.ToString()); ; }
        }

        public string FormattedBidVolume
        {
            // Only Lot mode appends "k"; every other mode shows the bare number.
            get { return BidVolume.ToString() + (displayDoMVolume == DisplayDoMVolume.Lot ? "k" : string.Empty); }
        }

        public string FormattedOfferVolume
        {
            get { return OfferVolume.ToString() + (displayDoMVolume == DisplayDoMVolume.Lot ? "k" : string.Empty); }
        }


        public Brush BidColor
        {
            get { return Bid > 0.0m ? Brushes.Black : Brushes.Transparent; }
        }

        public Brush OfferColor
        {
            get { return Offer > 0.0m ? Brushes.Black : Brushes.Transparent; }
        }

        public Brush BidVolumeColor
        {
            get { return BidVolume > 0.0m ? Brushes.Gray : Brushes.Transparent; }
        }

        public Brush OfferVolumeColor
        {
            get { return OfferVolume > 0.0m ? Brushes.Gray : Brushes.Transparent; }
        }
    }
}
