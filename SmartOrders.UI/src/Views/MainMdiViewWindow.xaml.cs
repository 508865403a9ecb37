/*
 * Standalone Window variant of the view that only binds the given view model and lets a
 * left-button press on the header drag the whole window with DragMove.
 */
using System.Windows;
using System.Windows.Input;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views
{
	/// <summary>
	/// Interaction logic for MainMdiViewWindow.xaml
	/// </summary>
	public partial class MainMdiViewWindow : Window
	{
		public MainMdiViewWindow()
		{
			InitializeComponent();
		}

		public void SetViewModel(MainMdiViewModel viewModel)
		{
			DataContext = viewModel;
		}

		private void header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}
	}
}
