/*
 * Declares the asynchronous client contract for franchise data: stores, brands, fiscal periods and
 * calendars, billing files, billing comments, user–store permissions and store adjustments. Every
 * operation except the Excel export returns a Task of ServiceResponse, so callers await the call
 * and read the wrapped value. It extends IManager, so any implementation must also meet that
 * contract. The members share no declared state and no call order.
 */
using Blazored.LocalStorage;
using QuanoRia.Royalty.Client.Services.Common;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Extensions;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.Responses;
using QuanoRia.Royalty.Shared.ViewModels;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;
using System.Net.Http.Json;

namespace QuanoRia.Royalty.Client.Services.Interfaces
{
    /// <summary>
    /// Read operations and write operations share this one interface, and writes return either a
    /// bool or the saved view model inside ServiceResponse.
    /// </summary>
    public interface IFranchisesService : IManager
    {
        Task<ServiceResponse<List<StoreViewModel>>> GetStores();
        Task<ServiceResponse<List<BrandViewModel>>> GetBrandsStores();
        Task<ServiceResponse<List<BrandViewModel>>> GetBrandsByUser(GetBrandsByUserRequest request);
        Task<ServiceResponse<StoreViewModel>> GetStore(GetStoreRequest request);
        Task<ServiceResponse<StoreViewModel>> GetStoreByCode(GetStoreByCodeRequest request);
        /// <summary>
        /// Takes the same GetStoreByCodeRequest type as GetStoreByCode, so the two differ only in
        /// the operation called, not in the input shape.
        /// </summary>
        Task<ServiceResponse<StoreViewModel>> GetStoreByUserCode(GetStoreByCodeRequest request);
        /// <summary>
        /// Takes no request, unlike the store and brand fiscal-period variants below, which are
        /// scoped by their request objects.
        /// </summary>
        Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodByYear();
        Task<ServiceResponse<List<VwFiscalCalendarViewModel>>> GetFiscalCalendarByPeriodWeek(GetFiscalCalendarByPeriodWeekRequest request);
        Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodStoreByYear(GetFiscalPeriodStoreByYearRequest request);
        Task<ServiceResponse<bool>> UpdateStorePermission(StorePermissionRequest request);
        Task<ServiceResponse<List<BillingFileViewModel>>> GetBillingFiles(BillingFileRequest request);
        Task<ServiceResponse<bool>> DeleteBillingFile(DeleteBillingFileRequest request);
        Task<ServiceResponse<BrandViewModel>> GetBrandByUserCode(GetBrandByCodeRequest request);
        Task<ServiceResponse<List<VwFiscalPeriodViewModel>>> GetFiscalPeriodBrandByYear(GetFiscalPeriodBrandByYearRequest request);
        Task<ServiceResponse<CommentsBillingPeriodViewModel>> SaveComment(CommentsBillingPeriodViewModel request);
        Task<ServiceResponse<List<CommentsBillingPeriodViewModel>>> GetComments(CommentsBillingRequest request);
        Task<ServiceResponse<bool>> ProcessStoresPermissions(UserStoreAccessViewModel request);
        Task<ServiceResponse<bool>> DeleteStoreUser(RemoveUserStoreRequest request);
        Task<ServiceResponse<List<UserViewModel>>> GetUsersByStoreBrand(GetUsersByStoreBrandRequest request);
        Task<ServiceResponse<bool>> ProcessUsersByStorePermissions(StoreUsersAccessViewModel request);
        Task<ServiceResponse<StoreAdjustmentViewModel>> SaveAdjustment(StoreAdjustmentViewModel request);
        Task<ServiceResponse<List<StoreAdjustmentViewModel>>> GetAdjustments(GetStoreAdjustmentsRequest request);
        Task<ServiceResponse<StoreAdjustmentViewModel>> GetActiveAdjustments(GetActiveStoreAdjustmentsRequest request);
        Task<ServiceResponse<List<StoreViewModel>>> GetStoreSalesByUserBrandCode(GetBrandStoresSalesRequest request);
        Task<ServiceResponse<List<StoreAdjustmentViewModel>>> GetStoresAdjustments(GetStoresAdjustmentsRequest request);
        /// <summary>
        /// Returns void rather than a Task, so a caller cannot await it and gets no success or
        /// failure result back.
        /// </summary>
        void ExportUsersStoreExcel(string _brandCode);
        /// <summary>
        /// Accepts many adjustments in one call but returns a list of stores rather than the
        /// adjustments that were saved.
        /// </summary>
        Task<ServiceResponse<List<StoreViewModel>>> SaveBatchAdjustment(List<StoreAdjustmentViewModel> request);
    }
}
