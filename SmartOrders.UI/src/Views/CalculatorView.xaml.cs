/*
 * User control hosting the calculator; it keeps the view model given to SetViewModel and calls its
 * Cleanup when closed through ICloseable.
 */
using System.Windows.Controls;
using NLog;
using SmartOrders.UI.ViewModels;
using SmartOrders.Windows;

namespace SmartOrders.UI.Views
{
	/// <summary>
	/// Interaction logic for CalculatorView.xaml
	/// </summary>
	public partial class CalculatorView : UserControl, ICloseable
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private ViewModel vm;

		public CalculatorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Sets Height after InitializeComponent, so the value overrides any height given in XAML.
		/// </summary>
		public CalculatorView(double height) : this()
		{
			Height = height;
		}

		public void SetViewModel(CalculatorViewModel vm)
		{
			this.vm = vm;
			DataContext = vm;
		}

		public void Close()
		{
			vm.Cleanup();
		}
	}
}
