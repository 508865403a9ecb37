/*
 * Defines a Button for a window title bar with two brush dependency properties, MouseOverColor
 * (default gray) and PressedColor (default dark gray), which styles or templates can use for hover
 * and press states.
 */
#pragma warning disable 1591

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelvaNex.Forex.Windows.Controls
{
	class TitleBarButton : Button
	{
		/// <summary>
		/// The shared Brushes.Gray instance is the default for every button until a value is set.
		/// </summary>
		public static readonly DependencyProperty MouseOverColorProperty =
			DependencyProperty.Register(nameof(MouseOverColor), typeof(Brush), typeof(TitleBarButton), new(Brushes.Gray));

		public static readonly DependencyProperty PressedColorProperty =
			DependencyProperty.Register(nameof(PressedColor), typeof(Brush), typeof(TitleBarButton), new(Brushes.DarkGray));

		public Brush MouseOverColor { get => (Brush)GetValue(MouseOverColorProperty); set => SetValue(MouseOverColorProperty, value); }

		public Brush PressedColor { get => (Brush)GetValue(PressedColorProperty); set => SetValue(PressedColorProperty, value); }

	}
}
