using System;

namespace SmartOrders.MT4
{
    [Flags]
    public enum Meta4OrderCompareResults
    {
        Equal = 1,
        TypeChanged = 2,
        SLChanged = 4,
        TPChanged = 8,
        OpenPriceChanged = 16,
        ProfitChanged = 32,
        DifferentOrder = 64,
        OpenTimeChanged = 128,
        /// <summary>
        /// CommissionChanged is the single bit 256.
        /// </summary>
        CommissionChanged = 256,
        /// <summary>
        /// SwapChanged is 800 and shares bit 256 with CommissionChanged.
        /// </summary>
        SwapChanged = 512 | 256 | 32,
        //Execution logic related changes in order properties
        ImportantChange = 1 << 24,
        //Non-execution logic related changes in order properties
        UnimportantChange = 1 << 25,
    }
}
