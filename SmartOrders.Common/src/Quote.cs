/*
 * Mutable bid/ask price pair with a derived midpoint. Two quotes are equal when both prices match
 * exactly, and the hash is computed from the current prices.
 */
using System;

namespace SmartOrders
{
    public class Quote : IEquatable<Quote>
    {
        decimal bid;
        decimal ask;

        public decimal Ask
        {
            get { return ask; }
            set
            {
                if (ask != value)
                {
                    ask = value;
                }
            }
        }

        public decimal Bid
        {
            get { return bid; }
            set
            {
                if (bid != value)
                {
                    bid = value;
                }
            }
        }

        /// <summary>
        /// Computed on each read: bid 1.1000 and ask 1.1002 give 1.1001.
        /// </summary>
        public decimal Mid { get { return (Bid + Ask) / 2M; } }

        public Quote(decimal bid, decimal ask)
        {
            Bid = bid;
            Ask = ask;
        }

        public void Update(decimal bid, decimal ask)
        {
            Bid = bid;
            Ask = ask;
        }

        public bool Equals(Quote other)
        {
            if (other == null)
                return false;
            if (other.Bid != this.Bid || other.Ask != this.Ask)
                return false;
            else return true;
        }

        public override int GetHashCode()
        {
            // Equal prices give equal hashes, but the hash changes with Update or the setters, so
            // a quote must not be mutated while it sits in a hash set or serves as a dictionary
            // key. The decimals go through double, so close prices may share a hash; Equals still
            // compares exact decimals.
            return Math.Pow((double)Bid, (double)Ask).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var objAsQuote = obj as Quote;

            if (objAsQuote != null)
            {
                return Equals(objAsQuote);
            }
            else
            {
                return false;
            }
        }
    }
}
