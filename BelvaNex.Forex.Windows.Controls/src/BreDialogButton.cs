/*
 * Dialog button that carries the MessageBoxResult its click produces.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelvaNex.Forex.Windows.Controls
{
    public sealed class BreDialogButton: Button
    {
        internal BreDialogButton(MessageBoxResult result)
        {
            Result = result;
        }

        public MessageBoxResult Result { get; private set; }
    }
}
