/*
 * Client calls to the sales API: reason codes, unit sales for a store's fiscal week and their
 * history, and saving entries, each returning the server's ServiceResponse as is. The three Excel
 * exports build a route with query parameters and hand it to a browser download through the JS
 * runtime instead of HttpClient.
 */
using Microsoft.JSInterop;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Sales;

namespace QuanoRia.Royalty.Client.Services
{
    public class SaleServices : ISaleServices
    {
        private readonly HttpClient _httpClient;
        private readonly IJSRuntime _jsRuntime;

        public SaleServices(HttpClient httpClient, IJSRuntime jsRuntime)
        {
            _httpClient = httpClient;
            _jsRuntime = jsRuntime;
        }

        public Task<ServiceResponse<List<ReasonSalesViewModel>>> GetReasonSales() => _httpClient.CallAsync<List<ReasonSalesViewModel>>(SalesEndPoints.GetReasonSales);
        public Task<ServiceResponse<List<UnitSalesViewModel>>> GetSalesByFiscalPeriod(GetSalesByFiscalPeriodRequest request) => _httpClient.CallAsync<List<UnitSalesViewModel>>(SalesEndPoints.GetSalesByFiscalPeriod, request);
        public Task<ServiceResponse<List<UnitSalesViewModel>>> GetSalesHistoryByFiscalPeriod(GetSalesByFiscalPeriodRequest request) => _httpClient.CallAsync<List<UnitSalesViewModel>>(SalesEndPoints.GetSalesHistoryByFiscalPeriod, request);
        /// <summary>
        /// Sends the whole list of entries in one call; Data only says whether the server processed
        /// them.
        /// </summary>
        public Task<ServiceResponse<bool>> ProcessUnitSalesEntry(List<UnitSalesViewModel> request) => _httpClient.CallAsync<bool>(SalesEndPoints.ProcessUnitSalesEntry, request);

        public void ExporttoExcel(GetSalesByFiscalPeriodRequest request)
        {
            // Only ints go into this query string, so no escaping is needed, unlike the brand
            // exports below.
            _jsRuntime.Download($"{SalesEndPoints.ExportToExcel}?store={request.store}&year={request.year}&period={request.period}&week={request.week}");
        }

        public void ExportBrandtoExcel(GetSalesBrandByFiscalPeriodRequest request)
        {
            // brandcode is escaped so that a code containing & or spaces stays one parameter; null
            // is sent as empty.
            _jsRuntime.Download($"{SalesEndPoints.ExportBrandToExcel}?brandcode={Uri.EscapeDataString(request.brandcode ?? "")}&year={request.year}&period={request.period}&week={request.week}");
        }

        public void ExportBrandSummarizedtoExcel(GetSalesBrandByFiscalPeriodRequest request)
        {
            // Uses the same query as the brand export; only the route differs.
            _jsRuntime.Download($"{SalesEndPoints.ExportBrandSummarizedToExcel}?brandcode={Uri.EscapeDataString(request.brandcode ?? "")}&year={request.year}&period={request.period}&week={request.week}");
        }
    }
}
