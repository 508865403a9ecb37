namespace SmartOrders.UI.Views.WindowsControls
{
    /// <summary>
    /// One entry of the close button's list: the label shown and the close type it runs.
    /// </summary>
    public class CloseItem
    {
        public string Name { get; set; }

        public CloseType Type { get; set; }
    }
}
