/*
 * Base for managers whose sinks register without a key. Register and Unregister reject a null
 * sink, then call a subclass check hook. After that, under the shared mutex, they fail if the
 * manager is disposed and add or remove the sink in sinkHelper. The hooks do nothing here, so
 * subclasses override them to validate parameters before the lock is taken.
 */
using System;
using NLog;

namespace SmartOrders.Domain
{
	public abstract class UnkeyedManagerBase<T> : ManagerBase<SinkInvalidKey, T>
		where T : ISink
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public virtual void Register(T sink, bool useSynchronizationContext)
		{
			log.Debug("Register for updates");

			if (sink == null)
				throw new ArgumentNullException("sink");
			RegisterParamsCheck(sink, useSynchronizationContext);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Registering sink " + sink + " to provider " + this.GetType().Name + " with sync context: " + useSynchronizationContext.ToString());
				sinkHelper.RegisterUnkeyedSink(sink, useSynchronizationContext);
				log.Debug("Currently registered sink count: " + sinkHelper.SinkCount.ToString());
			}
		}

		public virtual void Unregister(T sink)
		{
			if (sink == null)
				throw new ArgumentNullException("sink");
			UnregisterParamsCheck(sink);

			lock (mutex)
			{
				CheckIfDisposed();

				log.Debug("Unregistering sink " + sink);
				sinkHelper.UnregisterUnkeyedSink(sink);
				log.Debug("Currently registered sinks: " + sinkHelper.SinkCount.ToString());
			}
		}

		protected virtual void RegisterParamsCheck(T sink, bool useSynchronizationContext)
		{
		}

		protected virtual void UnregisterParamsCheck(T sink)
		{
		}
	}
}
