/*
 * Code-behind for a confirm/cancel bar in a settings window; it only loads its markup.
 */
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{
    /// <summary>
    /// Interaction logic for SettingsWindowConfirmCancelView.xaml
    /// </summary>
    public partial class SettingsWindowConfirmCancelView : UserControl
    {
        public SettingsWindowConfirmCancelView()
        {
            InitializeComponent();
        }
    }
}
