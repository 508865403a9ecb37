namespace SmartOrders.Config
{
    /// <summary>
    /// Stores information about an instrument.
    /// </summary>
    public sealed class InstrumentSettings
    {
        /// <summary>
        /// Multiplier defaults to 1 and deposit to 0.01 when they are omitted.
        /// </summary>
        public InstrumentSettings(string name, InstrumentGroup instrumentGroup, string baseCurrency, int pipPosition, decimal commissionRate, int minimumQuantity, decimal minCommission, decimal minCommissionMaxVolume, DisplayDoMVolume displayVolume = DisplayDoMVolume.None, int multiplier = 1, decimal deposit = 0.01m)
        {
            Name = name;
            PipPosition = pipPosition;
            DisplayDoMVolume = displayVolume;
            InstrumentGroup = instrumentGroup;
            Multiplier = multiplier;
            Deposit = deposit;
            BaseCurrency = baseCurrency;
            CommissionRate = commissionRate;
            MinimumQuantity = minimumQuantity;
            MinCommission = minCommission;
            MinCommissionMaxVolume = minCommissionMaxVolume;
        }

        /// <summary>
        /// Gets the name of the instrument.
        /// </summary>
        public string Name { get; private set; }

        public string BaseCurrency { get; private set; }

        public int PipPosition { get; private set; }

        public int Multiplier { get; private set; }

        public decimal Deposit { get; private set; }

        /// <summary>
        /// Get commission rate.
        /// </summary>
        public decimal CommissionRate { get; private set; }

        /// <summary>
        /// Gets the minimum lot unit.
        /// </summary>
        public int MinimumQuantity { get; private set; }

        /// <summary>
        /// Gets the minimum commission.
        /// </summary>
        public decimal MinCommission { get; private set; }

        /// <summary>
        /// Gets the maximum allowed quantity for minimum commission.
        /// </summary>
        public decimal MinCommissionMaxVolume { get; private set; }
        /// <summary>
        /// This is the only settable property, so the volume display can change after construction.
        /// </summary>
        public DisplayDoMVolume DisplayDoMVolume { get; set; }
        public InstrumentGroup InstrumentGroup { get; private set; }
    }
}
