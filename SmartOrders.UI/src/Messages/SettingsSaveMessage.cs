/*
 * Carries the same three settings objects as the open and update messages, fixed once the message
 * is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SmartOrders.Config;

namespace SmartOrders.UI.Messages
{
    /// <summary>
    /// This message notifies all ViewModels pages that settings values have been changed.
    /// </summary>
    internal class SettingsSaveMessage : ObservableObject
    {
        #region Constructors

        public SettingsSaveMessage(OrderSettings orderSettings, ChartingSettings chartingSettings, NewsSettings newsSettings)
        {
            OrderOptions = orderSettings;
            ChartingOptions = chartingSettings;
            NewsSettings = newsSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The orderSettings and chartingSettings parameters appear under the names OrderOptions
        /// and ChartingOptions, while the news settings keep the NewsSettings name.
        /// </summary>
        public OrderSettings OrderOptions { get; private set; }

        public ChartingSettings ChartingOptions { get; private set; }

        public NewsSettings NewsSettings { get; private set; }

        #endregion
    }
}
