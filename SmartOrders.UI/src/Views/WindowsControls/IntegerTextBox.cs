/*
 * Text box that holds an optional int in Value and keeps its text to a valid whole number. The
 * ValueChanged callback writes Value changes into the text. OnTextChanged checks each text change
 * against the text captured just before the edit by OnPreviewTextInput or by a paste shortcut in
 * OnPreviewKeyDown. An edit that fails the check is undone by setting Value and Text again, with
 * internalTextChanging marking that write so its own TextChanged only restores the caret. When
 * AllowNullValue is false, an empty box is filled with DefaultValue at initialization, on losing
 * focus, on rejection and when the flag is turned off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartOrders.UI.Views.WindowsControls;

public class IntegerTextBox : WatermarkTextBox
{
    private const string Minus = "-";

    public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
        "DefaultValue", typeof(int), typeof(IntegerTextBox), new PropertyMetadata(default(int)));

    public static readonly DependencyProperty NonNegativeProperty = DependencyProperty.Register(
        "NonNegative", typeof(bool), typeof(IntegerTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty AllowNullValueProperty = DependencyProperty.Register(
        "AllowNullValue", typeof(bool), typeof(IntegerTextBox), new PropertyMetadata(true, AllowNullValueChanged));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        "Value", typeof(int?), typeof(IntegerTextBox), new PropertyMetadata(null, ValueChanged));

    /// <summary>
    /// Text before the pending edit; OnTextChanged reverts to it when it parses as an int.
    /// </summary>
    private string originText;
    private bool internalTextChanging;
    /// <summary>
    /// Caret position captured before typed input and restored after a reverted edit.
    /// </summary>
    private int selectionStart;

    private static void AllowNullValueChanged(
        DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        if (source is not IntegerTextBox textBox)
            return;

        if (!textBox.AllowNullValue && string.IsNullOrEmpty(textBox.Text))
        {
            textBox.Value = textBox.DefaultValue;
        }
    }

    private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Writes Value into Text, or clears Text for null; the resulting TextChanged parses the
        // same number back, so Value does not change again.
        if (d.GetValue(ValueProperty) != null)
        {
            d.SetValue(TextProperty, d.GetValue(ValueProperty).ToString());
        }
        else
        {
            d.SetValue(TextProperty, String.Empty);
        }
    }

    public int DefaultValue
    {
        get => (int)GetValue(DefaultValueProperty);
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

    public int? Value
    {
        get => (int?) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private bool ValidateIntValue()
    {
        // Empty text is accepted and, as a side effect, clears Value.
        if (String.IsNullOrEmpty(Text))
        {
            Value = null;
            return true;
        }

        // A lone minus sign counts as an unfinished negative number only when negatives are
        // allowed.
        if (Text.Equals(Minus) && !NonNegative)
        {
            return true;
        }

        if (int.TryParse(Text, out var value))
        {
            // Parsed numbers are rejected when negative under NonNegative, and "-0" is always
            // rejected; text that does not parse, including numbers outside the int range, falls
            // through to rejection.
            if ((NonNegative && value < decimal.Zero) || Text.Equals("-0"))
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

    private void SetValueAndText(int? intValue)
    {
        // Value is set first and its callback already rewrites Text; the explicit Text assignment
        // also covers a Value that did not change, where the callback does not run.
        Value = intValue;
        Text = intValue.HasValue ? intValue.ToString() : String.Empty;
    }

    #region Overriden Controll Function
    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        // An empty box is filled with DefaultValue when nulls are not allowed; any other text is
        // left as typed.
        if (!AllowNullValue && String.IsNullOrEmpty(Text))
        {
            if (!int.TryParse(Text, out _))
            {
                Value = DefaultValue;
            }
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

        // This is the TextChanged raised by a revert below: it only puts the caret back and clears
        // the revert state.
        if (internalTextChanging)
        {
            SelectionStart = selectionStart;
            internalTextChanging = false;
            originText = string.Empty;
            e.Handled = true;
            return;
        }

        if (!ValidateIntValue())
        {
            internalTextChanging = true;
            // Reverts to the previous text when it is a number, else to DefaultValue when nulls
            // are not allowed, else to an empty box; for example typing "a" after "12" turns "12a"
            // back into "12".
            if (int.TryParse(originText, out var origValue))
            {
                SetValueAndText(origValue);
            }
            else if(!AllowNullValue)
            {
                SetValueAndText(DefaultValue);
            }
            else
            {
                SetValueAndText(null);
            }
        }
        else
        {
            if (String.IsNullOrEmpty(Text))
            {
                Value = null;
            }
            else if (int.TryParse(Text, out var value))
            {
                // A lone "-" leaves Value as it was until a number follows.
                Value = value;
            }
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Ctrl+V and Shift+Insert capture the text before a paste so a rejected paste can be
        // reverted; Space is swallowed outright.
        if ((Key.V == e.Key && Keyboard.Modifiers == ModifierKeys.Control) ||
            (Key.Insert == e.Key && Keyboard.Modifiers == ModifierKeys.Shift))
        {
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
        // Every right-button release is marked handled, so it goes no further along the event
        // route.
        e.Handled = true;
    }

    #endregion
}
