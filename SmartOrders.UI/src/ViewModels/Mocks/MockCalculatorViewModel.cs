/*
 * Exposes calculator values as plain auto-properties with no change notification, and fills them
 * with fixed values only when the base ViewModel reports design mode; otherwise every number stays
 * zero and every string stays null.
 */
namespace SmartOrders.UI.ViewModels.Mocks
{
    public class MockCalculatorViewModel : ViewModel
    {
        public MockCalculatorViewModel()
        {
            if (IsInDesignMode)
            {
                // The formatted strings below are literal text, not derived from StepPosition,
                // FractionPlaces or CommissionRate, so changing those numbers does not change the
                // strings.
                StepPosition    = -6;
                FractionPlaces  = 6;
                CommissionRate  = 0.00005M;
                FormattedCommission = "14.4 PLN";
                FormattedSpreadValue = "5.50 PLN";
                FormattedEffectiveSpread = "1.2";
                FormattedPointValue = "1.10 PLN";
                FormattedMarginRequired = "400.00 PLN";
                FormattedContractValue = "400 000.00 PLN";
                FormattedSwapLong = "123.00 PLN";
                FormattedSwapShort = "-158.00 PLN";
            }
        }

        public decimal  CommissionRate          { get; set; }
        public int      StepPosition            { get; set; }
        public int      FractionPlaces          { get; set; }
        public string   FormattedCommission     { get; set; }
        public string   FormattedSpreadValue    { get; set; }
        public string   FormattedEffectiveSpread{ get; set; }
        public string   FormattedPointValue     { get; set; }
        public string   FormattedMarginRequired { get; set; }
        public string   FormattedContractValue  { get; set; }
        public string   FormattedSwapLong       { get; set; }
        public string   FormattedSwapShort      { get; set; }
     }
}
