/*
 * IgnoreException adds a continuation that runs only when the task faults and reads its exception,
 * so the exception counts as observed.
 */
using System.Threading.Tasks;
using NLog;

namespace SmartOrders.Domain {
    public static class TaskExtensions {
        public static Task IgnoreException(this Task task) {
            return task.ContinueWith(t => { var ignored = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static void Ignore(this Task task) {
        }
    }
}
