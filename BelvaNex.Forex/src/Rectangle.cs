namespace BelvaNex.Forex
{
    /// <summary>
    /// Integer rectangle in window pixels.
    /// </summary>
    public struct Rectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
