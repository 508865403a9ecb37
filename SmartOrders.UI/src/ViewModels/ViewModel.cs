/*
 * Base view model that adds two helpers to ObservableRecipient: raising property changes by
 * expression, and broadcasting a ContentChangedMessage.
 */
using System;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SmartOrders.UI.Messages;

namespace SmartOrders.UI.ViewModels
{
    public class ViewModel : ObservableRecipient
    {
        /// <summary>
        /// Accepts a lambda such as () =&gt; SomeProperty. A value-type property is boxed to
        /// object, which wraps the body in a Convert UnaryExpression, so its Operand is unwrapped
        /// first. A body that is not a member access throws InvalidCastException.
        /// </summary>
        protected virtual void RaisePropertyChanged(Expression<Func<object>> propertyExpression)
        {
            var unaryExpression = propertyExpression.Body as UnaryExpression;
            var memberExpression = unaryExpression != null
                ? (MemberExpression)unaryExpression.Operand
                : (MemberExpression)propertyExpression.Body;

            string memberName = memberExpression.Member.Name;

            base.OnPropertyChanged(memberName);
        }


        public bool IsInDesignMode
        {
            get { return false; }
        }

        public virtual void SendContentChanged(bool contentChanged)
        {
            // Sent without a token, so it reaches every recipient registered for
            // ContentChangedMessage on the default messenger.
            WeakReferenceMessenger.Default.Send(new ContentChangedMessage(contentChanged));
        }

        public virtual void Cleanup()
        {
        }
    }
}
