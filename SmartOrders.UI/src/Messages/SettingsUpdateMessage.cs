/*
 * Carries order, charting and news settings like the save message, but is public, so code outside
 * this assembly can use it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SmartOrders.Config;

namespace SmartOrders.UI.Messages
{
    public class SettingsUpdateMessage : ObservableObject
    {
        #region Constructors

        public SettingsUpdateMessage(OrderSettings orderSettings, ChartingSettings chartingSettings, NewsSettings newsSettings)
        {
            OrderOptions = orderSettings;
            ChartingOptions = chartingSettings;
            NewsSettings = newsSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Private setters keep all three settings fixed after construction.
        /// </summary>
        public OrderSettings OrderOptions { get; private set; }

        public ChartingSettings ChartingOptions { get; private set; }

        public NewsSettings NewsSettings { get; private set; }

        #endregion
    }
}
