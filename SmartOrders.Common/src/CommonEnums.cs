/*
 * Holds the enumerations shared by the order, configuration, data and message code. Several
 * members carry Description, DataTemplateName or LongDescription attributes that supply display
 * text or template keys. Explicit numeric values fix the numbers behind members such as
 * MagicNumber, UpdateResult and WindowLocationID, and NewsChannelType is a bit-flag set.
 */
using System;
using System.ComponentModel;

namespace SmartOrders
{
    public enum SlTpUnit
    {
        /// <summary>
        /// Description supplies the display text. For Absolute it is "Ignore", so the label shown
        /// differs from the member name.
        /// </summary>
        [Description("Pips")]
        Pips = 0,
        [Description("PLN")]
        Pln = 1,
        [Description("Ignore")]
        Absolute = 2
    }

    /// <summary>
    /// Every member has an explicit value, so reordering the members does not change their numbers.
    /// </summary>
    public enum MagicNumber
    {
        OneCancelsTheOther = 938475520,
        CloseOnTime = 4464640,
        CloseOnEquity = 21823488,
        CloseOnProfit = 21610496,
        CloseOnLoss = 4538368,
        SmartOrders = 46628864
    }

    public enum AdvancedOrderType
    {
        None = 0,

        /// <summary>
        /// CloseOnTime, CloseOnEquity and CloseOnResult take 2, 3 and 4 implicitly after this 1;
        /// None is 0.
        /// </summary>
        [DataTemplateName("OcoTemplate")]
        [Description("OCO")]
        [LongDescription("Jedno anuluje drugie")]
        OneCancelsTheOther = 1,
        [DataTemplateName("CotTemplate")]
        [Description("COT")]
        [LongDescription("Zamknij na czas")]
        CloseOnTime,
        [DataTemplateName("CoaTemplate")]
        [Description("COE")]
        [LongDescription("Zamknij na equity")]
        CloseOnEquity,
        /// <summary>
        /// Shares "CoaTemplate" with CloseOnEquity, so both types resolve to the same template
        /// name.
        /// </summary>
        [DataTemplateName("CoaTemplate")]
        [Description("COR")]
        [LongDescription("Zamknij przy wyniku")]
        CloseOnResult
    }

    public enum CloseType
    {
        CloseAll,
        CloseAllForInstrument,
        DeleteAllPending,
        DeleteAllPendingForInstrument
    }

    public enum CrossType
    {
        XXXPLN,
        XXXYYY,
        XXXUSD,
        USDXXX
    }

    public enum PLUnit
    {
        [Description("PLN")]
        Pln,
        [Description("Pips per lot")]
        PipsPerLot,
        [Description("Pips per 0.1 lot")]
        PipsPerDeciLot
    }

    /// <summary>
    /// Numbering starts at 1, giving values 1 to 4, so default(HedgeClosePriority), which is 0,
    /// matches no member.
    /// </summary>
    public enum HedgeClosePriority
    {
        MostProfitableFirst=1,
        LeastProfitableFirst,
        OldestFirst,
        SmallestFirst
    }



    /// <summary>
    /// None is -1, so "no result" stays distinct from Success, which is 0.
    /// </summary>
    public enum UpdateResult
    {
        None = -1,
        Success = 0,
        Failed = 1,
        FilesInUse = 2
    }
}

namespace SmartOrders.Config
{
    public enum WindowLocationID
    {
        None = -1,
        UpperLeft = 11,
        UpperRight = 12,
        LowerLeft = 21,
        LowerRight = 22
    }

    public enum ChartingColor
    {
        Monochrome = 1,
        Color = 2
    }

    public enum DisplayDoMVolume
    {
        None,
        Thousand,
        Million,
        Lot
    }

    /// <summary>
    /// Forex is 1, so the following groups take 2 to 6. Each Description holds commission text
    /// rather than a short label.
    /// </summary>
    public enum InstrumentGroup
    {
        [Description("Dla par walutowych prowizja pobierana jest z góry zarówno za otwarcie jak i za zamknięcie transkacji.")]
        Forex = 1,
        [Description("Dla indeksów nie jest pobierana prowizja.")]
        Indices,
        [Description("Dla towarów nie jest pobierana prowizja")]
        Commodities,
        [Description("Dla akcji spółek amerykańkich prowizja liczona jest jako maksimum z 0.12% wartości zlecenia i 12 dolarów.\nPowyższa prowizja uwzględnia koszt otwarcia i zamknięcia transakcji (pobierany jednorazowo podczas otwarcia transakcji).")]
        EquitiesUS,
        [Description("Dla akcji spółek niemieckich prowizja liczona jest jako maksimum z 0.15% wartości zlecenia i 12 euro.\nPowyższa prowizja uwzględnia koszt otwarcia i zamknięcia transakcji (pobierany jednorazowo podczas otwarcia transakcji).")]
        EquitiesDE,
        [Description("Dla akcji spółek angielskich prowizja liczona jest jako maksimum z 0.15% wartości zlecenia i 9 funtów.\nPowyższa prowizja uwzględnia koszt otwarcia i zamknięcia transakcji (pobierany jednorazowo podczas otwarcia transakcji).")]
        EquitiesUK,
    }
}

namespace SmartOrders.Data
{
    /// <summary>
    /// Values are powers of two so channels combine with a bitwise OR. For example, MacroAnalysis |
    /// Training is 17, and None (0) means no channel.
    /// </summary>
    [Flags]
    public enum NewsChannelType
    {
        None = 0,
        MacroAnalysis = 1,
        TechnicalAnalysis = 2,
        EnglishLanguageAnalysis = 4,
        Promotion = 8,
        Training = 16,
        FenroVexNews = 32
    }

    /// <summary>
    /// Description holds the icon name for each kind; None has no description.
    /// </summary>
    public enum NotifyIcon
    {
        None = -1,
        [Description("accept")]
        Success = 0,
        [Description("remove")]
        Error = 1,
        [Description("warning")]
        Warning = 2,
        [Description("info")]
        Info = 3,
        [Description("buy")]
        Buy = 4,
        [Description("sell")]
        Sell = 5
    }

    public enum QueryResultKey
    {
        OrderExists,
        OrderDoesNotExists
    }
}

namespace SmartOrders.Enums
{
    public enum MessageReceiver
    {
        ViewModel,
        OrderManager,
        Window
    }

    public enum OrderCondition
    {
        GreaterEqual,
        LesserEqual
    }
}
