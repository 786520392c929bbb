using QuanoRia.Royalty.Shared.ViewModels.Franchises;

namespace QuanoRia.Royalty.Shared.Extensions
{
    public static class UnitSalesExtensions
    {
        /// <summary>
        /// True when the day is incomplete: its net sales or its check count is empty or zero.
        /// </summary>
        public static bool ValidateEmptyDecimal(this UnitSalesViewModel sale)
        {
            return sale.NetSales.GetValueOrDefault() == 0 || sale.TotalChecks.GetValueOrDefault() == 0;
        }
    }
}
