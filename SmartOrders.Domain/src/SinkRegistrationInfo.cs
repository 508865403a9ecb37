using System;
using System.Threading;

namespace SmartOrders.Domain
{
    /// <summary>
    /// Informacje o zarejestrowanym Sinku
    /// </summary>
    /// <typeparam name="T">Sink</typeparam>
    public class SinkRegistrationInfo<T> : IEquatable<SinkRegistrationInfo<T>> where T : ISink
    {
        /// <summary>
        /// Sink
        /// </summary>
        public T Sink { get; private set; }

        /// <summary>
        /// SynchronizationContext obslugujacy sink
        /// </summary>
        public SynchronizationContext Context { get; private set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sink"></param>
        /// <param name="ctx"></param>
        public SinkRegistrationInfo(T sink, SynchronizationContext ctx = null)
        {
            Sink = sink;
            Context = ctx;
        }

        #region IEquatable implementation

        /// <summary>
        /// Pomocniczy auto-generated hash
        /// </summary>
        /// <returns>Hash</returns>
        public override int GetHashCode()
        {
            // Hash and equality depend only on the sink, never on Context, so one sink maps to one
            // entry per set.
            return Sink.GetHashCode();
        }

        /// <summary>
        /// Pomocniczy auto-generated equals
        /// </summary>
        /// <param name="obj">Obiekt</param>
        /// <returns>True or False</returns>
        public override bool Equals(Object obj)
        {
            if (obj is SinkRegistrationInfo<T>)
                return ((IEquatable<SinkRegistrationInfo<T>>)this).Equals((SinkRegistrationInfo<T>)obj);
            return false;
        }

        /// <summary>
        /// Pomocniczy auto-generated equals
        /// </summary>
        /// <param name="other">other</param>
        /// <returns>True or False</returns>
        bool IEquatable<SinkRegistrationInfo<T>>.Equals(SinkRegistrationInfo<T> other)
        {
            if (other == null) return false;
            // Sink must not be null here; registration rejects null sinks.
            return Sink.Equals(other.Sink);
        }

        #endregion
    }

}
