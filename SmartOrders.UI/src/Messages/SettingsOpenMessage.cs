/*
 * Carries the order, charting and news settings together, each fixed at construction; the first
 * two are exposed as OrderOptions and ChartingOptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SmartOrders.Config;

namespace SmartOrders.UI.Messages
{
    /// <summary>
    /// Internal, so only code in this assembly can send or receive it.
    /// </summary>
    internal class SettingsOpenMessage : ObservableObject
    {
        #region Constructors

        public SettingsOpenMessage(OrderSettings orderSettings, ChartingSettings chartingSettings, NewsSettings newsSettings)
        {
            OrderOptions = orderSettings;
            ChartingOptions = chartingSettings;
            NewsSettings = newsSettings;
        }

        #endregion

        #region Properties

        public OrderSettings OrderOptions { get; private set; }

        public ChartingSettings ChartingOptions { get; private set; }

        public NewsSettings NewsSettings { get; private set; }

        #endregion
    }
}
