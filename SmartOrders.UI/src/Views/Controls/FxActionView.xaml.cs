/*
 * Displays an action name and a price, splitting the price string into head, center and tail text
 * blocks around the pip digits. A FormattedPrice change calls SetPrice, which checks with
 * IsPipPositionCorrect that PipPosition fits the string. It then picks SetDecimalPrice or
 * SetIntegerPrice depending on whether a '.' is present; a failed check puts the whole string into
 * the head block. PipPosition has no change callback, so changing it alone does not re-split the
 * current price; it takes effect at the next FormattedPrice change.
 */
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartOrders.UI.Views.Controls
{
    public partial class FxActionView
    {
        /// <summary>
        /// Both string properties default to empty; their callbacks write straight into the named
        /// text blocks.
        /// </summary>
        public static readonly DependencyProperty ActionNameProperty = DependencyProperty.Register("ActionName", typeof(string), typeof(FxActionView), new PropertyMetadata(string.Empty, ActionNameChanged));
        public static readonly DependencyProperty FormattedPriceProperty = DependencyProperty.Register("FormattedPrice", typeof(string), typeof(FxActionView), new PropertyMetadata(string.Empty, FormattedPriceChanged));
        /// <summary>
        /// Registered without metadata, so it defaults to 0 and has no change callback.
        /// </summary>
        public static readonly DependencyProperty PipPositionProperty = DependencyProperty.Register("PipPosition", typeof(int), typeof(FxActionView));

        public FxActionView()
        {
            InitializeComponent();
        }

        #region public properties

        /// <summary>
        /// Gets or sets a value indicating the price pip position in the instrument code.
        /// </summary>
        /// <remarks>The value is helpful to determine the boundaries of the price pip and sub-pip part.</remarks>
        public int PipPosition
        {
            get => (int)GetValue(PipPositionProperty);
            set => SetValue(PipPositionProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the formatted price string.
        /// </summary>
        public string FormattedPrice
        {
            get => (string)GetValue(FormattedPriceProperty);
            set => SetValue(FormattedPriceProperty, value);
        }

        public string ActionName
        {
            get => (string)GetValue(ActionNameProperty);
            set => SetValue(ActionNameProperty, value);
        }

        private static void ActionNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            if ((source is FxActionView fv) == false) return;
            fv.actionNameTextBlock.Text = ea.NewValue.ToString();
        }
        private static void FormattedPriceChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            if ((source is FxActionView dpV) == false) return;
            // A null NewValue reaches SetPrice as null and clears all three blocks.
            dpV.SetPrice(ea.NewValue?.ToString());
        }

        #endregion
        #region private methods

        private void SetPrice(string formattedPrice)
        {
            if (!string.IsNullOrEmpty(formattedPrice))
            {
                if (IsPipPositionCorrect(formattedPrice))
                {
                    int decimalPointPosition = formattedPrice.IndexOf(".");
                    if (decimalPointPosition != -1)
                    {
                        SetDecimalPrice(formattedPrice, decimalPointPosition);
                    }
                    else
                    {
                        SetIntegerPrice(formattedPrice);
                    }
                }
                else
                {
                    // A price whose pip position does not fit is shown whole in the head block.
                    priceHeadTextBlock.Text = formattedPrice;
                    priceCenterTextBlock.Text = string.Empty;
                    priceTailTextBlock.Text = string.Empty;
                }
            }
            else
            {
                priceHeadTextBlock.Text = string.Empty;
                priceCenterTextBlock.Text = string.Empty;
                priceTailTextBlock.Text = string.Empty;
            }
        }

        private void SetIntegerPrice(string formattedPrice)
        {
            // The two center digits end PipPosition characters before the end; e.g. "12345" with
            // PipPosition 1 gives start 2 and end 3, so head "12", center "34", tail "5".
            int pipStartPosition = formattedPrice.Length - PipPosition - 2;
            int pipEndPosition = formattedPrice.Length - PipPosition - 1;

            priceHeadTextBlock.Text = formattedPrice.Substring(0, pipStartPosition);
            priceCenterTextBlock.Text = formattedPrice.Substring(pipStartPosition, pipEndPosition - pipStartPosition + 1);
            priceTailTextBlock.Text = formattedPrice.Substring(pipEndPosition + 1);
        }

        private void SetDecimalPrice(string formattedPrice, int pointPosition)
        {
            int pipStartPosition = 0;
            int pipEndPosition = 0;

            // A negative PipPosition counts digits after the point: "1.23456" with -2 gives start
            // 2 and end 3, so head "1.", center "23", tail "456". A non-negative value counts
            // digits before the point, one further left to step over the point. The center spans
            // two characters, or three after the adjustments below.
            if (PipPosition < 0)
            {
                // central digit has negative PipPosition
                pipStartPosition = pointPosition - (PipPosition + 1);
                pipEndPosition = pointPosition - (PipPosition);
            }
            else
            {
                // take in consideration the point char in the string
                pipStartPosition = pointPosition - (PipPosition + 2);
                pipEndPosition = pointPosition - (PipPosition + 1);
            }

            // there should be a head and center part ALWAYS (negative PipPosition)
            if (pipStartPosition == pointPosition && pointPosition > 0)
                pipStartPosition--;
            // If the center would end on the point or the digit before it, it grows by one to take
            // in the point, provided a character follows the point; e.g. "123.45" with PipPosition
            // 0 gives end 2 then 3, so head "1", center "23.", tail "45".
            if ((pipEndPosition == pointPosition || pipEndPosition == (pointPosition - 1)) && pointPosition < (formattedPrice.Length-1))
                pipEndPosition++;

            //set that part of string 
            priceHeadTextBlock.Text = formattedPrice.Substring(0, pipStartPosition);
            priceCenterTextBlock.Text = formattedPrice.Substring(pipStartPosition, pipEndPosition - pipStartPosition + 1);

            // The tail is empty when the center reaches the end of the string.
            if (pipEndPosition + 1 < formattedPrice.Length)
            {
                priceTailTextBlock.Text = formattedPrice.Substring(pipEndPosition + 1);
            }
            else
            {
                priceTailTextBlock.Text = string.Empty;
            }
        }


        private bool IsPipPositionCorrect(string formattedPrice)
        {
            int pointPosition = formattedPrice.IndexOf(".");
            if (pointPosition != -1)
            {
                // With a point, the start index pointPosition-(PipPosition+1) must be above 0 and
                // pointPosition-PipPosition must lie inside the string; e.g. "1.23456" accepts
                // PipPosition -1 to -5 but rejects 0 and -6.
                if (((pointPosition - (PipPosition + 1)) > 0) &&              //spread position must be less to leav place for stroke and tail and 
                    ((pointPosition - PipPosition) < formattedPrice.Length))// stroke given as negative must be aviable in string
                {
                    return true;
                }
            }
            else
            {
                // Without a point, PipPosition must be non-negative and leave at least two
                // characters, so "12345" accepts 0 to 3.
                if (PipPosition >= 0 && ((formattedPrice.Length - PipPosition) >= 2))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

    }
}
