/*
 * Turns an order condition into a small drawn symbol: greater-or-equal and lesser-or-equal each
 * get a fresh copy of a Path resource from a style dictionary loaded once, while any other
 * condition, and any failure, gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Shapes;
using NLog;
using SmartOrders.Enums;

namespace SmartOrders.UI.Converters
{
    public class OrderConditionToPathConverter : IValueConverter
    {
        #region Constructors

        public OrderConditionToPathConverter()
        {

        }

        /// <summary>
        /// Runs once before first use, so all instances share one dictionary; if the resource
        /// address cannot be loaded, the type fails to initialize.
        /// </summary>
        static OrderConditionToPathConverter()
        {
            resources = new ResourceDictionary();
            resources.Source = new Uri("/SmartOrders.UI;component/Styles/MtwStyles.xaml", UriKind.Relative);
        }
        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                OrderCondition condition = (OrderCondition)value;
                switch (condition)
                {
                    case OrderCondition.GreaterEqual:
                        // A missing key or a non-Path resource gives null here, which ClonePath
                        // then dereferences, so the catch below logs it and returns null.
                        return ClonePath(resources["GreaterEqualPath"] as Path);

                    case OrderCondition.LesserEqual:
                        return ClonePath(resources["LesserEqualPath"] as Path);

                    default:
                        return null;
                }
            }
            catch(Exception ex)
            {
                log.Debug(ex.Message);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion

        #region Private methods

        private static Path ClonePath(Path resourcePath)
        {
            // A WPF element can have only one parent, so the shared resource is never returned
            // itself. Only stroke, size, pixel snapping and geometry are copied, so settings such
            // as Fill or Margin are not carried over.
            Path clonePath = new Path();
            clonePath.Stroke = resourcePath.Stroke;
            clonePath.StrokeThickness = resourcePath.StrokeThickness;
            clonePath.Height = resourcePath.Height;
            clonePath.Width = resourcePath.Width;
            clonePath.SnapsToDevicePixels = resourcePath.SnapsToDevicePixels;

            clonePath.Data = resourcePath.Data.Clone();

            return clonePath;
        }
        #endregion

        #region Private members
        static readonly ResourceDictionary resources;

        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
