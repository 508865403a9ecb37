/*
 * A button whose own context menu drops below it and lists close options. ItemsSource is forwarded
 * to that menu, and two events report either a plain click or the chosen CloseItem.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SmartOrders.UI.Views.WindowsControls
{
    /// <summary>
    /// Split close button. A click runs the default close (DefaultCloseCommand); the context menu
    /// lists ItemsSource (CloseItem, shown by Name), and picking one sets SelectedItem and raises
    /// CloseItemCommand.
    /// </summary>
    public class CloseOrderButton : Button
    {
        /// <summary>
        /// The change callback pushes every new collection, including null, straight into the
        /// context menu.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(CloseOrderButton), new PropertyMetadata(null, ItemsSourceChanged));

        public event CloseTypeCommandEventHandler CloseItemCommand;
        public event RoutedEventHandler DefaultCloseCommand;

        public CloseOrderButton()
        {
            // DisplayMemberPath shows each item's Name; the menu is created once and kept.
            ContextMenu = new ContextMenu { DisplayMemberPath = "Name" };
            // One handler on the menu catches Click as it bubbles from every generated MenuItem,
            // so items added later need no wiring.
            ContextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(MenuItemClick));
            ContextMenuService.SetPlacement(this, PlacementMode.Bottom);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public CloseItem SelectedItem { get; private set; }

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CloseOrderButton)d).ContextMenu.ItemsSource = (IEnumerable)e.NewValue;
        }

        protected override void OnClick()
        {
            base.OnClick();
            // base.OnClick raises the routed Click first; DefaultCloseCommand then gets fresh
            // Click args with this button as the source.
            DefaultCloseCommand?.Invoke(this, new RoutedEventArgs(ClickEvent, this));
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            // Clicks whose source has no CloseItem DataContext are ignored and leave SelectedItem
            // unchanged.
            if ((e.OriginalSource as FrameworkElement)?.DataContext is CloseItem item)
            {
                SelectedItem = item;
                CloseItemCommand?.Invoke(this, new CloseTypeEventArgs(item.Type));
            }
        }
    }
}
