/*
 * Code-behind for the summary position control; it only loads its markup and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using SmartOrders.MT4;
using SmartOrders.UI.ViewModels;
using SmartOrders.UI.Views.ChartControls;

namespace SmartOrders.UI.Views.Controls
{
	/// <summary>
	/// Interaction logic for SummaryPositionView.xaml
	/// </summary>
	public partial class SummaryPositionView : UserControl
	{
		public SummaryPositionView()
		{
			InitializeComponent();
		}
	}
}
