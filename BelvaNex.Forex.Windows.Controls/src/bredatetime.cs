/*
 * Edits one DateTime through six numeric child boxes (Day, Month, Year, Hour, Minute, Second),
 * plus a Clock shape and the elements tb1 to tb4, all created by InitializeComponent. Writing
 * Value from outside splits it into the six boxes. A box the user edits raises ValueChanged, and
 * the handler rebuilds Value from all six. The internalChanging flag stops that rebuilt value from
 * being pushed back into the boxes. Appearance callbacks copy their value onto the children and
 * cache it in a field, so SetStyle can apply it after InitializeComponent has created them.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace BelvaNex.Forex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for BreDateTime.xaml
    /// </summary>
    public partial class BreDateTime : UserControl
    {
        /// <summary>
        /// Set just before SetDateTimeValue assigns Value, so ValueChangedCallback knows the new
        /// value came from the boxes and skips writing it back into them; cleared again by that
        /// callback and by SetDateTimeValue.
        /// </summary>
        bool internalChanging = false;

        #region Dependency Properties
        /// <summary>
        /// The default is read from DateTime.Now once, when the type's static fields are
        /// initialized, not per instance; the constructor replaces it with the current time
        /// truncated to whole seconds through InitBreDateTimeBoxControls.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime),
            typeof(BreDateTime), new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(ValueChangedCallback)));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush),
            typeof(BreDateTime), new PropertyMetadata(Brushes.Black, new PropertyChangedCallback(ForegroundChangedCallback)));

        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush),
            typeof(BreDateTime), new PropertyMetadata(System.Windows.SystemColors.HighlightBrush, new PropertyChangedCallback(SelectionBrushChangedCallback)));

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush),
            typeof(BreDateTime), new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(BorderBrushChangedCallback)));

        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness),
            typeof(BreDateTime), new PropertyMetadata(new PropertyChangedCallback(BorderThicknessChangedCallback)));

        /// <summary>
        /// Its callback keeps no cached copy, so SetStyle has nothing to replay for this property.
        /// </summary>
        public static readonly DependencyProperty DateTimeTextBoxStyleProperty = DependencyProperty.Register("DateTimeTextBoxStyle", typeof(Style),
            typeof(BreDateTime), new PropertyMetadata(new PropertyChangedCallback(DateTimeTextBoxStyleChangedCallback)));

        public static readonly DependencyProperty ShowClockProperty = DependencyProperty.Register("ShowClock", typeof(bool),
            typeof(BreDateTime), new PropertyMetadata(true, new PropertyChangedCallback(ShowClockChangedCallback)));

        /// <summary>
        /// Setting it to false hides TimePanel and cuts Value back to midnight of the same day;
        /// setting it back to true shows the panel again but does not restore the earlier time.
        /// </summary>
        public static readonly DependencyProperty TimeModeProperty = DependencyProperty.Register("TimeMode", typeof(bool),
            typeof(BreDateTime), new PropertyMetadata(true, new PropertyChangedCallback(TimeModeCallback)));
        #endregion

        #region Properties
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }

        public Style DateTimeTextBoxStyle
        {
            get { return (Style)GetValue(DateTimeTextBoxStyleProperty); }
            set { SetValue(DateTimeTextBoxStyleProperty, value); }
        }

        public bool ShowClock
        {
            get { return (bool)GetValue(ShowClockProperty); }
            set { SetValue(ShowClockProperty, value); }
        }

        public bool TimeMode
        {
            get { return (bool)GetValue(TimeModeProperty); }
            set { SetValue(TimeModeProperty, value); }
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion

        #region Callbacks
        /// <summary>
        /// Splits an outside-assigned Value into the six boxes. Assigning a box's Value property
        /// raises no ValueChanged, so these writes do not call back into SetDateTimeValue.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                if (!@this.internalChanging)
                {
                    DateTime time = (DateTime)ea.NewValue;
                    @this.Day.Value = time.Day;
                    @this.Month.Value = time.Month;
                    @this.Year.Value = time.Year;
                    @this.Hour.Value = time.Hour;
                    @this.Minute.Value = time.Minute;
                    @this.Second.Value = time.Second;
                    // Day's limit is set after Day.Value, and since the day comes from a valid
                    // DateTime it never exceeds the new limit, so MaxValueChangedCallback does not
                    // reset it; a value in February of a leap year gives a limit of 29.
                    @this.Day.MaxValue = DateTime.DaysInMonth(@this.Year.Value, @this.Month.Value);
                }
                
                // Cleared whether or not the push was skipped, ending the guard raised by
                // SetDateTimeValue.
                @this.internalChanging = false;
            }
        }

        private static void ForegroundChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var brush = (Brush)ea.NewValue;

                // Controls have been initialized
                if (@this.Day != null)
                {
                    @this.Day.Foreground = brush;
                    @this.Month.Foreground = brush;
                    @this.Year.Foreground = brush;
                    @this.Hour.Foreground = brush;
                    @this.Minute.Foreground = brush;
                    @this.Second.Foreground = brush;
                    @this.tb1.Foreground = brush;
                    @this.tb2.Foreground = brush;
                    @this.tb3.Foreground = brush;
                    @this.tb4.Foreground = brush;
                    // The Clock shape takes the same brush as its stroke, so it follows the text
                    // colour.
                    @this.Clock.Stroke = brush;
                }

                // Cached so SetStyle can apply it if this callback ran before InitializeComponent
                // created the child elements; the other appearance callbacks below cache their
                // values the same way.
                @this.foreground = brush;
            }
        }

        private static void SelectionBrushChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var brush = (Brush)ea.NewValue;

                // Controls have been initialized
                if (@this.Day != null)
                {
                    @this.Day.SelectionBrush = brush;
                    @this.Month.SelectionBrush = brush;
                    @this.Year.SelectionBrush = brush;
                    @this.Hour.SelectionBrush = brush;
                    @this.Minute.SelectionBrush = brush;
                    @this.Second.SelectionBrush = brush;
                }
                @this.selectionBrush = brush;
            }
        }

        private static void BorderBrushChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var brush = (Brush)ea.NewValue;

                // Controls have been initialized
                if (@this.DateTimeBorder != null)
                    @this.DateTimeBorder.BorderBrush = brush;

                @this.borderBrush = brush;
            }
        }

        private static void BorderThicknessChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var thickness = (Thickness)ea.NewValue;

                // Controls have been initialized
                if (@this.DateTimeBorder != null)
                    @this.DateTimeBorder.BorderThickness = thickness;

                @this.borderThickness = thickness;
            }
        }

        private static void DateTimeTextBoxStyleChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var style = (Style)ea.NewValue;

                // Controls have been initialized
                if (@this.Day != null)
                {
                    @this.Day.Style = style;
                    @this.Month.Style = style;
                    @this.Year.Style = style;
                    @this.Hour.Style = style;
                    @this.Minute.Style = style;
                    @this.Second.Style = style;
                }
            }
        }

        private static void ShowClockChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var show = (bool)ea.NewValue;

                if (@this.Clock != null)
                    @this.Clock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

                // Nullable so SetStyle can tell a property that was never set (null) from an
                // explicit false.
                @this.showClock = show;
            }
        }

        private static void TimeModeCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            var @this = source as BreDateTime;
            if (@this != null)
            {
                var timeMode = (bool)ea.NewValue;

                @this.TimePanel.Visibility = timeMode ? Visibility.Visible : Visibility.Collapsed;

                // Only the false case changes Value: the time part is dropped, so 14:35:20 becomes
                // 00:00:00 on the same day, and because internalChanging is false the zeros are
                // pushed into the Hour, Minute and Second boxes.
                if (!timeMode)
                {
                    @this.Value = new DateTime(@this.Value.Year, @this.Value.Month, @this.Value.Day);
                    // Cached only for false, so SetStyle sees a value here only after TimeMode has
                    // been turned off.
                    @this.timeMode = timeMode;
                }
            }
        }

        #endregion

        Brush foreground = null, selectionBrush = null, borderBrush = null;
        Thickness borderThickness = default(Thickness);

        bool? showClock = null, timeMode = null;

        /// <summary>
        /// InitializeComponent must run first, since SetStyle and InitBreDateTimeBoxControls both
        /// use the named child elements it creates.
        /// </summary>
        public BreDateTime()
        {
            this.InitializeComponent();
            this.SetStyle();
            // Fills the boxes with the current time, sets their limits, subscribes to their edits
            // and then builds Value from them.
            this.InitBreDateTimeBoxControls();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Ties the clock's box height to the text size, recomputed on every render pass; a
            // FontSize of 12 gives a height of 22.
            this.ClockViewBox.Height = this.FontSize +10;
        }

        /// <summary>
        /// Replays the values cached by the change callbacks onto the children; a null cache field
        /// means that property's callback has not run, so the child keeps its own setting.
        /// </summary>
        private void SetStyle()
        {
            if (foreground != null)
            {
                this.Day.Foreground = foreground;
                this.Month.Foreground = foreground;
                this.Year.Foreground = foreground;
                this.Hour.Foreground = foreground;
                this.Minute.Foreground = foreground;
                this.Second.Foreground = foreground;
                this.tb1.Foreground = foreground;
                this.tb2.Foreground = foreground;
                this.tb3.Foreground = foreground;
                this.tb4.Foreground = foreground;
                this.Clock.Stroke = foreground;
            }

            if (borderBrush != null)
                this.DateTimeBorder.BorderBrush = borderBrush;

            // Applied even when the callback never ran, in which case the field holds the all-zero
            // default Thickness.
            this.DateTimeBorder.BorderThickness = borderThickness;

			if (selectionBrush != null)
            {
                this.Day.SelectionBrush = selectionBrush;
                this.Month.SelectionBrush = selectionBrush;
                this.Year.SelectionBrush = selectionBrush;
                this.Hour.SelectionBrush = selectionBrush;
                this.Minute.SelectionBrush = selectionBrush;
                this.Second.SelectionBrush = selectionBrush;
            }

            if (showClock != null)
                this.Clock.Visibility = showClock.Value ? Visibility.Visible : Visibility.Collapsed;

            if (timeMode != null)
            {
                this.TimePanel.Visibility = timeMode.Value ? Visibility.Visible : Visibility.Collapsed;

                // Same truncation to midnight as in TimeModeCallback.
                if (!timeMode.Value)
                    this.Value = new DateTime(this.Value.Year, this.Value.Month, this.Value.Day);
            }

        }
        
        /// <summary>
        /// Year gets no limits here, so it keeps the text box defaults of 1 to 9999 and shows four
        /// digits.
        /// </summary>
        private void InitBreDateTimeBoxControls()
        {
            // Set DateTime.Now as value
            var now = DateTime.Now;
            this.Year.Value = now.Year;
            this.Year.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            this.Month.Value = now.Month;
            this.Month.MinValue = 1;
            this.Month.MaxValue = 12;
            this.Month.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            this.Day.Value = now.Day;
            this.Day.MinValue = 1;
            // Year and Month are filled first because Day's limit depends on them; Day.Value was
            // assigned while its limit was still the default 9999, and now.Day always fits the
            // real month length, so no reset happens.
            this.Day.MaxValue = DateTime.DaysInMonth(this.Year.Value, this.Month.Value);
            this.Day.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            this.Hour.Value = now.Hour;
            this.Hour.MinValue = 0;
            this.Hour.MaxValue = 23;
            this.Hour.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            this.Minute.Value = now.Minute;
            this.Minute.MinValue = 0;
            this.Minute.MaxValue = 59;
            this.Minute.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            this.Second.Value = now.Second;
            this.Second.MinValue = 0;
            this.Second.MaxValue = 59;
            this.Second.ValueChanged += new Action<BreDateTimeTextBox, int>(BreDateTimeTextBoxValueChanged);

            // Builds Value from the six boxes, which drops the sub-second part of now.
            this.SetDateTimeValue();
        }

        /// <summary>
        /// Runs for each value a box reports, including the Day reset raised from
        /// MaxValueChangedCallback, which re-enters this method from inside its own first step.
        /// </summary>
        private void BreDateTimeTextBoxValueChanged(BreDateTimeTextBox source, int newValue)
        {
            // Update Day maxValue based on Month and Year
            // Only Month and Year can change how long the month is. Lowering Day's maximum below
            // the current day resets Day to 1 through MaxValueChangedCallback.
            if (source != null && (source.Equals(this.Month) || source.Equals(this.Year)))
                this.Day.MaxValue = DateTime.DaysInMonth(this.Year.Value, this.Month.Value);

            // Day's limit must be updated before this: with Day at 31 and Month changed to 4, the
            // limit drops to 30, Day is reset to 1 and its nested call has already rebuilt Value,
            // whereas building from month 4 and day 31 would make the DateTime constructor throw.
            this.SetDateTimeValue();
        }

        private void SetDateTimeValue()
        {
            // Reset again after the assignment because a dependency property callback runs only
            // when the value changes; rebuilding an identical DateTime would otherwise leave the
            // flag set and make the next outside assignment skip the boxes.
            this.internalChanging = true;
            this.Value = new DateTime(this.Year.Value, this.Month.Value, this.Day.Value, this.Hour.Value, this.Minute.Value, this.Second.Value);
            this.internalChanging = false;
        }
    }
}
