/*
 * Decimal text box that clears Value to null after each text change whenever it falls outside an
 * inclusive MinimumValue to MaximumValue range, 0.1 to 100 by default.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace SmartOrders.UI.Views.WindowsControls;

public class MinMaxDecimalTextBox : DecimalTextBox
{
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    private const decimal DefaultMinimum = 0.1M;
    private const decimal DefaultMaximum = 100.0M;

    public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
        "MinimumValue", typeof(decimal), typeof(MinMaxDecimalTextBox),
        new PropertyMetadata(DefaultMinimum));

    public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
        "MaximumValue", typeof(decimal), typeof(MinMaxDecimalTextBox),
        new PropertyMetadata(DefaultMaximum));

    public decimal MinimumValue
    {
        get => (decimal)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public decimal MaximumValue
    {
        get => (decimal) GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    /// <summary>
    /// Caps size at MaximumValue, then raises it to MinimumValue and sets isMin when below. So 150
    /// gives 100 with isMin false, and 0.05 gives 0.1 with isMin true; if MinimumValue exceeds
    /// MaximumValue, the minimum wins.
    /// </summary>
    private decimal GetValidateSize(decimal size, out bool isMin)
    {
        size = size < MaximumValue ? size : MaximumValue;
        if (size < MinimumValue)
        {
            isMin = true;
            size = MinimumValue;
        }
        else
        {
            isMin = false;
        }
        
        return size;
    }
    
    private bool ValidateSize(decimal size)
    {
        // Both bounds are inclusive, so 0.1 and 100 pass with the defaults.
        if (size < MinimumValue || size > MaximumValue)
        {
            return false;
        }
        return true;
    }

    #region Overriden Func

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        // Runs after the base handling; a null Value is left alone, while 150 with the defaults is
        // cleared to null.
        if (Value != null &&
            !ValidateSize(Value.Value)
           )
        {
            Value = null;
        }
    }

    #endregion
}
