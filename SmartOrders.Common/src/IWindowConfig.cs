/*
 * Declares window configuration: lists of window positions keyed by string, plus order and
 * charting settings, on top of IConfig's Version and Reload.
 */
using System.Collections.Generic;
using System.Windows;

namespace SmartOrders
{
    /// <summary>
    /// Interface for window config.
    /// </summary>
    public interface IWindowConfig : IConfig
    {
        Dictionary<string, List<Point>> WindowPositions { get; set; }
        Config.OrderSettings OrderSettings { get; set; }
        Config.ChartingSettings ChartingSettings { get; set; }
    }
}
