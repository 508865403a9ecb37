/*
 * Carries a requested WPF Size, with optional sender and target objects that stay null when not
 * passed.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SmartOrders.UI.Messages
{
    public class ResizeWindowMessage : ObservableObject
    {
        public ResizeWindowMessage(Size size)
        {
            Size = size;
        }

        public ResizeWindowMessage(object sender, Size size)
        {
            Sender = sender;
            Size = size;
        }

        public ResizeWindowMessage(object sender, object target, Size size)
        {
            Sender = sender;
            Target = target;
            Size = size;
        }

        public object Sender { get; }

        public object Target { get; }

        /// <summary>
        /// Size is a struct, so the message keeps its own copy of the width and height.
        /// </summary>
        public Size Size { get; private set; }
    }
}
