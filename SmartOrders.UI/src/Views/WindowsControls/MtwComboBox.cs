/*
 * Combo box subclass that declares two attached properties, popup placement and popup animation,
 * with their static accessors. The class itself reads neither value, so they take effect only
 * where a template or style uses them on its popup. Defaults are Bottom placement and Slide
 * animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SmartOrders.UI.Views.WindowsControls
{
    public class MtwComboBox : ComboBox
    {
        /// <summary>
        /// Because the accessors are named SetPopupPlacement and GetPopupPlacement, XAML can set
        /// this as MtwComboBox.PopupPlacement on any element, not only on this combo box.
        /// </summary>
        public static readonly DependencyProperty PopupPlacement =
            DependencyProperty.RegisterAttached("PopupPlacement", typeof(PlacementMode), typeof(MtwComboBox), new PropertyMetadata(PlacementMode.Bottom));
        public static readonly DependencyProperty PopupAnimationType =
            DependencyProperty.RegisterAttached("PopupAnimationType", typeof(PopupAnimation), typeof(MtwComboBox), new PropertyMetadata(PopupAnimation.Slide));

        public static void SetPopupPlacement(DependencyObject obj, PlacementMode value)
        {
            obj.SetValue(PopupPlacement, value);
        }
        public static PlacementMode GetPopupPlacement(DependencyObject obj)
        {
            return (PlacementMode)obj.GetValue(PopupPlacement);
        }
        public static void SetPopupAnimationType(DependencyObject obj, PopupAnimation value)
        {
            obj.SetValue(PopupAnimationType, value);
        }
        public static PopupAnimation GetPopupAnimationType(DependencyObject obj)
        {
            return (PopupAnimation)obj.GetValue(PopupAnimationType);
        }
    }
}
