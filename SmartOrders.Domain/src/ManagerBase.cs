/*
 * Holds the state shared by managers: one mutex for all access, the keyed sink registry and a
 * disposed flag. Dispose sets the flag and disposes the registry under the mutex, and after that
 * CheckIfDisposed makes later guarded calls throw.
 */
using System;
using NLog;

namespace SmartOrders.Domain
{
	public abstract class ManagerBase<K, T> : IDisposable where K : class, IEquatable<K> where T : ISink
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		protected bool isDisposed = false;

		protected readonly object mutex = new object();
		
		protected readonly SinkHelper<K, T> sinkHelper = new SinkHelper<K, T>();

		#region IDisposable

		public virtual void Dispose()
		{
			lock (mutex)
			{
				isDisposed = true;

				sinkHelper.Dispose();
			}
		}
		#endregion IDisposable

		protected void CheckIfDisposed()
		{
			if (isDisposed)
				throw new ObjectDisposedException("InstrumentInfoProvider");
		}
	}
}
