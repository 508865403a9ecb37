using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartOrders.UI.Views.WindowsControls;

/// <summary>
/// Decimal twin of IntegerTextBox: the same properties and the same rollback of invalid input.
/// "," and "." are both accepted as the separator, with at most FractionPlaces digits after it.
/// </summary>
public class DecimalTextBox : WatermarkTextBox
{
    private const string Minus = "-";
    private const string Dot = ".";
    private const string Comma = ",";

    public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
        "DefaultValue", typeof(decimal), typeof(DecimalTextBox), new PropertyMetadata(default(decimal)));

    public static readonly DependencyProperty NonNegativeProperty = DependencyProperty.Register(
        "NonNegative", typeof(bool), typeof(DecimalTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty AllowNullValueProperty = DependencyProperty.Register(
        "AllowNullValue", typeof(bool), typeof(DecimalTextBox), new PropertyMetadata(true, AllowNullValueChanged));

    public static readonly DependencyProperty FractionPlacesProperty = DependencyProperty.Register(
        "FractionPlaces", typeof(int), typeof(DecimalTextBox), new PropertyMetadata(5));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        "Value", typeof(decimal?), typeof(DecimalTextBox), new PropertyMetadata(null, ValuePropertyChanged));

    public event Action<decimal?> ValueChanged;

    private string originText;
    private bool internalTextChanging;
    private int selectionStart;

    private static void AllowNullValueChanged(
        DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        if (source is not DecimalTextBox textBox)
            return;

        if (!textBox.AllowNullValue && string.IsNullOrEmpty(textBox.Text))
        {
            textBox.Value = textBox.DefaultValue;
        }
    }

    /// <summary>
    /// Text that already reads as the new value is kept as typed (e.g. "1." or "1,50"); a null
    /// value leaves the text alone, so an entry rejected by a subclass stays visible.
    /// </summary>
    private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var textBox = (DecimalTextBox)d;
        var value = (decimal?)e.NewValue;
        if (value.HasValue && !(TryParse(textBox.Text, out var textValue) && textValue == value.Value))
        {
            textBox.Text = value.Value.ToString(CultureInfo.InvariantCulture);
        }
        textBox.ValueChanged?.Invoke(value);
    }

    public decimal DefaultValue
    {
        get => (decimal)GetValue(DefaultValueProperty);
        set => SetValue(DefaultValueProperty, value);
    }

    public bool AllowNullValue
    {
        get => (bool) GetValue(AllowNullValueProperty);
        set => SetValue(AllowNullValueProperty, value);
    }

    public bool NonNegative
    {
        get => (bool) GetValue(NonNegativeProperty);
        set => SetValue(NonNegativeProperty, value);
    }

    public int FractionPlaces
    {
        get => (int)GetValue(FractionPlacesProperty);
        set => SetValue(FractionPlacesProperty, value);
    }

    public decimal? Value
    {
        get => (decimal?) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Sets the value, keeping the text as it is when it already reads as that value.
    /// </summary>
    public void SetDecimalValue(decimal value)
    {
        if (TryParse(Text, out var textValue) && textValue == value)
            return;

        SetValueAndText(value, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Sets the value and shows it with FractionPlaces decimals, e.g. 1.5 with 5 places as
    /// "1.50000".
    /// </summary>
    public void SetFormattedDecimalValue(decimal value)
    {
        SetValueAndText(value, value.ToString("F" + FractionPlaces, CultureInfo.InvariantCulture));
    }

    private static bool TryParse(string text, out decimal value)
    {
        return decimal.TryParse(text.Replace(Comma, Dot), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Returns whether Text is acceptable input. An empty Text also clears Value. A lone "-" is
    /// accepted while negatives are allowed, so the user can go on to type a number. More digits
    /// after the separator than FractionPlaces are rejected.
    /// </summary>
    private bool ValidateDecimalValue()
    {
        if (String.IsNullOrEmpty(Text))
        {
            Value = null;
            return true;
        }

        if (Text.Equals(Minus) && !NonNegative)
        {
            return true;
        }

        if (TryParse(Text, out var value))
        {
            var separator = Text.Replace(Comma, Dot).IndexOf(Dot, StringComparison.Ordinal);
            if ((NonNegative && value < decimal.Zero) ||
                (separator >= 0 && Text.Length - separator - 1 > FractionPlaces))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    private void SetValueAndText(decimal? decimalValue, string text)
    {
        Text = text;
        Value = decimalValue;
    }

    #region Overriden Controll Function
    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        if (!AllowNullValue && String.IsNullOrEmpty(Text))
        {
            Value = DefaultValue;
        }
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        if (!AllowNullValue && String.IsNullOrEmpty(Text))
        {
            Value = DefaultValue;
        }
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        base.OnPreviewTextInput(e);
        originText = Text;
        selectionStart = SelectionStart;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);

        // The TextChanged raised by our own rollback only restores the caret.
        if (internalTextChanging)
        {
            SelectionStart = selectionStart;
            internalTextChanging = false;
            originText = string.Empty;
            e.Handled = true;
            return;
        }

        if (!ValidateDecimalValue())
        {
            // Invalid input rolls back to the text that was there before the keystroke or paste,
            // or, if that was not a number, to DefaultValue or to empty, depending on
            // AllowNullValue.
            internalTextChanging = true;
            if (originText != null && TryParse(originText, out var origValue))
            {
                SetValueAndText(origValue, originText);
            }
            else if (!AllowNullValue)
            {
                SetValueAndText(DefaultValue, DefaultValue.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                SetValueAndText(null, String.Empty);
            }
        }
        else if (TryParse(Text, out var value))
        {
            // A lone "-" leaves Value as it was until a number follows.
            Value = value;
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        if ((Key.V == e.Key && Keyboard.Modifiers == ModifierKeys.Control) ||
            (Key.Insert == e.Key && Keyboard.Modifiers == ModifierKeys.Shift))
        {
            // Captures the pre-paste text so that an invalid paste can be rolled back.
            originText = Text;
        }
        else if (Key.Space == e.Key)
        {
            e.Handled = true;
        }
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        base.OnMouseRightButtonUp(e);
        e.Handled = true;
    }

    #endregion
}
