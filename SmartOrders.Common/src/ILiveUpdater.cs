/*
 * Declares the updater: BeginUpdate takes a WPF Dispatcher, and Update takes a file-update
 * callback and a package directory and returns an UpdateResult.
 */
using System;
using System.Windows.Threading;

namespace SmartOrders
{
    public interface ILiveUpdater
    {
        void BeginUpdate(Dispatcher dispatcher);
        UpdateResult Update(Func<string, UpdateResult> updateFiles, string updatePackageDirectory);
    }
}
