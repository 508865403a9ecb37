/*
 * Keeps one single-pixel-wide 32-bit bitmap per chart handle, so callers reuse it while the
 * requested height stays the same. The bitmap is recreated when the height changes. On any lookup
 * at least a minute after the previous sweep, entries not touched for over a minute are dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace SmartOrders.Domain.Tools
{
	public class BitmapCache : IDisposable {

		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Reading or writing Data stamps LastAccess, so even the height check in TryGetBitmap
		/// counts as an access.
		/// </summary>
		private class CacheRecord<T> where T : class{
			private T data;
			public DateTime LastAccess { get; private set; }
			public T Data {
				get {
					this.LastAccess = DateTime.Now;
					return data;
				}
				set {
					this.LastAccess = DateTime.Now;
					this.data = value;
				}
			}
			public CacheRecord() { }
			public CacheRecord(T data) {
				this.Data = data;
			}
		}

		private Dictionary<IntPtr, CacheRecord<Bitmap>> cachedBitmapsByChart;
		private DateTime lastCleanup;

		public BitmapCache() {
			this.lastCleanup = DateTime.Now;
			this.cachedBitmapsByChart = new Dictionary<IntPtr, CacheRecord<Bitmap>>();
		}

		public Bitmap TryGetBitmap(IntPtr chartHandle, int expectedHeight) {
			// The sweep runs before the height check, so a call with a height of 0 or less still
			// triggers cleanup.
			if(DateTime.Now - this.lastCleanup > TimeSpan.FromMinutes(1)) {
				this.lastCleanup = DateTime.Now;
				CleanupCache();
			}
			if(expectedHeight <= 0) return null;

			CacheRecord<Bitmap> record;
			if(this.cachedBitmapsByChart.TryGetValue(chartHandle, out record)) {
				if(record.Data.Height == expectedHeight)
					return record.Data;

				// On a height change, the old bitmap is disposed and the same record is reused for
				// the new one.
				record.Data.Dispose();
			}
			else {
				record = new CacheRecord<Bitmap>();
			}

			record.Data = new Bitmap(1, expectedHeight, PixelFormat.Format32bppRgb);
			cachedBitmapsByChart[chartHandle] = record;
			return record.Data;

		}

		private void CleanupCache() {
			List<IntPtr> keysToRemove = new List<IntPtr>();

			DateTime now = DateTime.Now;
			foreach(var item in this.cachedBitmapsByChart) {
				if(now - item.Value.LastAccess > TimeSpan.FromMinutes(1)) {
					log.Debug("Removing bitmap for key " + item.Key + " because it is was last accessed at " + item.Value.LastAccess) ;
					keysToRemove.Add(item.Key);
				}
			}
			foreach(var key in keysToRemove) {
				this.cachedBitmapsByChart.Remove(key);
			}
		}

		public void Dispose() {
		}
	}
}
