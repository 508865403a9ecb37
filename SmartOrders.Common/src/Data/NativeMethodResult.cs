/*
 * Integer return codes from native calls, grouped by operation. Values repeat across groups and
 * every Ok code is zero, so a code must be read against the call that returned it.
 */
namespace SmartOrders.Data
{
    public class NativeMethodResult
    {
        public const int NotInitializedError = -128;
        public const int ParamError = -64;

        public const int UnsubOk = 0;

        public const int NotifyOk = UnsubOk;

        public const int DoMError = -1;
        public const int DoMOk = 0;
        public const int DoMNotRefreshed = 1;

        public const int InitWrongPlatform = -2;
        public const int InitError = -1;
        public const int InitOk = 0;
    }
}
