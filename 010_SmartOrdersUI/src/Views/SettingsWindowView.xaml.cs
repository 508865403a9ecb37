using BelvaNex.Forex.Windows.Controls;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindowView.xaml
    /// </summary>
    public partial class SettingsWindowView : BreWindow
    {
        public SettingsWindowView()
        {
            InitializeComponent();
        }

        public void SetViewModel(SettingsWindowViewModel viewModel)
        {
            DataContext = viewModel;
        }
    }
}
