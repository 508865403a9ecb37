/*
 * Holds one update package entry: its name, paths and file action.
 */
using System;

namespace SmartOrders.Domain
{
    public class PackageFile
    {
        public string Name { get; set; }
        public string AbsolutePath { get; set; }
        public string RelativePath { get; set; }
        public FileAction Action { get; set; }
    }
}
