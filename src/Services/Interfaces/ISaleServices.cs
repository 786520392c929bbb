/*
 * Declares the client contract for unit sales: sale reasons, current and historical sales for a
 * fiscal period, and saving edited sales rows. It extends IManager like the other service
 * interfaces.
 */
using QuanoRia.Royalty.Client.Services.Common;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Sales;
using System.Net.Http.Json;

namespace QuanoRia.Royalty.Client.Services.Interfaces
{
    public interface ISaleServices : IManager
    {
        Task<ServiceResponse<List<ReasonSalesViewModel>>> GetReasonSales();
        Task<ServiceResponse<List<UnitSalesViewModel>>> GetSalesByFiscalPeriod(GetSalesByFiscalPeriodRequest request);
        Task<ServiceResponse<List<UnitSalesViewModel>>> GetSalesHistoryByFiscalPeriod(GetSalesByFiscalPeriodRequest request);
        /// <summary>
        /// Submits a whole list of edited rows in one call and returns a single bool, not a result
        /// for each row.
        /// </summary>
        Task<ServiceResponse<bool>> ProcessUnitSalesEntry(List<UnitSalesViewModel> request);
        /// <summary>
        /// The three exports return void, so a caller cannot await them or see whether they
        /// succeeded.
        /// </summary>
        void ExporttoExcel(GetSalesByFiscalPeriodRequest request);
        void ExportBrandtoExcel(GetSalesBrandByFiscalPeriodRequest request);
        void ExportBrandSummarizedtoExcel(GetSalesBrandByFiscalPeriodRequest request);

    }
}
