/*
 * Adds sink registration on top of ManagerBase: a sink can subscribe to one key or to every key,
 * and the matching unregister calls remove it. Each call null-checks its arguments and runs an
 * overridable parameter hook. It then takes the shared mutex, checks disposal, delegates to the
 * sink helper and logs the resulting sink count. The all-keys variants pass a null key to the
 * hooks, so overrides must tolerate null there.
 */
using System;
using NLog;

namespace SmartOrders.Domain
{
	public abstract class KeyedManagerBase<K, T> : ManagerBase<K, T> where K : class, IEquatable<K> where T : ISink
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		#region IManager<T>

		public virtual void RegisterAll(T sink, bool useSynchronizationContext)
		{
			log.Debug("Register for update for all keys");

			if (sink == null) throw new ArgumentNullException("sink");

			RegisterParamsCheck(null, sink, useSynchronizationContext);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Registering sink " + sink);

				sinkHelper.RegisterUnkeyedSink(sink, useSynchronizationContext);

				log.Debug("Currently registered sink count: " + sinkHelper.SinkCount);
			}
		}

		public virtual void Register(K key, T sink, bool useSynchronizationContext)
		{
			log.Debug("Register for updates");

			if (key == null) throw new ArgumentNullException("key");
			if (sink == null) throw new ArgumentNullException("sink");

			RegisterParamsCheck(key, sink, useSynchronizationContext);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Registering sink " + sink);

				sinkHelper.RegisterSink(key, sink, useSynchronizationContext);

				log.Debug("Currently registered sink count: " + sinkHelper.SinkCount);
			}
		}

		public virtual void Unregister(K key, T sink)
		{
			if (sink == null) throw new ArgumentNullException("sink");
			if (key == null) throw new ArgumentNullException("instrumentName");

			UnregisterParamsCheck(key, sink);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Unregistering sink " + sink);

				sinkHelper.UnregisterSink(key, sink);

				log.Debug("Currently registered sinks: " + sinkHelper.SinkCount);
			}
		}

		public virtual void UnregisterAll(T sink)
		{
			if (sink == null) throw new ArgumentNullException("sink");

			UnregisterParamsCheck(null, sink);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Unregistering sink [all] " + sink);

				sinkHelper.UnregisterUnkeyedSink(sink);

				log.Debug("Currently registered sinks: " + sinkHelper.SinkCount);
			}
		}
		#endregion IManager<T>

		#region ManagerBase
		/// <summary>
		/// Empty by default; it runs before the lock is taken, so an override that throws stops
		/// registration with nothing changed.
		/// </summary>
		protected virtual void RegisterParamsCheck(K key, T sink, bool useSynchronizationContext)
		{
		}

		/// <summary>
		/// Same contract as RegisterParamsCheck for removals: it runs unlocked and may receive a
		/// null key from UnregisterAll.
		/// </summary>
		protected virtual void UnregisterParamsCheck(K key, T sink)
		{
		}
		#endregion ManagerBase
	}
}
