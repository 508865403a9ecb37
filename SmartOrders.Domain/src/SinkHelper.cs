using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace SmartOrders.Domain
{
	/// <summary>
	/// Pomaga zarządzać sinkami dla danego klucza
	/// </summary>
	/// <typeparam name="K"></typeparam>
	/// <typeparam name="T"></typeparam>
	public sealed class SinkHelper<K, T> : IDisposable where K : class, IEquatable<K> where T : ISink
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each key holds a set, so one sink is registered at most once per key, while the same
		/// sink may sit under several keys.
		/// </summary>
		private readonly Dictionary<K, HashSet<SinkRegistrationInfo<T>>> sinksByKey;
		private readonly HashSet<SinkRegistrationInfo<T>> unkeyedSinks;

		/// <summary>
		/// Ilość zarejstrowanych sinków
		/// </summary>
		public int SinkCount => sinksByKey.Count + unkeyedSinks.Count;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public SinkHelper()
		{
			sinksByKey = new Dictionary<K, HashSet<SinkRegistrationInfo<T>>>();
			unkeyedSinks = new HashSet<SinkRegistrationInfo<T>>();
		}

		/// <summary>
		/// Wywołuje metodę dla wszystkich sinków zarejestrowanych uwzględniając wszystkie sinki bez klucza
		/// </summary>
		/// <param name="sinkAction">Metoda do wywołania</param>
		/// <param name="actionName">Nazwa metody</param>
		public void CallAllUnkeyedSinks(Action<T> sinkAction, string actionName)
		{
			CallAllSinksForKey(null, sinkAction, actionName);
		}

		/// <summary>
		/// Wywołuje metodę dla wszystkich sinków zarejestrowanych ze wskazanym kluczem
		/// </summary>
		/// <param name="key">Klucz</param>
		/// <param name="sinkAction">Metoda do wywołania</param>
		/// <param name="actionName">Nazwa metody</param>
		/// <param name="includeUnkeyed">Czy dodać sinki bez klucza w wywołaniu</param>
		public void CallAllSinksForKey(K key,
			Action<T> sinkAction,
			string actionName,
			bool includeUnkeyed = true)
		{
			if (sinkAction == null) throw new ArgumentNullException("sinkAction");
			if (actionName == null) throw new ArgumentNullException("actionName");

			if (key != null)
			{
				if (includeUnkeyed)
				{
					// Unkeyed sinks are called first, before the sinks for the key.
					DoCallForSinks(sinkAction, unkeyedSinks, actionName);
				}

				HashSet<SinkRegistrationInfo<T>> sinks;
				if (!sinksByKey.TryGetValue(key, out sinks))
					return;

				DoCallForSinks(sinkAction, sinks, actionName);
			}
			else
			{
				DoCallForSinks(sinkAction, unkeyedSinks, actionName);
			}
		}

		private void DoCallForSinks(Action<T> sinkAction,
			IEnumerable<SinkRegistrationInfo<T>> sinkInfos,
			string methodName)
		{
			// The sets are enumerated directly, so a sink called inline must not register or
			// unregister on this helper, or enumeration throws.
			foreach (var sinkInfo in sinkInfos)
			{
				try
				{
					// One failing sink is logged and skipped, so the others still get the call.
					CallSinkMethod(sinkAction, sinkInfo);
				}
				catch (Exception e)
				{
					log.Error("Sink {0} threw an exception in {1}: {2}", sinkInfo.Sink, methodName, e.Message);
					log.Error(e.StackTrace);
				}
			}
		}

		private void CallSinkMethod(Action<T> sinkAction, SinkRegistrationInfo<T> sinkInfo)
		{
			if (sinkInfo.Context == null)
			{
				sinkAction(sinkInfo.Sink);
			}
			else
			{
				// With a captured context the call is posted, so it runs later on that context and
				// its exceptions do not reach the catch in DoCallForSinks.
				sinkInfo.Context.Post((object _) => sinkAction(sinkInfo.Sink), null);
			}
		}

		/// <summary>
		/// Rejestruje sink bez klucza
		/// </summary>
		/// <param name="sink">Sink</param>
		/// <param name="useSynchronizationContext">Czy pomagac w synchornizacji wątków</param>
		public void RegisterUnkeyedSink(T sink, bool useSynchronizationContext)
		{
			RegisterSink(null, sink, useSynchronizationContext);
		}

		/// <summary>
		/// Rejestracja sinka do helpera
		/// </summary>
		/// <param name="key">Klucz</param>
		/// <param name="sink">Sink</param>
		/// <param name="useSynchronizationContext">Czy pomagać w synchronizacji wątków</param>
		public void RegisterSink(K key, T sink, bool useSynchronizationContext)
		{
			if (sink == null) throw new ArgumentNullException("sink");

			var info = CreateSinkRegistrationInfo(sink, useSynchronizationContext);

			if (key != null)
			{
				HashSet<SinkRegistrationInfo<T>> sinks;
				if (sinksByKey.TryGetValue(key, out sinks))
				{
					// Equality uses only the sink, so registering the same sink again with another
					// context still counts as a duplicate.
					if (sinks.Contains(info))
						throw new InvalidOperationException("Sink is already registered to provider");

					sinks.Add(info);
				}
				else
				{
					sinks = new HashSet<SinkRegistrationInfo<T>>();
					sinks.Add(info);

					sinksByKey[key] = sinks;
				}
			}
			else
			{
				var result = unkeyedSinks.Add(info);
				if (!result)
					throw new InvalidOperationException("Sink is already registered to provider");
			}
		}

		/// <summary>
		/// Wyrejestrowanie sinka bez klucza
		/// </summary>
		/// <param name="sink">Sink</param>
		public void UnregisterUnkeyedSink(T sink)
		{
			UnregisterSink(null, sink);
		}

		/// <summary>
		/// Wyrejestrowuje sink z Helpera
		/// </summary>
		/// <param name="key">Klucz</param>
		/// <param name="sink">Sink</param>
		public void UnregisterSink(K key, T sink)
		{
			if (sink == null) throw new ArgumentNullException("sink");
			// Equality ignores the context, so the flag passed here has no effect on which entry
			// is removed.
			var info = CreateSinkRegistrationInfo(sink, true);

			if (key != null)
			{
				HashSet<SinkRegistrationInfo<T>> sinks;
				if (sinksByKey.TryGetValue(key, out sinks))
				{
					var result = sinks.Remove(info);
					if (!result)
						throw new InvalidOperationException("Sink is not registered to provider");
				}
				else
				{
					// An empty set left behind for a key still counts as registered, so removing
					// from it throws "not registered" rather than this message.
					throw new InvalidOperationException("There are no sinks registered for key " + key);
				}
			}
			else
			{
				var result = unkeyedSinks.Remove(info);
				if (!result)
					throw new InvalidOperationException("Sink is not registered to provider");
			}
		}

		private SinkRegistrationInfo<T> CreateSinkRegistrationInfo(T sink, bool useSynchronizationContext)
		{
			SinkRegistrationInfo<T> info;

			if (useSynchronizationContext)
			{
				var synchronizationContext = SynchronizationContext.Current;
				if (synchronizationContext == null)
				{
                    log.Warn("Registering sink " + sink + " with useSyncContext, but current context is null");
                }
                // A null current context is stored as null, so that sink is called inline as if no
                // context were asked for.
                info = new SinkRegistrationInfo<T>(sink, SynchronizationContext.Current);
			}
			else
			{
				info = new SinkRegistrationInfo<T>(sink);
			}
			return info;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Only keyed sinks are cleared; unkeyed registrations remain.
			sinksByKey.Clear();
		}
	}
}
