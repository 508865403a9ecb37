/*
 * Shows a decimal Price dependency property as text, rewriting the text block whenever the value
 * changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls;

public partial class PriceView : UserControl
{
    /// <summary>
    /// The default 0.0m does not invoke PriceChanged, so the text block keeps its XAML content
    /// until Price is first set to another value.
    /// </summary>
    public static readonly DependencyProperty PriceProperty =
        DependencyProperty.Register("Price", typeof(decimal), typeof(PriceView), new PropertyMetadata(0.0m, PriceChanged));

    public decimal Price
    {
        get { return (decimal)GetValue(PriceProperty); }
        set { SetValue(PriceProperty, value); }
    }

    public PriceView()
    {
        InitializeComponent();
    }

    private static void PriceChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not PriceView priceView)
            return;

        // decimal.ToString() uses the current culture's number format.
        priceView.priceTextBlock.Text = ((decimal)ea.NewValue).ToString();
    }

}
