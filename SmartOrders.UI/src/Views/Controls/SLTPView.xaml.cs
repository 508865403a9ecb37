/*
 * Stop-loss and take-profit text boxes that commit their typed value when Enter is pressed.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SmartOrders.UI.Views.Controls
{
    /// <summary>
    /// Interaction logic for SLTPView.xaml
    /// </summary>
    public partial class SLTPView
    {
        public SLTPView()
        {
            InitializeComponent();
        }

        private void slTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Pushes the text to the bound source right away, without waiting for focus loss, then
            // moves focus to the next control.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                BindingExpression exp = slTextBox.GetBindingExpression(TextBox.TextProperty);
                if (exp != null) exp.UpdateSource();
                slTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void tpTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                BindingExpression exp = tpTextBox.GetBindingExpression(TextBox.TextProperty);
                if (exp != null) exp.UpdateSource();
                tpTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
