/*
 * Subscription handle: disposing it removes the given observer from the shared list it was created
 * with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartOrders.Messages;

namespace SmartOrders.Domain
{
    public class Unsubscriber : IDisposable
    {
        List<IObserver<Message>> observers;
        IObserver<Message> observer;
        public Unsubscriber(List<IObserver<Message>> observers, IObserver<Message> observer)
        {
            this.observers = observers;
            this.observer = observer;
        }

        public void Dispose()
        {
            // A null observer is skipped, and a second Dispose finds nothing to remove.
            if (observer != null)
                if (observers.Contains(observer))
                    observers.Remove(observer);
        }
    }
}
