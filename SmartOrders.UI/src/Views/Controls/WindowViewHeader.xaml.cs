using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{
	/// <summary>
	/// Interaction logic for WindowViewHeader.xaml
	/// </summary>
	public partial class WindowViewHeader : UserControl
	{
		/// <summary>
		/// Only declares the right-aligned advanced-functions button; its behaviour comes from
		/// whatever binds to it.
		/// </summary>
		public WindowViewHeader()
        {
            InitializeComponent();
        }
	}
}
