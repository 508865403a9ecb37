/*
 * Code-behind for a control that picks a time range with two sliders whose values are TimeSpan
 * ticks. Minimum, Maximum, LowerValue, HigherValue and Frequency are TimeSpan dependency
 * properties with defaults of 0, 24 h, 8 h, 22 h and 1 h. Once the control is loaded, moving
 * either slider pushes the other so that the lower slider never passes the upper one. Keyboard
 * steps are one and five minutes in ticks, and HandleInteraction re-raises user interaction as the
 * bubbling SliderMoved routed event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup.Localizer;

namespace BelvaNex.Forex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for BreRangeSlider.xaml
    /// </summary>
    public partial class BreRangeSlider : UserControl
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(TimeSpan), typeof(BreRangeSlider), new UIPropertyMetadata(TimeSpan.FromMinutes(0)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(TimeSpan), typeof(BreRangeSlider), new UIPropertyMetadata(TimeSpan.FromHours(24)));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            nameof(LowerValue), typeof(TimeSpan), typeof(BreRangeSlider), new UIPropertyMetadata(TimeSpan.FromHours(8)));

        public static readonly DependencyProperty HigherValueProperty = DependencyProperty.Register(
           nameof(HigherValue), typeof(TimeSpan), typeof(BreRangeSlider), new UIPropertyMetadata(TimeSpan.FromHours(22)));

        public static readonly DependencyProperty FrequencyProperty = DependencyProperty.Register(
           nameof(Frequency), typeof(TimeSpan), typeof(BreRangeSlider), new UIPropertyMetadata(TimeSpan.FromHours(1)));

        public static readonly RoutedEvent SliderMovedEvent =
                         EventManager.RegisterRoutedEvent("SliderMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BreRangeSlider));

        public BreRangeSlider()
        {
            InitializeComponent();

            this.Loaded += RangeSlider_Loaded;
            SetSliderChanges();
        }

        public TimeSpan Minimum
        {
            get { return (TimeSpan)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public TimeSpan Maximum
        {
            get { return (TimeSpan)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public TimeSpan LowerValue
        {
            get { return (TimeSpan)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public TimeSpan HigherValue
        {
            get { return (TimeSpan)GetValue(HigherValueProperty); }
            set { SetValue(HigherValueProperty, value); }
        }

        public TimeSpan Frequency
        {
            get { return (TimeSpan)GetValue(FrequencyProperty); }
            set { SetValue(FrequencyProperty, value); }
        }

        private void RangeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // The clamping handlers are attached only on Loaded, so changes made to the sliders
            // before then are not kept in order.
            LowerSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(LowerSlider_ValueChanged);

            UpperSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(UpperSlider_ValueChanged);
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Dragging the lower slider past the upper one pulls the upper along: with upper at 10
            // h and lower moved to 12 h, upper becomes 12 h.
            UpperSlider.Value = Math.Max(UpperSlider.Value, LowerSlider.Value);
        }

        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The mirror rule: moving the upper slider below the lower one pushes the lower down
            // to match.
            LowerSlider.Value = Math.Min(UpperSlider.Value, LowerSlider.Value);
        }

        private void SetSliderChanges()
        {
            // The sliders work in ticks, so one minute is 600,000,000 and five minutes
            // 3,000,000,000.
            UpperSlider.SmallChange = LowerSlider.SmallChange = TimeSpan.FromMinutes(1).Ticks;
         UpperSlider.LargeChange = LowerSlider.LargeChange = TimeSpan.FromMinutes(5).Ticks;
        }

        public event RoutedEventHandler SliderMoved
        {
            add { AddHandler(SliderMovedEvent, value); }
            remove { RemoveHandler(SliderMovedEvent, value); }
        }

        void RasieSliderMovedEvent()
        {
            RaiseEvent(new RoutedEventArgs(BreRangeSlider.SliderMovedEvent));
           
           
            
        }

        /// <summary>
        /// Any interaction this handler receives is surfaced to listeners as SliderMoved.
        /// </summary>
        private void HandleInteraction(object sender, RoutedEventArgs e)
        {
            RasieSliderMovedEvent();
        }
    }
}
