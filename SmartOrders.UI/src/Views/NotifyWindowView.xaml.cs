/*
 * Plain notification window. A caller supplies its DataContext through SetDataContext and can
 * store a TargetTop position on it.
 */
using System.Windows;
using System.Windows.Controls;
using SmartOrders.UI.ViewModels;

namespace SmartOrders.UI.Views
{
    /// <summary>
    /// Interaction logic for NotifyWindowView.xaml
    /// </summary>
    public partial class NotifyWindowView : Window
    {
        public double TargetTop { get; set; }

        public NotifyWindowView()
        {
            InitializeComponent();
        }

        public void SetDataContext(object dataContext)
        {
            DataContext = dataContext;
        }
    }
}
