/*
 * Blazor page, reachable only when authorized, that shows one brand's stores and their sales for a
 * fiscal period. On each parameter set it loads the logged user, the brand for the route code and
 * that user, the brand's fiscal periods for the current year, then the store rows for the first
 * period. The selected period id, the period list, the sales request and the store list are shared
 * state: exports and the adjustments dialog read them as the last period load left them.
 * GetPeriods must fill _fiscalPeriods before OnPeriodChange, GetStores or OpenAdjustmentsModal
 * look a period up in it.
 */
using QuanoRia.Royalty.Client.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Client.Pages.Franchises.Partials;

namespace QuanoRia.Royalty.Client.Pages.Franchises
{
    [Authorize]
    [Route("/{brandCode}")]
    public partial class BrandDetails
    {
        [Parameter] public string brandCode { get; set; }
        private string _fiscalPeriodSelected;
        private int _userId;
        private List<VwFiscalPeriodViewModel> _fiscalPeriods;
        private IEnumerable<string> selectedFrequencies;
        /// <summary>
        /// Copied from the user's IsLoggedAs flag when the user is authenticated.
        /// </summary>
        private bool _ReadOnlyPage;
        /// <summary>
        /// Set true before each parameter load and false once GetBrandData finishes, so it marks a
        /// load in progress.
        /// </summary>
        private bool loadLocations = true;
        public UserApplicationData _loggedUser { get; set; }
        private BrandViewModel brand = new BrandViewModel();
        private GetFiscalPeriodBrandByYearRequest _fiscal_request = new GetFiscalPeriodBrandByYearRequest();
        private List<StoreViewModel> brandStores { get; set; } = new List<StoreViewModel>();
        public GetSalesBrandByFiscalPeriodRequest _requestSales { get; set; } = new GetSalesBrandByFiscalPeriodRequest();
        private GetBrandStoresSalesRequest _requestStores = new GetBrandStoresSalesRequest();
        private List<string> billingFrequencies = new List<string>();
        #region injects
        [Inject] DialogService _DialogService { get; set; }
        [Inject] Services.Interfaces.ISaleServices _saleServices { get; set; }
        [Inject] Services.Interfaces.IFranchisesService _fraServices { get; set; }
        [Inject]
        Services.Interfaces.IAuthService _authService { get; set; }
        [Inject]
        Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject]
        NavigationManager _navigationManager { get; set; }
        [Inject]
        Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject]
        Services.CustomAuthStateProvider _stateProvider { get; set; }
        [Inject]
        Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }


        #endregion

        /// <summary>
        /// Runs on every parameter change, so moving from one brand code to another reloads user,
        /// brand, periods and stores.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            loadLocations = true;
            await GetBrandData();
            loadLocations = false;
        }
        private async Task GetBrandData()
        {

            _loggedUser = await _stateProvider.GetLoggedUserData(false);

           
            // Only an authenticated user updates _userId and _ReadOnlyPage; otherwise they keep
            // their earlier values, 0 and false on first load.
            if (_loggedUser.UserClaims.Identity.IsAuthenticated)
            {
                _userId = _loggedUser.UserId;
                _ReadOnlyPage = _loggedUser.IsLoggedAs;
            };

            if (brandCode != null)
            {
                GetBrandByCodeRequest _getbrand = new();
                _getbrand.BrandCode = brandCode;
                _getbrand.User = _userId;
                // A null brand in the response sends the user to the root route instead of loading
                // periods.
                brand = (await _fraServices.GetBrandByUserCode(_getbrand)).Data;

                if (brand != null)
                {
                    // Empties the store list first so rows from a previously shown brand are not
                    // kept while the new periods load.
                    ClearList();
                    await GetPeriods();
                }
                else
                {
                    _navigationManager.NavigateTo("/", false, false);
                }
            }
        }
        public async Task GetPeriods()
        {
            _fiscal_request.BrandCode = brand.BrandCode;
            // Uses the local clock's calendar year, so only periods of the current year are
            // requested.
            _fiscal_request.Year = DateTime.Now.Year;

            // Reset so that when the service returns no periods nothing stays selected from an
            // earlier brand.
            _fiscalPeriodSelected = null;

            _fiscalPeriods = (await _fraServices.GetFiscalPeriodBrandByYear(_fiscal_request)).Data;
            if (_fiscalPeriods.Count() > 0)
            {
                // The first period in the order the service returned it becomes the default
                // selection and its stores are loaded at once.
                _fiscalPeriodSelected = _fiscalPeriods[0].PeriodId;
                await OnPeriodChange(_fiscalPeriodSelected);
            }
        }
        private VwFiscalPeriodViewModel GetSelectedFiscalPeriodDetails(string _FiscalPeriod)
        {
            // Returns null when no period has that id; with duplicate ids the first match wins.
            return _fiscalPeriods.Where(w => w.PeriodId == _FiscalPeriod).FirstOrDefault();
        }
        public async Task GetStores()
        {
            VwFiscalPeriodViewModel fiscalDto = GetSelectedFiscalPeriodDetails(_fiscalPeriodSelected);

            _requestStores.brand = brand.BrandId;
            _requestStores.year = fiscalDto.year_code;
            _requestStores.period = fiscalDto.period_number;
            _requestStores.week = fiscalDto.week_period_number;
            _requestStores.user = _userId;

            // Store sales are requested with the period's year, period and week numbers plus the
            // brand id and user id.
            ServiceResponse<List<StoreViewModel>>? storesResponse = await _fraServices.GetStoreSalesByUserBrandCode(_requestStores);

            // On an unsuccessful response brandStores keeps whatever list it held before.
            if (storesResponse.Success)
                brandStores = storesResponse.Data;
        }
        private async Task OnPeriodChange(object selectedValue)
        {
            if (selectedValue != null)
            {
                // Get selected period dto
                VwFiscalPeriodViewModel fiscalDto = _fiscalPeriods.Where(w => w.PeriodId == (string)selectedValue).FirstOrDefault();

                // _requestSales is filled here and later sent by Export and ExportBrandSummarized,
                // so exports follow the last period loaded.
                _requestSales.brandcode = brand.BrandCode;
                _requestSales.year = fiscalDto.year_code;
                _requestSales.week = fiscalDto.week_period_number;
                _requestSales.period = fiscalDto.period_number;

                await GetStores();
            }
            else
            {
                ClearList();
            }
        }
        private bool ValidatePeriodDate(VwFiscalPeriodViewModel period)
        {
            // True only when the week ended strictly before today: a week ending yesterday gives
            // true, one ending today gives false.
            if (period.week_end_date < DateTime.Now.Date)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ClearList()
        {
            brandStores = new List<StoreViewModel>();
        }

        public void Export(string type)
        {
            // Sends _requestSales as set by the last OnPeriodChange; the type argument is not
            // read.
            _saleServices.ExportBrandtoExcel(_requestSales);
        }
        public void ExportBrandSummarized()
        {
            _saleServices.ExportBrandSummarizedtoExcel(_requestSales);
        }

        void OnSelectedFrequenciesChange(object value)
        {
            // An empty selection is turned into null, so both "nothing chosen" and "cleared" end
            // up as null.
            if (selectedFrequencies != null && !selectedFrequencies.Any())
            {
                selectedFrequencies = null;
            }
        }

        private async Task OpenAdjustmentsModal()
        {
            // The selected period is passed to the dialog along with the user id, brand and the
            // current store rows; the options remove the close button and overlay click, so the
            // dialog only closes from its own content.
            VwFiscalPeriodViewModel fiscalPeriod = GetSelectedFiscalPeriodDetails(_fiscalPeriodSelected);

            await _DialogService.OpenAsync<StoreAdjustmentBrand>("Brand Adjustments",
       new Dictionary<string, object>() {
        { "_userSessionId", _userId },
        { "_fiscalPeriod", fiscalPeriod },
        { "_brand", brand },
        { "_brandStores", brandStores }
       },
       new DialogOptions()
       {
           Width = "90%",
           Resizable = false,
           Draggable = false,
           CloseDialogOnOverlayClick = false,
           ShowClose = false
       });

            // The dialog edits these same store rows, so the period's stores are reloaded after
            // Save (the new adjustments) and after Cancel (dropping what was typed).
            await OnPeriodChange(_fiscalPeriodSelected);
        }


    }
}
