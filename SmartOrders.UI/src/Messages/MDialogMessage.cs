/*
 * Requests a dialog showing the content text. Caption, buttons, icon, default result and parent
 * window are set after construction, and an optional callback receives the user's choice.
 */
using System;
using BelvaNex.Forex.Windows.Controls;

namespace SmartOrders.UI.Messages
{
    public class MDialogMessage : GenericMessage<string>
    {
        public MDialogMessage(string content, Action<System.Windows.MessageBoxResult> callback = null)
            : base(content)
        {
            Callback = callback;
        }

        public MDialogMessage(object sender, string content, Action<System.Windows.MessageBoxResult> callback = null)
            : base(sender, content)
        {
            Callback = callback;
        }

        public IntPtr ParentWindow { get; set; }

        public BreDialogBoxButton Button { get; set; }

        public Action<System.Windows.MessageBoxResult> Callback { get; private set; }

        public string Caption { get; set; }

        public BreDialogBoxIcon Icon { get; set; }

        public System.Windows.MessageBoxResult DefaultResult { get; set; }

        /// <summary>
        /// Does nothing when no callback was given, so the side that shows the dialog can always
        /// call it with the result.
        /// </summary>
        public void ProcessCallback(System.Windows.MessageBoxResult result)
        {
            if (Callback != null)
                Callback(result);
        }
    }
}
