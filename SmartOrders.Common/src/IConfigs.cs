/*
 * Declares configuration objects that carry a Version and can Reload, and the main configuration
 * that adds a customer id, DoM, instrument, live-update and news settings, plus Save.
 */
using SmartOrders.Config;
using System;
using System.Collections.Generic;

namespace SmartOrders
{
    public interface IConfig
    {
        int Version { get; }

        void Reload();
    }

    public interface ISOConfig : IConfig
    {
        /// <summary>
        /// Nullable, so a missing customer id can be represented.
        /// </summary>
        Guid? CustomerGuid
        {
            get;
            set;
        }

        DoMSettings DoMSettings
        {
            get;
        }
        Dictionary<string, InstrumentSettings> InstrumentsSettings
        {
            get;
        }
        LiveUpdateSettings LiveUpdateSettings
        {
            get;
        }
        NewsSettings NewsSettings
        {
            get;
            set;
        }

        void Save();
    }
}
