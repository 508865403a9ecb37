/*
 * Editable combo box for entering a lot size as a positive decimal with at most FractionPlaces
 * digits after a dot or comma. OnPreviewTextInput checks each typed character by building the text
 * it would produce and matching that against valueRegex and MaxValue. Rejected input restores the
 * old text or caps it at MaxValue. The inner PART_EditableTextBox is looked up on the first typed
 * input, and its TextChanged handler turns the first delimiter into a dot, drops later ones and
 * pads zeros after a typed delimiter. On key up and on list selection the text is parsed into
 * LotSizeValue and IsLotSizeValid, and Enter pushes LotSizeValue to its binding source.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartOrders.UI.Views.WindowsControls;

public class LotSizeComboBox : MtwComboBox
{
    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
        "MinValue", typeof(decimal), typeof(LotSizeComboBox), new PropertyMetadata(.01M));

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
        "MaxValue", typeof(decimal), typeof(LotSizeComboBox), new PropertyMetadata(999M));

    /// <summary>
    /// No default is given, so it starts at decimal zero; its callback rewrites Text when the value
    /// is changed from outside.
    /// </summary>
    public static readonly DependencyProperty LotSizeValueProperty = DependencyProperty.Register(
        "LotSizeValue", typeof(decimal), typeof(LotSizeComboBox), new FrameworkPropertyMetadata(OnLotSizeValuePropertyChanged));

    public static readonly DependencyProperty IsLotSizeValidProperty = DependencyProperty.Register(
        "IsLotSizeValid", typeof(bool), typeof(LotSizeComboBox), new PropertyMetadata(true));

    public static readonly DependencyProperty FractionPlacesProperty = DependencyProperty.Register(
        "FractionPlaces", typeof(int), typeof(LotSizeComboBox), new PropertyMetadata(2, OnFractionPlaces));

    private const string Dot = ".";
    private const string Comma = ",";
    private const string Zero = "0";

    /// <summary>
    /// Rebuilt by OnFractionPlaces whenever FractionPlaces changes.
    /// </summary>
    private Regex valueRegex;
    private TextBox thisTextBox;
    private string originText;
    /// <summary>
    /// Set when ThisTextBoxOnTextChanged pads zeros, so those zeros are selected once and the flag
    /// cleared.
    /// </summary>
    private bool addedZero;
    /// <summary>
    /// Caret position that OnKeyUp puts back after accepted input; null when there is nothing to
    /// restore.
    /// </summary>
    private int? selectionStart;

    public LotSizeComboBox()
    {
        string regexPattern;
        // For 2 places the pattern takes one or more digits, then optionally a dot or comma and
        // one or two digits, so "12,5" matches but "12.345" and ".5" do not. For 0 places the
        // unanchored \d only asks for a digit somewhere, so OnPreviewTextInput also checks the
        // typed text on its own.
        if (FractionPlaces > 0)
        {
            regexPattern = @"^\d+((\.|\,)\d{1," + FractionPlaces.ToString() + @"})?$";
        }
        else
        {
            regexPattern = @"\d";
        }

        valueRegex = new Regex(regexPattern);
    }

    #region DependetPropertyImplmentation

    public decimal MinValue
    {
        get => (decimal)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public decimal MaxValue
    {
        get => (decimal)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public decimal LotSizeValue
    {
        get => (decimal)GetValue(LotSizeValueProperty);
        set => SetValue(LotSizeValueProperty, value);
    }

    public bool IsLotSizeValid
    {
        get => (bool) GetValue(IsLotSizeValidProperty);
        // Read-only from outside: SetLotSizeValid writes the value through SetValue, and assigning
        // through this setter throws.
        set => throw new Exception("An attempt to modify Read-Only property");
    }

    public int FractionPlaces
    {
        get => (int)GetValue(FractionPlacesProperty);
        set
        {
            // Negative counts assigned here are stored as 0.
            if (value < 0)
            {
                SetValue(FractionPlacesProperty, 0);
            }
            else
            {
                SetValue(FractionPlacesProperty, value);
            }
        }
    }
    #endregion

    #region Overrides

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        HorizontalContentAlignment = HorizontalAlignment.Right;
        IsEditable = true;
        // With text search off, typed text is not matched against list items.
        IsTextSearchEnabled = false;
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // Must run first, because the rest of this method reads thisTextBox.
        InitTemplateTextBox();
        base.OnPreviewTextInput(e);

        originText = Text;
        string resultString = null;
        // With a selection, the typed text replaces it in the text box right away and that text is
        // checked; otherwise the candidate is built by inserting at the caret in a copy.
        if (!String.IsNullOrEmpty(thisTextBox.SelectedText))
        {
            thisTextBox.SelectedText = e.Text;
            resultString = thisTextBox.Text;
        }
        else
        {
            resultString = thisTextBox.Text.Insert(thisTextBox.SelectionStart, e.Text);
        }

        // Handle text like: text 12 text | caretPosition after 12
        if (IsDotOrComma(e.Text) && thisTextBox.SelectionStart == thisTextBox.Text.Length)
        {
            // A delimiter typed at the end is checked as if FractionPlaces zeros followed it,
            // since the pattern needs at least one digit after it: "12" plus "." is checked as
            // "12.00".
            for (int i = 0; i < FractionPlaces; i++) resultString += Zero;
        }

        // With FractionPlaces 0, the typed text itself must contain a digit, which rejects a
        // delimiter.
        if (!valueRegex.IsMatch(resultString)
            ||
            (FractionPlaces == 0 
             && 
             !valueRegex.IsMatch(e.Text)
            ))
        {
            thisTextBox.Text = originText;
            selectionStart = null;
            e.Handled = true;
        }
        else if (!CheckMaxValue(resultString))
        {
            // Input that would exceed MaxValue is replaced by MaxValue with the caret at the end;
            // with MaxValue 999, typing a fourth 9 after "999" leaves "999".
            thisTextBox.Text = MaxValue.ToString();
            thisTextBox.SelectionStart = thisTextBox.Text.Length;
            selectionStart = null;
            e.Handled = true;
        }
        else
        {
            // The caret is read before the character is inserted, so one past it is where OnKeyUp
            // places the caret.
            selectionStart = thisTextBox.SelectionStart + 1;
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        // Parses the text on every key release, so LotSizeValue and IsLotSizeValid follow the
        // typing.
        SetLotSizeValid();
        if (selectionStart.HasValue)
        {
            thisTextBox.SelectionStart = selectionStart.Value;
            selectionStart = null;
        }
        if ((e.Key == Key.Return || e.Key == Key.Enter))
        {
            // Enter pushes LotSizeValue to its binding source only for a valid lot size and then
            // moves focus to the next element; an invalid entry keeps focus.
            if (IsLotSizeValid)
            {
                GetBindingExpression(LotSizeValueProperty).UpdateSource();
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Paste shortcuts and Space are swallowed, so text arrives only through typed input that
        // OnPreviewTextInput checks.
        if ((Key.V == e.Key && Keyboard.Modifiers == ModifierKeys.Control) ||
            (Key.Insert == e.Key && Keyboard.Modifiers == ModifierKeys.Shift) ||
            Key.Space == e.Key )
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

    #region EventHandlers
    protected void ThisTextBoxOnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Keeps the first delimiter as a dot and drops any later ones before the padding check.
        thisTextBox.Text = RemoveSuperfluousChars(thisTextBox.Text);
        if (IsTextAdded(e) &&
            (thisTextBox.Text.EndsWith(Dot)
            || thisTextBox.Text.EndsWith(Comma))
            )
        {
            // Needed otherwise it is only ".25" cause 0 is trimed
            for (int i = 0; i < FractionPlaces; i++) thisTextBox.Text += Zero;
            addedZero = true;
        }

        if (addedZero)
        {
            // Selects the padded zeros so the next digits typed replace them; for FractionPlaces
            // 2, "12.00" ends with "00" selected.
            thisTextBox.Select(Text.Length - FractionPlaces, FractionPlaces);
            addedZero = false;
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        // its causes dispaly string value is SelectedValue instead of Text
        string comboText = Text;
        // The text is saved before SelectedItem is cleared and written back after, then parsed
        // into LotSizeValue and IsLotSizeValid.
        SelectedItem = null;
        Text = comboText;
        SetLotSizeValid();
    }
    #endregion
    #region private class methods
    private void InitTemplateTextBox()
    {
        // Resolved once, on the first text input, and hooked to TextChanged only then.
        if (thisTextBox == null)
        {
            thisTextBox = (TextBox) Template.FindName("PART_EditableTextBox", this);
            thisTextBox.TextChanged += ThisTextBoxOnTextChanged;
        }
    }

    private void SetLotSizeValid()
    {
        // Commas count as dots and parsing uses the invariant culture. Unparseable text leaves 0,
        // so "" or "abc" give LotSizeValue 0 and IsLotSizeValid false, while "0,5" gives 0.5 and
        // true. Setting LotSizeValue here leaves Text alone, because the callback sees that the
        // text already parses to the same number.
        decimal.TryParse(Text.Replace(Comma, Dot), NumberStyles.Any, CultureInfo.InvariantCulture, out var lotSizeValue);
        LotSizeValue = lotSizeValue;
        SetValue(IsLotSizeValidProperty, lotSizeValue > decimal.Zero); 
    }

    private bool CheckMaxValue(string text)
    {
        // Text that does not parse yields 0 and so passes this check.
        decimal.TryParse(text.Replace(Comma, Dot), NumberStyles.Any, CultureInfo.InvariantCulture, out var result);
        if (result > MaxValue)
        {
            return false;
        }
        return true;
    }
    #endregion

    #region private static methods
        
    private static bool IsTextAdded(TextChangedEventArgs args)
    {
        // Only the first recorded change is examined.
        if (args.Changes.Any())
            return args.Changes.First().AddedLength > 0;
        return false;
    }
    private static bool IsDotOrComma(string inputString)
    {
        return inputString.Equals(Dot) || inputString.Equals(Comma);
    }
    private string RemoveSuperfluousChars(string text)
    {
        // Each dot or comma after the first is dropped, so "1,2.3" becomes "1.23".
        StringBuilder resultBuilder = new StringBuilder();
        bool sawDelimiter = false;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '.' || text[i] == ',')
            {
                if (sawDelimiter) continue;
                sawDelimiter = true;
                resultBuilder.Append(Dot);
            }
            else resultBuilder.Append(text[i]);
        }
        return resultBuilder.ToString();
    }
    #endregion
    #region static class methods implmentation

    private static void OnLotSizeValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not LotSizeComboBox lotSizeComboBox)
            return;
        // Skips rewriting when the current text already parses to the new value, so "1.50" is kept
        // for 1.5 and text being typed is not replaced.
        if (decimal.TryParse(lotSizeComboBox.Text.Replace(Comma, Dot), NumberStyles.Any, CultureInfo.InvariantCulture,
                out var comboPrice) &&
            comboPrice == (decimal) ea.NewValue) return;
        source.SetValue(TextProperty, source.GetValue(LotSizeValueProperty).ToString());
    }
    
    private static void OnFractionPlaces(DependencyObject source, DependencyPropertyChangedEventArgs ea)
    {
        if (source is not LotSizeComboBox lotSizeComboBox)
            return;

        string regexPattern;
        if ((int) ea.NewValue > 0)
        {
            regexPattern = @"^\d+((\.|\,)\d{1," + ea.NewValue + @"})?$";
        }
        else
        {
            regexPattern = @"\d";
        }
        lotSizeComboBox.valueRegex = new Regex(regexPattern);
        // MinValue becomes one unit of the last allowed decimal place: 2 places give 0.01, 0
        // places give 1.
        lotSizeComboBox.MinValue = Convert.ToDecimal( Math.Pow(10, -1 * lotSizeComboBox.FractionPlaces));

    }

    #endregion
}
