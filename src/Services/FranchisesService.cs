/*
 * Client gateway to the franchise API. Each method passes its route, plus a request body where one
 * exists, to the CallAsync HttpClient extension and returns the ServiceResponse untouched, so
 * success checks and messages stay with the caller. The one exception is the users-per-store
 * export, which goes to the browser as a download URL through the JS runtime instead of
 * HttpClient.
 */
using Microsoft.JSInterop;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Client.Services
{
    public class FranchisesService : IFranchisesService
    {
        private readonly HttpClient _httpClient;
        private readonly IJSRuntime _jsRuntime;

        public FranchisesService(HttpClient httpClient, IJSRuntime jsRuntime)
        {
            _httpClient = httpClient;
            _jsRuntime = jsRuntime;
        }

        /// <summary>
        /// GetStores and GetBrandsStores take no filter; the Users page fetches both again every
        /// time it opens the store-access dialog.
        /// </summary>
        public Task<ServiceResponse<List<StoreViewModel>>> GetStores() => _httpClient.CallAsync<List<StoreViewModel>>(FranchisesEndPoints.GetStores);
        public Task<ServiceResponse<List<BrandViewModel>>> GetBrandsStores() => _httpClient.CallAsync<List<BrandViewModel>>(FranchisesEndPoints.GetBrandsStores);
        /// <summary>
        /// AuthService calls this while storing a new token, to save that user's brands.
        /// </summary>
        public Task<ServiceResponse<List<BrandViewModel>>> GetBrandsByUser(GetBrandsByUserRequest request) => _httpClient.CallAsync<List<BrandViewModel>>(FranchisesEndPoints.GetBrandsByUser, request);
        public Task<ServiceResponse<StoreViewModel>> GetStore(GetStoreRequest request) => _httpClient.CallAsync<StoreViewModel>(FranchisesEndPoints.GetStore, request);
        /// <summary>
        /// GetStoreByCode and GetStoreByUserCode share one request type and differ only in route.
        /// </summary>
        public Task<ServiceResponse<StoreViewModel>> GetStoreByCode(GetStoreByCodeRequest request) => _httpClient.CallAsync<StoreViewModel>(FranchisesEndPoints.GetStoreByCode, request);
        public Task<ServiceResponse<StoreViewModel>> GetStoreByUserCode(GetStoreByCodeRequest request) => _httpClient.CallAsync<StoreViewModel>(FranchisesEndPoints.GetStoreByUserCode, request);
        /// <summary>
        /// Sends no body, so no year is passed.
        /// </summary>
        public Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodByYear() => _httpClient.CallAsync<List<VwFiscalPeriodViewModel>>(FranchisesEndPoints.GetFiscalPeriodByYear);
        public Task<ServiceResponse<List<VwFiscalCalendarViewModel>>> GetFiscalCalendarByPeriodWeek(GetFiscalCalendarByPeriodWeekRequest request) => _httpClient.CallAsync<List<VwFiscalCalendarViewModel>>(FranchisesEndPoints.GetFiscalCalendarByPeriodWeek, request);
        public Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodStoreByYear(GetFiscalPeriodStoreByYearRequest request) => _httpClient.CallAsync<List<VwFiscalPeriodViewModel>>(FranchisesEndPoints.GetFiscalPeriodStoreByYear, request);
        /// <summary>
        /// Changes one user-store pair; ProcessStoresPermissions and ProcessUsersByStorePermissions
        /// below send whole access view models instead.
        /// </summary>
        public Task<ServiceResponse<bool>> UpdateStorePermission(StorePermissionRequest request) => _httpClient.CallAsync<bool>(FranchisesEndPoints.UpdateStorePermission, request);
        public Task<ServiceResponse<List<BillingFileViewModel>>> GetBillingFiles(BillingFileRequest request) => _httpClient.CallAsync<List<BillingFileViewModel>>(FranchisesEndPoints.GetBillingFiles, request);
        /// <summary>
        /// Names the file to delete and repeats its store and week in the body.
        /// </summary>
        public Task<ServiceResponse<bool>> DeleteBillingFile(DeleteBillingFileRequest request) => _httpClient.CallAsync<bool>(FranchisesEndPoints.DeleteBillingFile, request);
        public Task<ServiceResponse<BrandViewModel>> GetBrandByUserCode(GetBrandByCodeRequest request) => _httpClient.CallAsync<BrandViewModel>(FranchisesEndPoints.GetBrandByUserCode, request);
        public Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodBrandByYear(GetFiscalPeriodBrandByYearRequest request) => _httpClient.CallAsync<List<VwFiscalPeriodViewModel>>(FranchisesEndPoints.GetFiscalPeriodBrandByYear, request);
        /// <summary>
        /// Data holds the comment as the server sends it back after saving.
        /// </summary>
        public Task<ServiceResponse<CommentsBillingPeriodViewModel>> SaveComment(CommentsBillingPeriodViewModel request) => _httpClient.CallAsync<CommentsBillingPeriodViewModel>(FranchisesEndPoints.SaveComment, request);
        public Task<ServiceResponse<List<CommentsBillingPeriodViewModel>>> GetComments(CommentsBillingRequest request) => _httpClient.CallAsync<List<CommentsBillingPeriodViewModel>>(FranchisesEndPoints.GetComments, request);
        public Task<ServiceResponse<bool>> ProcessStoresPermissions(UserStoreAccessViewModel request) => _httpClient.CallAsync<bool>(FranchisesEndPoints.ProcessStoresPermissions, request);
        public Task<ServiceResponse<bool>> DeleteStoreUser(RemoveUserStoreRequest request) => _httpClient.CallAsync<bool>(FranchisesEndPoints.DeleteStoreUser, request);
        /// <summary>
        /// Filters by the request's nullable store or brand.
        /// </summary>
        public Task<ServiceResponse<List<UserViewModel>>> GetUsersByStoreBrand(GetUsersByStoreBrandRequest request) => _httpClient.CallAsync<List<UserViewModel>>(FranchisesEndPoints.GetUsersByStoreBrand, request);
        public Task<ServiceResponse<bool>> ProcessUsersByStorePermissions(StoreUsersAccessViewModel request) => _httpClient.CallAsync<bool>(FranchisesEndPoints.ProcessUsersByStorePermissions, request);
        /// <summary>
        /// Sends one adjustment and gets one back; SaveBatchAdjustment below sends a list and gets
        /// stores back instead.
        /// </summary>
        public Task<ServiceResponse<StoreAdjustmentViewModel>> SaveAdjustment(StoreAdjustmentViewModel request) => _httpClient.CallAsync<StoreAdjustmentViewModel>(FranchisesEndPoints.SaveAdjustment, request);
        public Task<ServiceResponse<List<StoreAdjustmentViewModel>>> GetAdjustments(GetStoreAdjustmentsRequest request) => _httpClient.CallAsync<List<StoreAdjustmentViewModel>>(FranchisesEndPoints.GetAdjustments, request);
        /// <summary>
        /// Data holds a single adjustment, not a list, even though the route name is plural.
        /// </summary>
        public Task<ServiceResponse<StoreAdjustmentViewModel>> GetActiveAdjustments(GetActiveStoreAdjustmentsRequest request) => _httpClient.CallAsync<StoreAdjustmentViewModel>(FranchisesEndPoints.GetActiveAdjustments, request);
        public Task<ServiceResponse<List<StoreViewModel>>> GetStoreSalesByUserBrandCode(GetBrandStoresSalesRequest request) => _httpClient.CallAsync<List<StoreViewModel>>(FranchisesEndPoints.GetStoreSalesByUserBrandCode, request);
        /// <summary>
        /// Every filter in the request is nullable, so one route serves any mix of status, active
        /// flag, store and fiscal week.
        /// </summary>
        public Task<ServiceResponse<List<StoreAdjustmentViewModel>>> GetStoresAdjustments(GetStoresAdjustmentsRequest request) => _httpClient.CallAsync<List<StoreAdjustmentViewModel>>(FranchisesEndPoints.GetStoresAdjustments, request);
        public Task<ServiceResponse<List<StoreViewModel>>> SaveBatchAdjustment(List<StoreAdjustmentViewModel> request) => _httpClient.CallAsync<List<StoreViewModel>>(FranchisesEndPoints.SaveBatchAdjustment, request);

        public void ExportUsersStoreExcel(string _brandCode)
        {
            // The brand code is URL-escaped and null becomes empty, so the brandCode parameter is
            // always present. The call is not awaited and returns nothing to the caller.
            _jsRuntime.Download($"{FranchisesEndPoints.ExportUsersStoreExcel}?brandCode={Uri.EscapeDataString(_brandCode ?? "")}");
        }
    }
}
