/*
 * Update is given a callback that applies a package path, plus a package directory.
 */
using System;
using SmartOrders.SmartUpdate.Model;

namespace SmartOrders.SmartUpdate.Services
{
    public interface ILiveUpdater
    {
        void ReloadConfig();
        UpdateResult Update(Func<string, UpdateResult> updateFiles, string updatePackageDirectory);
    }
}
