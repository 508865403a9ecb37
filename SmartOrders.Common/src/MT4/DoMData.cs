using NLog;
using System.Collections.Concurrent;
using DoM.ProxyBridge.Data;

#nullable enable
namespace SmartOrders.MT4
{
    /// <summary>
    /// Service entity class used to combine the <see cref="OrderBookPacket"/>
    /// and the instrument ids into one object.
    /// </summary>
    public class DoMData
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private double[] bidsArr;
        private double[] bidsVolumeArr;
        private double[] asksArr;
        private double[] asksVolumeArr;
        /// <summary>
        /// The index must be below DoMSize, or the call throws IndexOutOfRangeException.
        /// </summary>
        public double Bid(int index)
        {
            return bidsArr[index];
        }

        public double Ask(int index)
        {
            return asksArr[index];
        }

        public double BidVolume(int index)
        {
            return bidsVolumeArr[index];
        }

        public double AskVolume(int index)
        {
            return asksVolumeArr[index];
        }

        /// <summary>
        /// Gets the size of the DOM.
        /// </summary>
        public int DoMSize { get; private set; }

        /// <summary>
        /// Gets the id of the instrument.
        /// </summary>
        public int DoMId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoMData"/> class.
        /// </summary>
        /// <param name="domId">The id of the instrument to be assigned.</param>
        /// <param name="domSize">The size of the DOM to be assigned.</param>
        /// <param name="orderBook">The <see cref="OrderBookPacket"/> instance to be assigned.</param>
        public DoMData(int domId, int domSize, OrderBookPacket orderBook)
        {
            DoMId = domId;
            DoMSize = domSize;
            // The arrays are sized by domSize, not by the book, so every level index is valid.
            bidsArr = new double[DoMSize];
            bidsVolumeArr = new double[DoMSize];
            asksArr = new double[DoMSize];
            asksVolumeArr = new double[DoMSize];

            // Levels beyond the book are padded with 0.0, and extra book levels are dropped.
            // Example: domSize 5 with 3 bids leaves bid levels 3 and 4 at 0.0.
            for (int i = 0; i < DoMSize; i++)
            {
                bidsArr[i] = (i < orderBook.Bids.Length) ? (double)orderBook.Bids[i].Price : 0.0;
                asksArr[i] = (i < orderBook.Offers.Length) ? (double)orderBook.Offers[i].Price : 0.0;
                bidsVolumeArr[i] = (i < orderBook.Bids.Length) ? (double)orderBook.Bids[i].Volume : 0.0;
                asksVolumeArr[i] = (i < orderBook.Offers.Length) ? (double)orderBook.Offers[i].Volume : 0.0;
            }
        }
    }
}
