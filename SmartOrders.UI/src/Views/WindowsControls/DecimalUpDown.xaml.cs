/*
 * Wraps a decimal text box with up and down buttons that step the number by StepSize times ten to
 * the power StepPosition. Values flow both ways. Edits in the text box raise
 * DecimalTextBoxValueChanged, which sets Value with internalValueSet raised. ValuePropertyChanged
 * then writes Value back to the text box: unformatted for those edits, formatted for changes made
 * elsewhere. FractionPlaces, NonNegative, DefaultValue and AllowNullValue are passed straight on
 * to the text box, while StepPosition and StepSize live in plain fields that their property
 * callbacks fill. The buttons start from StartValue when the box is empty, or when it holds zero
 * and UseStartValue is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace SmartOrders.UI.Views.WindowsControls;

/// <summary>
/// Interaction logic for DecimalUpDown.xaml
/// </summary>
public partial class DecimalUpDown
{
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    public static readonly DependencyProperty StartValueProperty = DependencyProperty.Register(
        "StartValue", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(decimal.Zero));

    public static readonly DependencyProperty UseStartValueProperty = DependencyProperty.Register(
        "UseStartValue", typeof(bool), typeof(DecimalUpDown), new PropertyMetadata(false));

    public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
        "DefaultValue", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(decimal.Zero, DefaultValueChanged));

    public static readonly DependencyProperty FractionPlacesProperty = DependencyProperty.Register(
        "FractionPlaces", typeof(int), typeof(DecimalUpDown), new PropertyMetadata(DefaultFractionPlaces, FractionPlacesChanged));

    public static readonly DependencyProperty NonNegativeProperty = DependencyProperty.Register(
        "NonNegative", typeof(bool), typeof(DecimalUpDown), new PropertyMetadata(true, NonNegativeChanged));

    public static readonly DependencyProperty AllowNullValueProperty = DependencyProperty.Register(
        "AllowNullValue", typeof(bool), typeof(DecimalUpDown), new PropertyMetadata(true, AllowNullValueChanged));

    /// <summary>
    /// Its callback copies each new value, after clamping, into the stepPosition field through
    /// ApplyTempStepPosition; the StepPosition CLR property reads that field, not this property.
    /// </summary>
    public static readonly DependencyProperty StepPositionProperty = DependencyProperty.Register(
        "StepPosition", typeof(int), typeof(DecimalUpDown), new PropertyMetadata(0, StepPositionPropertyChanged));

    public static readonly DependencyProperty StepSizeProperty = DependencyProperty.Register(
        "StepSize", typeof(int), typeof(DecimalUpDown), new PropertyMetadata(1, StepSizePropertyChanged));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        "Value", typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(decimal.Zero, ValuePropertyChanged));

    /// <summary>
    /// Raised by DecimalTextBoxValueChanged just before it sets Value and cleared by
    /// ValuePropertyChanged, so the callback can tell a change from the text box apart from one
    /// made by code or a binding.
    /// </summary>
    private bool internalValueSet;
    private int stepPosition;
    private int stepSize;
    /// <summary>
    /// Last requested step position before clamping; it stays null until StepPositionProperty first
    /// changes, which lets FractionPlacesChanged skip re-clamping until then.
    /// </summary>
    private int? tempStepPosition;

    private const int DefaultFractionPlaces = 5;

    public DecimalUpDown()
    {
        InitializeComponent();

        // These match the defaults of StepPositionProperty and StepSizeProperty, whose callbacks
        // run only once those properties change.
        stepPosition = 0;
        stepSize = 1;
        decimalTextBox.ValueChanged += DecimalTextBoxValueChanged;
        decimalTextBox.GotFocus += DecimalTextBoxGotFocus;
    }

    #region EventHandler for DependencyProperties

    private static void StepSizePropertyChanged(
        DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        // A step size of zero is ignored, so the field keeps its previous value and the buttons
        // never step by zero.
        var stepSize = (int)ea.NewValue;
        if (stepSize != 0) decimalUpDown.StepSize = stepSize;
    }

    private static void StepPositionPropertyChanged(
        DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        decimalUpDown.tempStepPosition = (int)ea.NewValue;
        decimalUpDown.ApplyTempStepPosition();
    }

    /// <summary>
    /// Clamps the requested position by magnitude against FractionPlaces and falls back to the
    /// finest allowed fraction step. With FractionPlaces 5, a request of 7 or -7 becomes -5, while
    /// -3 or 2 pass unchanged. Callers must set tempStepPosition first.
    /// </summary>
    private void ApplyTempStepPosition()
    {
        StepPosition = Math.Abs(tempStepPosition.Value) > FractionPlaces
            ? -1 * FractionPlaces
            : tempStepPosition.Value;
    }

    private static void ValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        // For a property registered as decimal the boxed new value is never null, so this branch
        // always runs.
        var value = (decimal?) ea.NewValue;
        if (value.HasValue)
        {
            if(decimalUpDown.internalValueSet)
            {
                decimalUpDown.decimalTextBox.SetDecimalValue(value.Value);
            }
            else
            {
                decimalUpDown.decimalTextBox.SetFormattedDecimalValue(value.Value);
            }
        }
        // Cleared after every callback, so the next change counts as external unless
        // DecimalTextBoxValueChanged raises the flag again.
        decimalUpDown.internalValueSet = false;
    }

    private static void FractionPlacesChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        var val = (int)ea.NewValue;
        decimalUpDown.decimalTextBox.FractionPlaces = val;
        // Need to reset all values, because otherwise it can happen that number grows and user can not make it smaller
        if (decimalUpDown.tempStepPosition.HasValue) decimalUpDown.ApplyTempStepPosition();
        // A zero Value is not reformatted for the new fraction count; any other value is rewritten
        // with it.
        if (decimalUpDown.Value != decimal.Zero) decimalUpDown.decimalTextBox.SetFormattedDecimalValue(decimalUpDown.Value);
    }

    private static void NonNegativeChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        decimalUpDown.decimalTextBox.NonNegative = (bool)ea.NewValue;
    }

    private static void DefaultValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        decimalUpDown.decimalTextBox.DefaultValue = (decimal)ea.NewValue;
    }

    private static void AllowNullValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not DecimalUpDown decimalUpDown)
            return;

        decimalUpDown.decimalTextBox.AllowNullValue = (bool)ea.NewValue;
    }
    #endregion

    #region DependencyProperty Implementations

    public decimal StartValue
    {
        get => (decimal)GetValue(StartValueProperty);
        set => SetValue(StartValueProperty, value);
    }

    public bool UseStartValue
    {
        get => (bool)GetValue(UseStartValueProperty);
        set => SetValue(UseStartValueProperty, value);
    }

    /// <summary>
    /// Plain field accessors: setting StepPosition or StepSize here neither touches
    /// StepPositionProperty or StepSizeProperty nor runs their callbacks.
    /// </summary>
    public int StepPosition
    {
        get => stepPosition;
        set => stepPosition = value;
    }

    public int StepSize
    {
        get => stepSize;
        set => stepSize = value;
    }

    public int FractionPlaces 
    {
        get => (int)GetValue(FractionPlacesProperty);
        set
        {
            // Negative counts assigned through this setter are stored as 0; SetValue calls made
            // directly on FractionPlacesProperty skip this clamp.
            if (value < 0)
                SetValue(FractionPlacesProperty, 0);
            else
                SetValue(FractionPlacesProperty, value);
        }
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

    public decimal Value
    {
        get => (decimal)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    #endregion

    #region EventHandler

    protected void DecimalTextBoxValueChanged(decimal? value)
    {
        // Raised before Value is set, so ValuePropertyChanged calls SetDecimalValue rather than
        // SetFormattedDecimalValue for the text box's own change; a null from the text box is
        // stored as DefaultValue.
        internalValueSet = true;
        Value = value ?? DefaultValue;
    }

    protected void DecimalTextBoxGotFocus(object sender, RoutedEventArgs e)
    {
        // Moves the caret to the end of any existing text when the box gets focus; an empty box is
        // left alone.
        if (!string.IsNullOrEmpty(decimalTextBox.Text))
            decimalTextBox.CaretIndex = decimalTextBox.Text.Length;
    }

    private void UpButtonClick(object sender, RoutedEventArgs e)
    {
        // An empty box, or a zero box when UseStartValue is set, starts from StartValue rounded at
        // the current step position instead of being stepped.
        if (decimalTextBox.Value == null || (decimalTextBox.Value == decimal.Zero && UseStartValue))
        {
            decimalTextBox.SetFormattedDecimalValue(Round(StartValue, StepPosition));
        }
        else
        {
            // Adds stepSize times ten to the power stepPosition; for example stepPosition -2 and
            // stepSize 5 add 0.05, so 1.20 becomes 1.25.
            decimalTextBox.SetFormattedDecimalValue(
            decimalTextBox.Value.Value +
            (decimal)Math.Pow(10, stepPosition) * stepSize);
        }
        // Value is set without internalValueSet, so ValuePropertyChanged treats it as an external
        // change; a null text box value is stored as 0.
        Value = decimalTextBox.Value ?? 0;
    }

    private void DownButtonClick(object sender, RoutedEventArgs e)
    {
        if (decimalTextBox.Value == null || decimalTextBox.Value == decimal.Zero && UseStartValue)
        {
            decimalTextBox.SetFormattedDecimalValue(
                Round(StartValue, StepPosition));
        }
        else
        {
            // Subtracts the same step as UpButtonClick. With NonNegative set, a result below zero
            // becomes zero, so 0.03 minus a 0.05 step gives 0 rather than -0.02.
            var newValue = decimalTextBox.Value.Value - 
                           (decimal)Math.Pow(10, StepPosition) * stepSize;
            decimalTextBox.SetFormattedDecimalValue(
                NonNegative && newValue < decimal.Zero
                    ? decimal.Zero
                    : newValue);
        }
        Value = decimalTextBox.Value ?? 0;
    }
    #endregion

    #region Private Functions

    /// <summary>
    /// Negative positions round to that many decimal places with the default to-even midpoint rule
    /// of Math.Round, so 1.2345 at -2 gives 1.23. Zero or positive positions floor down to a
    /// multiple of ten to that power, so 1234 at 2 gives 1200. A value smaller than one such unit
    /// is returned untouched, so 50 at 2 stays 50.
    /// </summary>
    private static decimal Round(decimal d, int roundPos)
    {
        if (roundPos < 0)
        {
            return Math.Round(d, -1 * roundPos);
        }
        var result = d / (decimal)Math.Pow(10, roundPos);

        if (result < decimal.One) return d;

        result = Math.Floor(result);
        result *= (decimal)Math.Pow(10, roundPos);
        return result;
    }

    #endregion
}
