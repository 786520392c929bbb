/*
 * Names every server route the client calls, grouped into authentication, franchises and stores,
 * and sales. The services pass these strings to an HttpClient whose base address is the host's, so
 * each route resolves under the app's own origin. The Excel export routes are not fetched; they
 * get a query string appended and are handed to a browser download instead.
 */
namespace QuanoRia.Royalty.Shared.Constants.Routes
{
    /// <summary>
    /// API routes, relative to the host's base address.
    /// </summary>
    public static class AuthEndPoints
    {
        /// <summary>
        /// Routes have no leading slash. Against a base address ending in /app/, "api/auth/X"
        /// resolves to /app/api/auth/X, while "/api/auth/X" would drop the /app part.
        /// </summary>
        public const string AuthenticationState = "api/auth/AuthenticationState";
        public const string WorldManagerAuthUrl = "api/auth/WorldManagerAuthUrl";
        /// <summary>
        /// WorldManagerToken, LoginAs and AzureAdToken each answer with a JWT string, which
        /// AuthService stores in local storage together with that user's brands.
        /// </summary>
        public const string WorldManagerToken = "api/auth/WorldManagerToken";
        public const string LoginAs = "api/auth/LoginAs";
        public const string AzureAdAuthConfig = "api/auth/AzureAdAuthConfig";
        public const string AzureAdToken = "api/auth/AzureAdToken";
        public const string UserData = "api/auth/UserData";
        public const string RegisterUser = "api/auth/RegisterUser";
        public const string GetUsers = "api/auth/GetUsers";
    }

    /// <summary>
    /// Covers stores, brands, fiscal calendars, billing files, comments, store permissions and
    /// adjustments; FranchisesService maps most of these to a method of the same name.
    /// </summary>
    public static class FranchisesEndPoints
    {
        public const string GetStores = "api/franchises/GetStores";
        public const string GetBrandsStores = "api/franchises/GetBrandsStores";
        public const string GetBrandsByUser = "api/franchises/GetBrandsByUser";
        public const string GetStore = "api/franchises/GetStore";
        public const string GetStoreByCode = "api/franchises/GetStoreByCode";
        public const string GetStoreByUserCode = "api/franchises/GetStoreByUserCode";
        public const string GetFiscalPeriodByYear = "api/franchises/GetFiscalPeriodByYear";
        public const string GetFiscalCalendarByPeriodWeek = "api/franchises/GetFiscalCalendarByPeriodWeek";
        public const string GetFiscalPeriodStoreByYear = "api/franchises/GetFiscalPeriodStoreByYear";
        public const string UpdateStorePermission = "api/franchises/UpdateStorePermission";
        public const string GetBillingFiles = "api/franchises/GetBillingFiles";
        public const string DeleteBillingFile = "api/franchises/DeleteBillingFile";
        public const string GetBrandByUserCode = "api/franchises/GetBrandByUserCode";
        public const string GetFiscalPeriodBrandByYear = "api/franchises/GetFiscalPeriodBrandByYear";
        public const string SaveComment = "api/franchises/SaveComment";
        public const string GetComments = "api/franchises/GetComments";
        public const string ProcessStoresPermissions = "api/franchises/ProcessStoresPermissions";
        public const string DeleteStoreUser = "api/franchises/DeleteStoreUser";
        public const string GetUsersByStoreBrand = "api/franchises/GetUsersByStoreBrand";
        public const string ProcessUsersByStorePermissions = "api/franchises/ProcessUsersByStorePermissions";
        public const string SaveAdjustment = "api/franchises/SaveAdjustment";
        public const string GetAdjustments = "api/franchises/GetAdjustments";
        public const string GetActiveAdjustments = "api/franchises/GetActiveAdjustments";
        public const string GetStoreSalesByUserBrandCode = "api/franchises/GetStoreSalesByUserBrandCode";
        public const string GetStoresAdjustments = "api/franchises/GetStoresAdjustments";
        /// <summary>
        /// Reached through a browser download rather than HttpClient, with the brand code added as
        /// a brandCode query parameter.
        /// </summary>
        public const string ExportUsersStoreExcel = "api/franchises/ExportUsersStoreExcel";
        public const string SaveBatchAdjustment = "api/franchises/SaveBatchAdjustment";
        public const string UploadBillingFile = "api/franchises/UploadBillingFile";
        public const string UploadAdjustFile = "api/franchises/UploadAdjustFile";
        public const string DownloadFile = "api/franchises/DownloadFile";
        public const string DownloadAdjustFile = "api/franchises/DownloadFile";
    }

    /// <summary>
    /// Back SaleServices. The three Export routes are downloads that take a store or brand code,
    /// year, period and week as query parameters.
    /// </summary>
    public static class SalesEndPoints
    {
        public const string GetReasonSales = "api/sales/GetReasonSales";
        public const string GetSalesByFiscalPeriod = "api/sales/GetSalesByFiscalPeriod";
        public const string GetSalesHistoryByFiscalPeriod = "api/sales/GetSalesHistoryByFiscalPeriod";
        public const string ProcessUnitSalesEntry = "api/sales/ProcessUnitSalesEntry";
        public const string ExportToExcel = "api/sales/ExportToExcel";
        public const string ExportBrandToExcel = "api/sales/ExportBrandToExcel";
        public const string ExportBrandSummarizedToExcel = "api/sales/ExportBrandSummarizedToExcel";
    }
}
