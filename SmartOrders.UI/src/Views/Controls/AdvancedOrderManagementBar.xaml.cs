/*
 * Mirrors two dependency properties onto named child controls of the order management bar. Changes
 * to OrderFullName are copied into orderTypeTextBox. Changes to ActiveOrderIndex become the
 * CommandParameter of startButton and pasueButton, so the commands bound to those buttons receive
 * the current index.
 */
using NLog;
using System.Windows;

namespace SmartOrders.UI.Views.Controls
{

    public partial class AdvancedOrderManagementBar
    {

        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// WPF runs the change callback only when the value changes, so this code never pushes the
        /// initial 0 to the buttons.
        /// </summary>
        public static readonly DependencyProperty ActiveOrderIndexProperty = DependencyProperty.Register("ActiveOrderIndex", typeof(int), typeof(AdvancedOrderManagementBar), new PropertyMetadata(0, OnActiveOrderIndexChanged));
        public static readonly DependencyProperty OrderFullNameProperty = DependencyProperty.Register("OrderFullName", typeof(string), typeof(AdvancedOrderManagementBar), new PropertyMetadata("", OnOrderFullNameChanged));

        public AdvancedOrderManagementBar()
        {
            InitializeComponent();
        }
        public int ActiveOrderIndex
        {
            get => (int)GetValue(ActiveOrderIndexProperty);
            set => SetValue(ActiveOrderIndexProperty, value);
        }

        public string OrderFullName
        {
            get => (string)GetValue(OrderFullNameProperty);
            set => SetValue(OrderFullNameProperty, value);
        }

        private static void OnOrderFullNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dp = d as AdvancedOrderManagementBar;
            // A null name is shown as an empty text box.
            dp.orderTypeTextBox.Text = e.NewValue?.ToString() ?? "";
        }

        private static void OnActiveOrderIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dp = d as AdvancedOrderManagementBar;
            // Both buttons receive the same index value.
            dp.startButton.CommandParameter = (int)e.NewValue;
            dp.pasueButton.CommandParameter = (int)e.NewValue;
        }
    }
}
