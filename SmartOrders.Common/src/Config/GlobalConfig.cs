/*
 * Immutable holders for configuration groups: charting colour and switch, depth-of-market
 * connection limits with a list of proxy endpoints, account number and demo flag, update and news
 * addresses, and a single proxy host and port. Each class copies its constructor arguments into
 * properties with private setters, so values are fixed once built. DoMSettings is the only one
 * that alters an argument, turning a null proxy list into an empty one. The classes share no state
 * and need no call order beyond construction.
 */
using System.Collections.Generic;
using SmartOrders.Data;

namespace SmartOrders.Config
{
    /// <summary>
    /// Stores information about charting settings.
    /// </summary>
    public class ChartingSettings
    {
        public ChartingColor ChartingColor { get; private set; }
        public bool Enabled { get; private set; }

        public ChartingSettings(ChartingColor chartingColor, bool enabled)
        {
            this.ChartingColor = chartingColor;
            this.Enabled = enabled;
        }
    }

    public class DoMSettings
    {
        public DoMSettings(
            int maxSubscribedInstrumentCount, 
            int reconnectStartQuantum, 
            int reconnectMaxDelay, 
            int contextMaxQueueSize, 
            List<ProxyConnectionSettings> proxyConnectionsSettings)
        {
            MaxSubscribedInstrumentCount = maxSubscribedInstrumentCount;
            ReconnectStartQuantum = reconnectStartQuantum;
            ReconnectMaxDelay = reconnectMaxDelay;
            ContextMaxQueueSize = contextMaxQueueSize;
            // Callers can enumerate ProxyConnectionsSettings without a null check. A null argument
            // yields a new empty list, while a non-null list is stored by reference, so later
            // changes to that list show up here.
            ProxyConnectionsSettings = proxyConnectionsSettings ?? new List<ProxyConnectionSettings>();
        }

        public int MaxSubscribedInstrumentCount { get; private set; }
        public int ReconnectStartQuantum { get; private set; }
        public int ReconnectMaxDelay { get; private set; }
        public int ContextMaxQueueSize { get; private set; }
        public List<ProxyConnectionSettings> ProxyConnectionsSettings { get; private set; }
    }

    public class AccountSettings
    {
        public AccountSettings(int accountNumber, bool isDemo)
        {
            AccountNumber = accountNumber;
            IsDemo = isDemo;
        }
        public int AccountNumber { get; private set; }
        public bool IsDemo { get; private set; }
    }

    public class LiveUpdateSettings
    {
        public LiveUpdateSettings(string updateInfoUri)
        {
            UpdateInfoUri = updateInfoUri;
        }

        public string UpdateInfoUri { get; private set; }
    }

    public class NewsSettings
    {
        public NewsSettings(string newsInfoUri, NewsChannelType channels)
        {
            NewsInfoUri = newsInfoUri;
            Channels = channels;
        }

        public string NewsInfoUri { get; private set; }
        public NewsChannelType Channels { get; private set; }
    }

    public class ProxyConnectionSettings
    {
        public ProxyConnectionSettings(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; private set; }
        public int Port { get; private set; }
    }
}
