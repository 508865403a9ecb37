using System.Windows.Controls;

namespace SmartOrders.UI.Views.WindowsControls;

/// <summary>
/// Base of the numeric text boxes. They use nothing beyond TextBox itself.
/// </summary>
public class WatermarkTextBox : TextBox
{
}
