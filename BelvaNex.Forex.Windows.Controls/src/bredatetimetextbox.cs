/*
 * Single integer field for the date-time editor, shown zero-padded to as many digits as MaxValue
 * has. Typing works as a shift: OnPreviewKeyDown notes that a digit key went down, and
 * OnPreviewTextInput saves the text before insertion and the typed digit. OnTextChanged then drops
 * the leftmost digit, appends the new one and keeps the result only within MinValue to MaxValue.
 * The internalChanging flag marks text changes made by code, so the next OnTextChanged just
 * reselects and resets the typing state. Arrow keys step the value or move focus to a neighbouring
 * field in the parent panel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BelvaNex.Forex.Windows.Controls
{
    internal class BreDateTimeTextBox : TextBox
    {
        #region Dependency Properties
        /// <summary>
        /// When true, a completed entry moves focus to the next field in the parent panel without
        /// an arrow key.
        /// </summary>
        public static readonly DependencyProperty AutoSwitchProperty = DependencyProperty.Register("AutoSwitch", typeof(bool),
            typeof(BreDateTimeTextBox), new PropertyMetadata(true));

        /// <summary>
        /// Has no change callback, so changing it does not re-check the current Value.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int),
            typeof(BreDateTimeTextBox), new PropertyMetadata(1));

        /// <summary>
        /// The default of 9999 gives four-digit padding; changing it re-pads the text and resets a
        /// Value above the new limit to MinValue.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int),
            typeof(BreDateTimeTextBox), new PropertyMetadata(9999, new PropertyChangedCallback(MaxValueChangedCallback)));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int),
            typeof(BreDateTimeTextBox), new PropertyMetadata(1, new PropertyChangedCallback(ValueChangedCallback)));
        #endregion

        #region Properties
        public bool AutoSwitch
        {
            get { return (bool)GetValue(AutoSwitchProperty); }
            set { SetValue(AutoSwitchProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Text is written after the dependency property so it is corrected even when the value is
        /// unchanged and no callback fires, for example while it still holds a raw typed digit.
        /// Assigning this property raises no ValueChanged; only the private SetValue(int) does.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                Text = this.GetStringValue(value);
            }
        }

        /// <summary>
        /// Digit count of MaxValue, e.g. 2 for 59; an entry counts as complete after this many
        /// digit keys.
        /// </summary>
        int MaxValueLength
        {
            get { return this.MaxValue.ToString().Length; }
        }
        #endregion

        #region Callbacks
        static void ValueChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            if (source is BreDateTimeTextBox @this)
                @this.Text = @this.GetStringValue((int)ea.NewValue);
        }

        static void MaxValueChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTimeTextBox;
            if (@this != null)
            {
                // Resets through the private SetValue so ValueChanged fires and the owner can
                // rebuild its value, e.g. a Day of 31 becomes 1 when the limit drops to 30.
                if (@this.Value > @this.MaxValue)
                    @this.SetValue(@this.MinValue);

                // The padding width follows MaxValue, so the text is rebuilt even when Value
                // stays, e.g. 15 shown as 0015 under 9999 becomes 15 under 31.
                @this.Text = @this.GetStringValue(@this.Value);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// True when the next TextChanged comes from code setting a value rather than from typing.
        /// </summary>
        bool internalChanging = false;
        /// <summary>
        /// Set by a digit key in OnPreviewKeyDown; OnTextChanged treats a change as typing only
        /// while it is set.
        /// </summary>
        bool digitDown = false;
        /// <summary>
        /// Set by Clean so the next typed digit starts from an all-zero text instead of shifting
        /// the old digits.
        /// </summary>
        bool shouldClear = false;

        /// <summary>
        /// Text before the typed digit was inserted, captured in OnPreviewTextInput.
        /// </summary>
        string currentText;
        char insertedDigit;
        /// <summary>
        /// Digit keys pressed since the last Clean; AutoSwitch compares it with MaxValueLength.
        /// </summary>
        int insertingSteps = 0;
        #endregion

        #region Events
        /// <summary>
        /// Raised with the new value after typing, Up and Down, and the MaxValue reset.
        /// </summary>
        public event Action<BreDateTimeTextBox, int> ValueChanged;
        #endregion

        #region Constructor
        public BreDateTimeTextBox()
        {
            // Registered with handledEventsToo set to true so these run even when TextBox has
            // already handled the event.
            this.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SetFocus), true);
            this.AddHandler(UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(SelectAllText), true);

            this.InitLayout();
            // Set here because the default Value never triggers ValueChangedCallback.
            this.Text = this.GetStringValue(this.Value);
        }
        #endregion

        #region Methods - Protected
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Only a single digit character reaches the TextBox; anything else, including
            // multi-character composition text, is marked handled and never inserted.
            if(e.Text.Length == 1)
            {
                if(Char.IsDigit(e.Text[0]))
                {
                    // Saved before the TextBox inserts the digit, because OnTextChanged rebuilds
                    // the text from this snapshot rather than from the edited text.
                    currentText = Text;
                    insertedDigit = e.Text[0];
                }
                else
                    e.Handled = true;
            }
            else
                e.Handled = true;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (internalChanging)
            {
                // A change made by code: keep the field selected and clear the typing state so the
                // next digit is handled afresh.
                base.SelectAll();
                this.internalChanging = false;
                this.digitDown = false;
                this.currentText = string.Empty;
            }
            else if (digitDown)
            {
                // After Clean the old digits are discarded, e.g. 00 for a field whose MaxValue is
                // 59.
                if (shouldClear)
                    currentText = GetStringValue(0);

                // Set before SetValue, so the TextChanged raised by writing the new text goes
                // through the branch above.
                internalChanging = true;

                // Shifts left and appends: old text 01 with digit 2 gives 12; old text 05 with
                // digit 3 gives 53.
                string newText = currentText.Substring(1, currentText.Length - 1) + insertedDigit.ToString();
                int newValue;

                if (int.TryParse(newText, out newValue))
                {
                    // Out-of-range results fall back to MinValue and Clean: 53 in a month field
                    // with MaxValue 12 shows 01, and the next digit starts again from 00.
                    if (newValue <= MaxValue && newValue >= MinValue)
                    {
                        this.shouldClear = false;
                        SetValue(int.Parse(newText));

                        if (AutoSwitch)
                        {
                            // Moves on once as many digits as MaxValue has were typed, or when no
                            // further digit could fit: in a month field 01 stays because 010 is
                            // 10, while 05 moves on because 050 is 50, above 12.
                            if (insertingSteps == MaxValueLength
                                || int.Parse(Text + "0") > MaxValue)
                                ChangedFocusedControl(true);
                        }
                    }
                    else
                    {
                        SetValue(MinValue);
                        Clean();
                    }
                }
                else
                {
                    SetValue(MinValue);
                    Clean();
                }
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Shows an arrow instead of the text cursor over the field.
            base.Cursor = Cursors.Arrow;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Every focus gain starts a fresh entry.
            Clean();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Ctrl+V, Ctrl+X, Delete, Backspace and Space are swallowed, as is any key not handled
            // below except Tab, including letters and Ctrl+C, so the text changes only through
            // digits and the arrow keys.
            if ((e.Key == Key.V || e.Key == Key.X) && Keyboard.Modifiers == ModifierKeys.Control ||
                (e.Key == Key.Delete || e.Key == Key.Back) ||
                (e.Key == Key.Space))
                e.Handled = true;
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // Left and Right move between sibling fields instead of moving the caret.
                this.ChangedFocusedControl(e.Key == Key.Right);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // Up wraps past MaxValue: 59 gives 60 % 60 = 0; in a month field 12 gives 13 % 13
                // = 0, which is below MinValue and becomes 1.
                int newValue = (int.Parse(this.Text) + 1) % (MaxValue + 1);
                if (newValue < MinValue)
                    newValue = MinValue;

                // Applied as a code change, so the resulting TextChanged only reselects the text.
                this.internalChanging = true;
                SetValue(newValue);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // Down wraps below MinValue to MaxValue, e.g. a day of 1 with MaxValue 31 becomes
                // 31.
                int newValue = int.Parse(this.Text) - 1;
                if (newValue < MinValue)
                    newValue = MaxValue;

                this.internalChanging = true;
                SetValue(newValue);
                e.Handled = true;
            }
            else if (e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4
                || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9
                || e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.NumPad2 || e.Key == Key.NumPad3 || e.Key == Key.NumPad4
                || e.Key == Key.NumPad5 || e.Key == Key.NumPad6 || e.Key == Key.NumPad7 || e.Key == Key.NumPad8 || e.Key == Key.NumPad9)
            {
                // Only counted and flagged here; the digit itself arrives through
                // OnPreviewTextInput and OnTextChanged.
                insertingSteps++;
                digitDown = true;
            }
            else if (e.Key != Key.Tab)
                e.Handled = true;
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// Lets the box blend into its owner: no border, padding or background of its own.
        /// </summary>
        private void InitLayout()
        {
            // TextBox initialization
            base.BorderBrush = System.Windows.Media.Brushes.Transparent;
            base.BorderThickness = new Thickness(0);
            base.Padding = new Thickness(0);
            base.Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Assigns Value and raises ValueChanged; every user edit goes through here, unlike the
        /// public Value setter.
        /// </summary>
        void SetValue(int value)
        {
            this.Value = value;
            this.OnValueChanged(this.Value);
        }

        void OnValueChanged(int value)
        {
            ValueChanged?.Invoke(this, value);
        }

        /// <summary>
        /// Left-pads with zeros to MaxValue's digit count: 7 gives 07 under 59 and 0007 under 9999;
        /// a value already as long or longer is returned unchanged.
        /// </summary>
        string GetStringValue(int value)
        {
            string toReturn = value.ToString();
            int currentLength = toReturn.Length;
            int maxValueLength = this.MaxValue.ToString().Length;

            if (currentLength <= maxValueLength)
            {
                int lengthDiff = maxValueLength - currentLength;
                for (int i = lengthDiff; i > 0; i--)
                {
                    toReturn = toReturn.Insert(0, value: "0");
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Focuses the next or previous BreDateTimeTextBox among the parent Panel's children,
        /// skipping other children and wrapping around the ends; nothing happens when the parent is
        /// not a Panel or no other such box exists, as the scan stops on returning to its own
        /// index.
        /// </summary>
        void ChangedFocusedControl(bool nextControl)
        {
            if (Parent is Panel parent)
            {
                if (parent.Children != null)
                {
                    int currentIndex = -1;
                    for (int i = 0; i < parent.Children.Count; i++)
                    {
                        if (parent.Children[i].Equals(this))
                        {
                            currentIndex = i;
                            break;
                        }
                    }
                    if (currentIndex != -1)
                    {
                        if (nextControl)
                        {
                            // With three children box, label, box, going right from index 2 wraps
                            // to index 0.
                            int nextItemIndex = (currentIndex + 1) % parent.Children.Count;
                            while (nextItemIndex != currentIndex)
                            {
                                if (parent.Children[nextItemIndex] is BreDateTimeTextBox)
                                {
                                    parent.Children[nextItemIndex].Focus();
                                    break;
                                }
                                else
                                    nextItemIndex = (nextItemIndex + 1) % parent.Children.Count;
                            }
                        }
                        else
                        {
                            // Going left from index 0 starts at the last child.
                            int nextItemIndex = currentIndex - 1 < 0 ? parent.Children.Count - 1 : currentIndex - 1;
                            while (nextItemIndex != currentIndex)
                            {
                                if (parent.Children[nextItemIndex] is BreDateTimeTextBox)
                                {
                                    parent.Children[nextItemIndex].Focus();
                                    break;
                                }
                                else
                                    nextItemIndex = nextItemIndex - 1 < 0 ? parent.Children.Count - 1 : nextItemIndex - 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the typing state so the next digit starts from zeros and counts as the first.
        /// </summary>
        void Clean()
        {
            this.shouldClear = true;
            this.insertingSteps = 0;
        }

        static void SetFocus(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the enclosing TextBox, so a click anywhere
            // inside the field finds it.
            DependencyObject depObj = e.OriginalSource as UIElement;
            while (depObj != null && !(depObj is TextBox))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }
            if (depObj != null)
            {
                var tb = (BreDateTimeTextBox)depObj;
                // Cleans only on a fresh focus, so clicking an already focused field keeps a
                // partial entry.
                if (!tb.IsFocused)
                    tb.Clean();

                tb.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the whole field selected on focus and double click.
        /// </summary>
        static void SelectAllText(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is TextBox tb)
                tb.SelectAll();
        }
        #endregion
    }
}
