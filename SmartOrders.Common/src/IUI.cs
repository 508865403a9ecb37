/*
 * Declares the UI root that exposes notifications and charting. It is initialised with the same
 * managers as ICharting.Initialize, minus the IUI itself.
 */
using SmartOrders.Config;
using System.Windows.Forms;

namespace SmartOrders
{
    public interface IUI
    {
        INotificationManager Notifications { get; }
        ICharting Charting { get; }

        void Initialize(IWindowManager windowManager, IWindowConfig mt4Config, IInstrumentInfoProvider instrumentProvider, IChartUpdateProvider chartProvider, IOrdersProvider ordersProvider, ICommandManager commandManager, ISOConfig soConfig);
    }
}
