/*
 * Code-behind for a Blazor page open only to signed-in users, listing store adjustments and
 * letting the user approve or deny them. On start it reads the logged user's data, takes two
 * permission flags from it and loads the adjustments once through the franchises service. Approve,
 * deny and approve-all all save through the same service and then swap the saved row, as the
 * server returns it, into the shown list by AdjustmentId. File downloads and the loading overlay
 * go through JavaScript interop.
 */
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Pages.Franchises.Partials;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.Constants;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace QuanoRia.Royalty.Client.Pages
{
    [Authorize]
    public partial class Index
    {
        #region Services        
        [Inject] IJSRuntime _jsRuntime { get; set; }
        [Inject] DialogService _DialogService { get; set; }
        [Inject] TooltipService tooltipService { get; set; }
        [Inject] IFranchisesService _franchisesServices { get; set; }
        [Inject] IAuthService _authService { get; set; }
        [Inject] Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] NavigationManager _navigationManager { get; set; }
        [Inject] Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] CustomAuthStateProvider _stateProvider { get; set; }
        #endregion

        #region Start variables

        /// <summary>
        /// Both flags keep these defaults only until OnInitializedAsync overwrites them from the
        /// logged user.
        /// </summary>
        private bool _hasStoresDetails = true;
        private bool _hasAdjustmentsAproval = false;

        private RadzenButton _radzenButton;
        private bool _isLoading = true;

        /// <summary>
        /// Rows shown on the page, which LoadData and the save handlers replace or update in place.
        /// </summary>
        private List<StoreAdjustmentViewModel> _storeAdjusts = new();
        private GetStoresAdjustmentsRequest _requestAdjust = new();
        /// <summary>
        /// LoadData adds one button per loaded adjustment, keyed by its AdjustmentId, and never
        /// clears the list.
        /// </summary>
        private List<RadzenButton> _radzenButtons = new();

        public UserApplicationData _loggedUser { get; set; } = null!;
        #endregion

        protected override async Task OnInitializedAsync()
        {
            // The user data must be loaded before LoadData runs, because the save handlers later
            // stamp _loggedUser.UserId on each row.
            _loggedUser = await _stateProvider.GetLoggedUserData(false);
            _hasStoresDetails = _loggedUser.HasStoreDetailPages;
            _hasAdjustmentsAproval = _loggedUser.UserClaims.HasAdjustmentsAproval();
            await LoadData();
        }
        private async Task LoadData()
        {
            try
            {
                // LoadData sets status 0 and active 1 on the shared request object before every
                // call.
                _requestAdjust.status = 0;
                _requestAdjust.active = 1;
                var response = await _franchisesServices.GetStoresAdjustments(_requestAdjust);
                if (response.Success)
                {
                    _storeAdjusts = response.Data!;
                    foreach (StoreAdjustmentViewModel adjustment in _storeAdjusts.ToList())
                    {
                        _radzenButtons.Add(new RadzenButton() { 
                            UniqueID = adjustment.AdjustmentId.ToString(),
                        });
                    }
                }
                // This line is reached only when nothing throws. A failed response still clears
                // the flag and leaves the list as it was, but an exception skips it and only shows
                // its message in an error toast.
                _isLoading = false;
            }
            catch (Exception ex)
            {
               _toastService.ShowError(ex.Message);
            }

        }

        string getPeriodId(StoreAdjustmentViewModel adjust)
        {
            // For example, FiscalYear 25, FiscalPeriod 3 and FiscalWeek 2 give "FY25P3W2".
            return $"FY{adjust.FiscalYear}P{adjust.FiscalPeriod}W{adjust.FiscalWeek}";
        }

        async Task DownloadFile(int billingFileId) {
            // Opens the download endpoint for the given id in a new browser tab. Binding the
            // window.open result to a variable makes the evaluated statement yield undefined
            // rather than the opened window.
            await _jsRuntime.InvokeVoidAsync("eval", $"let _discard_ = open(`{QuanoRia.Royalty.Shared.Constants.Routes.FranchisesEndPoints.DownloadFile}/{billingFileId}`, `_blank`)");
        }
        private async Task ApproveAdjustment(StoreAdjustmentViewModel adjust)
        {
            // IsApproved uses 1 for approved, -1 for denied and 0 for pending. The dates and
            // modifier are stamped on the row before saving.
            adjust.IsApproved = 1;
            adjust.ApprovedDeniedDate = DateTime.Now;
            adjust.LastModifiedOn = DateTime.Now;
            adjust.LastModifiedBy = _loggedUser.UserId;
            var responseSave = await _franchisesServices.SaveAdjustment(adjust);
            if (responseSave.Success)
            {
                // On success the row is replaced by the saved object the server returns. If no row
                // with that AdjustmentId is found, FindIndex gives -1 and the list stays
                // unchanged.
                var index = _storeAdjusts.FindIndex(i => i.AdjustmentId == adjust.AdjustmentId);
                if (index > -1)
                {
                    _storeAdjusts[index] = responseSave.Data!;
                }
            }
            else
            {
                // A failed save leaves the row pending.
                adjust.IsApproved = 0;
                // Only IsApproved is reset here. The date and modifier fields keep the values set
                // above.
                _toastService.ShowWarning(responseSave.Message);
            }
            
           
        }
        private async Task OpenDenyDialog(StoreAdjustmentViewModel adjust)
        {
            // The dialog receives the row as _StoreAdjustmentModel. Its result, used as the denial
            // comment, is null when the dialog closes without one, in which case nothing is
            // changed or saved.
            dynamic result = await _DialogService.OpenAsync<DenyAdjustment>($"{adjust.Store.StoreName} - Adjustment", new Dictionary<string, object>
                {
                    { "_StoreAdjustmentModel", adjust },
                }, options: new DialogOptions() { Width = "40%", Height = "300px", Resizable = false, Draggable = false, CloseDialogOnOverlayClick = false, ShowClose = true });
            if (result != null)
            {
                adjust.IsApproved = -1;
                adjust.DeniedComment = result;
                adjust.ApprovedDeniedDate = DateTime.Now;
                adjust.LastModifiedOn = DateTime.Now;
                adjust.LastModifiedBy = _loggedUser.UserId;
                var responseSave = await _franchisesServices.SaveAdjustment(adjust);
                if (responseSave.Success)
                {
                    var index = _storeAdjusts.FindIndex(i => i.AdjustmentId == adjust.AdjustmentId);
                    if (index > -1)
                    {
                        _storeAdjusts[index] = responseSave.Data!;
                    }
                }
                else
                {
                    // On a failed save, both the status and the comment are rolled back, so the
                    // row shows as pending again.
                    adjust.IsApproved = 0;
                    adjust.DeniedComment = null;
                    _toastService.ShowWarning(responseSave.Message);
                }
            }
        }
        public async Task ApproveAll()
        {
            // The interop function ShowLoading is called with false and a message before the loop,
            // and with true and empty text after it.
            await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we process your request.");
            // The snapshot is needed because ApproveAdjustment replaces entries of _storeAdjusts
            // by index, and assigning through the List indexer during a foreach over the same list
            // throws InvalidOperationException. Only pending rows are saved, one at a time, in
            // list order, so a row approved or denied before stays as it was saved.
            foreach (StoreAdjustmentViewModel adjust in _storeAdjusts.Where(w => w.IsApproved == 0).ToList())
            {
                await ApproveAdjustment(adjust);
            }
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
        }

        /// <summary>
        /// Forwards to the tooltip service. Options default to null when the caller gives none.
        /// </summary>
        void ShowTooltip(ElementReference elementReference, string text, TooltipOptions options = null) => tooltipService.Open(elementReference, text, options);
    }
}
