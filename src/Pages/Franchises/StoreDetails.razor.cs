/*
 * Code-behind of a routed, authorized Blazor page that shows one store's sales, royalty totals,
 * billing files, comments and adjustments for a fiscal week. When route parameters arrive, the
 * store is looked up for the logged-in user, the current year's fiscal periods are loaded and the
 * first one is selected. Each period change then refetches the store and reloads sales, history,
 * files, comments and adjustments in turn. The request objects and list fields are shared state: a
 * period change fills the requests first, and the loaders read them afterwards. Whether sales can
 * be edited follows from the period's Closed flag and the user's read-only rights.
 */
using QuanoRia.Royalty.Client.Pages.Franchises.Partials;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared.Components;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Radzen;


namespace QuanoRia.Royalty.Client.Pages.Franchises
{
    [Authorize]
    [Route("/{brandCode}/{storeNumber}")]
    public partial class StoreDetails
    {
        /// <summary>
        /// brandCode and storeNumber come from the route; storeNumber stays a string and is parsed
        /// in GetStoreData and UpdateStoreDetails.
        /// </summary>
        [Parameter]
        public string? brandCode { get; set; }
        [Parameter]
        public string? storeNumber { get; set; }
        public UserApplicationData? _loggedUser { get; set; }
        [Inject] TooltipService tooltipService { get; set; } = default!;
        [Inject] private DialogService _DialogService { get; set; }
        [Inject] private ISaleServices _saleServices { get; set; }
        [Inject] private IFranchisesService _fraServices { get; set; }
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private IToastService? _toastService { get; set; }
        [Inject] private NavigationManager? _navigationManager { get; set; }
        [Inject] private ILocalStorageService? _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// Starts as an empty model and is replaced by each store lookup, which can set it to null;
        /// in that case the page navigates home.
        /// </summary>
        private StoreViewModel? store = new();
        /// <summary>
        /// True while the store loads; OnParametersSetAsync leaves it true afterwards when the
        /// store or its Brand is missing.
        /// </summary>
        private bool loadLocations = true;
        private bool _editSales = true;
        /// <summary>
        /// Mirrors the chosen period's Closed flag and is set at the end of OnPeriodChange.
        /// </summary>
        private bool _periodClosed = true;

        private int _userId;
        /// <summary>
        /// Set when the user is logged as another user or has store detail read-only rights;
        /// OnPeriodChange uses it to keep sales entry closed.
        /// </summary>
        private bool _ReadOnlyPage;
        private int selectedTabIndex;
        public string storeCode { get; set; }

        private decimal _totalSales = new decimal(0.00);
        private decimal _totalRoyaltyRate = new decimal(0.00);
        private decimal _totalAdvertisementRate = new decimal(0.00);
        private decimal _totalAdvertisementRateIntl = new decimal(0.00);
        private decimal _totalRoyalty = new decimal(0.00);
        /// <summary>
        /// Composite format for currency, so amounts follow the current culture's currency symbol
        /// and decimals.
        /// </summary>
        private string currencyFormat = "{0:C}";
        private List<UnitSalesViewModel> _SalesHistory = new();
        private List<UnitSalesViewModel> _SalesEntry = new();
        private GetSalesByFiscalPeriodRequest _request = new();
        private GetFiscalPeriodStoreByYearRequest _fiscal_request = new();
        private List<VwFiscalPeriodViewModel> _fiscalPeriods;
        /// <summary>
        /// Id of the chosen period; GetPeriods sets it, and GetAdjustments and OpenAdjustmentsModal
        /// look the period up by it.
        /// </summary>
        private string _fiscalPeriodSelected;
        private BillingFileRequest _requestFiles = new();
        public List<BillingFileViewModel> _billingFiles = new();
        private CommentsBillingRequest _requestComments = new();
        public List<CommentsBillingPeriodViewModel>? _comments = new();
        private GetStoresAdjustmentsRequest _requestAdjustData = new();
        /// <summary>
        /// The week's single active adjustment or a blank model; it is handed to the adjustment
        /// dialog.
        /// </summary>
        private StoreAdjustmentViewModel _StoreAdjustmentModel = new();
        private List<StoreAdjustmentViewModel> _StoreAdjustments = new();
        /// <summary>
        /// Counts for the selected week from GetSales: all rows, processed rows and pending rows. A
        /// row with sales but a Reason other than 0 falls in neither of the last two.
        /// </summary>
        private int _TotalSalesDates = 0;
        private int _TotalSalesDatesProcessed = 0;
        private int _TotalSalesDatesPendings = 0;
        /// <summary>
        /// Holds a 650px minimum width until the first load ends, then switches to full width.
        /// </summary>
        private string _widthContent = "min-width:650px;";

        /// <summary>
        /// Runs on first render and again whenever brandCode or storeNumber change, so moving
        /// between stores reloads everything.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            loadLocations = true;
            await GetStoreData();
            _widthContent = "min-width:100%;";
            // Stays in loading state when the lookup gave no store or a store without Brand; the
            // null-conditional keeps a null store from throwing here.
            loadLocations = store?.Brand is null;
        }

        /// <summary>
        /// Resolves the user first because the store lookup sends _userId along with the brand and
        /// number.
        /// </summary>
        private async Task GetStoreData()
        {

            _loggedUser = await _stateProvider.GetLoggedUserData(showToast: false);
            if (_loggedUser.UserClaims.Identity.IsAuthenticated)
            {
                if (!_loggedUser.HasStoreDetailPages)
                {
                    _navigationManager.NavigateTo("/", false);
                }
                _userId = _loggedUser.UserId;
                _ReadOnlyPage = _loggedUser.IsLoggedAs || _loggedUser.HasStoreDetailReadOnly;
            }

            if (storeNumber != null && brandCode != null)
            {
                int storeNumberInt = 0;
                // A non-numeric number leaves 0, so it falls to the redirect like zero or a
                // negative number; for example "abc" and "-3" both go home.
                int.TryParse(storeNumber, out storeNumberInt);
                if (storeNumberInt > 0)
                {
                    var getStoreByCode = new GetStoreByCodeRequest();
                    getStoreByCode.StoreNumber = storeNumberInt;
                    getStoreByCode.BrandCode = brandCode;
                    getStoreByCode.User = _userId;


                    var response = await _fraServices.GetStoreByUserCode(getStoreByCode);
                    store = response.Data;
                    if (store is not null)
                    {
                        storeCode = store.StoreCode;
                        // Clears the previous store's lists before periods load, so nothing from
                        // another store shows while the new data arrives.
                        ClearList();
                        await GetPeriods();
                    }
                    else
                    {
                        _navigationManager.NavigateTo("/", false);
                    }
                }
                else
                {
                    _navigationManager.NavigateTo("/", false);
                }
            }
        }

        public async Task GetPeriods()
        {
            // Periods are requested for the current calendar year by the local clock; the
            // selection is cleared first, so a store with no periods keeps none selected.
            _fiscal_request.Store = store.StoreId;
            _fiscal_request.Year = DateTime.Now.Year;
            _fiscalPeriodSelected = null;
            var dbFiscalPeriods = await _fraServices.GetFiscalPeriodStoreByYear(_fiscal_request);
            _fiscalPeriods = dbFiscalPeriods.Data;
            if (_fiscalPeriods.Count() > 0)
            {
                // The first period in the returned order is selected, and OnPeriodChange is called
                // directly since no dropdown event fires for this selection.
                _fiscalPeriodSelected = _fiscalPeriods[0].PeriodId;
                await OnPeriodChange(_fiscalPeriodSelected);
            }
        }

        private VwFiscalPeriodViewModel GetSelectedFiscalPeriodDetails(string _FiscalPeriod)
        {
            // Returns the first period with that id, or null when none matches.
            return _fiscalPeriods.Where(w => w.PeriodId == _FiscalPeriod).FirstOrDefault();
        }

        private async Task OnPeriodChange(object selectedValue)
        {
            // A cleared selection empties the four lists but leaves totals, counts and adjustments
            // as they were.
            if (selectedValue == null)
            {
                ClearList();
                return;
            }

            // Refetches the store before the totals, so the exchange and royalty rates used in
            // GetSales are current.
            await UpdateStoreDetails();

            var _fiscalPeriod = GetSelectedFiscalPeriodDetails((string)selectedValue);
            // _request must be filled before GetSales, which reads it for both the entry rows and
            // the history.
            _request.store = store.StoreId;
            _request.year = _fiscalPeriod.year_code;
            _request.week = _fiscalPeriod.week_period_number;
            _request.period = _fiscalPeriod.period_number;
            await GetSales();
            // File and comment requests are filled before GetFiles and GetComments read them.
            // GetAdjustments looks up the period through _fiscalPeriodSelected instead, so that
            // field must already hold the chosen id.
            _requestFiles.store = store.StoreId;
            _requestFiles.year = _fiscalPeriod.year_code;
            _requestFiles.period = _fiscalPeriod.period_number;
            _requestFiles.week = _fiscalPeriod.week_period_number;
            _requestComments.store = store.StoreId;
            _requestComments.year = _fiscalPeriod.year_code;
            _requestComments.period = _fiscalPeriod.period_number;
            _requestComments.week = _fiscalPeriod.week_period_number;
            await GetFiles();
            await GetComments();
            await GetAdjustments();
            _periodClosed = _fiscalPeriod.Closed;
            // Entry is editable only for an open period on a page that is not read-only; a closed
            // period or a read-only user gets the history view.
            if (!_periodClosed && !_ReadOnlyPage)
            {
                _editSales = true;
            }
            else
            {
                _editSales = false;
            }
        }

        public async Task GetSales()
        {
            int percentDivisor = 100;

            if (_fiscalPeriodSelected != "" ||  _fiscalPeriodSelected != null)
            {
                var response = await _saleServices.GetSalesByFiscalPeriod(_request);
                _SalesEntry = response.Data;

                // Sum skips null NetSales and gives 0 for an empty list. Example: sales of 600 and
                // 400 at ExchangeRate 1.25 give 1,250. RoyaltyRate 5 then gives 1,250 × 0.05 =
                // 62.50, AdvertisementRate 2 gives 25, AdvertisementRateIntl 1 gives 12.50, and
                // _totalRoyalty is 100.
                _totalSales = _SalesEntry.Sum(s => s.NetSales) ?? 0.00M;
                _totalSales = _totalSales * store.ExchangeRate.Value;
                // Rates are percents divided in decimal, so 5 becomes exactly 0.05; a null rate or
                // exchange rate makes .Value throw InvalidOperationException.
                _totalRoyaltyRate = _totalSales * (store.RoyaltyRate / percentDivisor).Value;
                _totalAdvertisementRate = _totalSales * (store.AdvertisementRate / percentDivisor).Value;
                _totalAdvertisementRateIntl = _totalSales * (store.AdvertisementRateIntl / percentDivisor).Value;
                _totalRoyalty = (_totalRoyaltyRate + _totalAdvertisementRate + _totalAdvertisementRateIntl);
                _TotalSalesDates = _SalesEntry.Count();
                // A row counts as processed only when it has sales other than 0.00 and Reason is 0;
                // a row with none or 0.00 is pending.
                _TotalSalesDatesProcessed = _SalesEntry.Where(w => w.NetSales != null && w.NetSales != 0.00M && w.Reason == 0).Count();
                _TotalSalesDatesPendings = _SalesEntry.Where(w=>w.NetSales == null || w.NetSales == 0.00M).Count();
                // History is fetched with the same request as the entry rows, so it covers the
                // same store and week.
                _SalesHistory = (await _saleServices.GetSalesHistoryByFiscalPeriod(_request)).Data;

                // Passes the converted total as a string to a page script function; ToString uses
                // the current culture, so the decimal separator follows it.
                await _jsRuntime.InvokeVoidAsync("calculateRoyaltyInformation", _totalSales.ToString());
            }
            else
            {
                ClearList();
            }
            
            // Asks for a render, so the sales show while files, comments and adjustments are still
            // loading in OnPeriodChange.
            StateHasChanged();
        }

        /// <summary>
        /// ShowStoreHistory and ShowSalesEntry switch between the history and entry views through
        /// the same flag that OnPeriodChange sets.
        /// </summary>
        private void ShowStoreHistory()
        {
            _editSales = false;
        }

        private void ShowSalesEntry()
        {
            _editSales = true;
        }

        private bool ValidatePeriodDate(VwFiscalPeriodViewModel period)
        {
            // True only when the week ended before today's date; a week ending today gives false,
            // and one ending yesterday gives true.
            return period.week_end_date < DateTime.Now.Date;
        }

        /// <summary>
        /// Resets only the four lists; totals, counts, adjustments and the selected period are left
        /// unchanged.
        /// </summary>
        private void ClearList()
        {
            _SalesHistory = new();
            _SalesEntry = new();
            _billingFiles = new();
            _comments = new();
        }

        public async Task GetFiles()
        {
            if (_fiscalPeriodSelected != "" ||  _fiscalPeriodSelected != null)
            {
                var _files = await _fraServices.GetBillingFiles(_requestFiles);
                if (_files.Success == true)
                {
                    _billingFiles = _files.Data;
                }
                else
                {
                    // No files of another week stay shown for this one.
                    _billingFiles = new();
                }
            }
            else
            {
                ClearList();
            }
            StateHasChanged();
        }

        public async Task GetComments()
        {
            if (_fiscalPeriodSelected != "" || _fiscalPeriodSelected != null)
            {
                var _comment = await _fraServices.GetComments(_requestComments);
                if (_comment.Success == true)
                {
                    _comments = _comment.Data;
                }
                else
                {
                    _comments = new();
                }
            }
            else
            {
                ClearList();
            }
            StateHasChanged();
        }

        private async Task UpdateStoreDetails()
        {
            // Same lookup as GetStoreData, but without clearing lists or reloading periods, so the
            // selected period survives. A number that is not positive leaves the store as it was.
            if (storeNumber != null && brandCode != null)
            {
                int storeNumberInt = 0;
                int.TryParse(storeNumber, out storeNumberInt);
                if (storeNumberInt > 0)
                {
                    var getStoreByCode = new GetStoreByCodeRequest();
                    getStoreByCode.StoreNumber = storeNumberInt;
                    getStoreByCode.BrandCode = brandCode;
                    getStoreByCode.User = _userId;

                    var response = await _fraServices.GetStoreByUserCode(getStoreByCode);
                    store = response.Data;
                    if (store is not null)
                    {
                        storeCode = store.StoreCode;
                    }
                    else
                    {
                        _navigationManager.NavigateTo("/", false);
                    }
                }
            }
        }

        private async Task GetAdjustments()
        {
            // Reads the period from _fiscalPeriodSelected rather than from a parameter.
            var getFiscalPeriod = GetSelectedFiscalPeriodDetails(_fiscalPeriodSelected);

            _requestAdjustData.store = store.StoreId;
            _requestAdjustData.year = getFiscalPeriod.year_code;
            _requestAdjustData.period = getFiscalPeriod.period_number;
            _requestAdjustData.week = getFiscalPeriod.week_period_number;

            // The model is reset first, so it stays blank unless exactly one active adjustment
            // exists; with none, or with two or more active, the dialog gets an empty model.
            _StoreAdjustmentModel = new();
            var response = await _fraServices.GetStoresAdjustments(_requestAdjustData);
            if (response.Success)
            {
                _StoreAdjustments = response.Data;
            }
            else
            {
                _StoreAdjustments = new();
            }
            if (_StoreAdjustments.Where(w => w.IsActive).Count() == 1)
            {
                _StoreAdjustmentModel = _StoreAdjustments.Where(w => w.IsActive).First();
            }
        }

        private async Task OpenAdjustmentsModal()
        {
            var getFiscalPeriod = GetSelectedFiscalPeriodDetails(_fiscalPeriodSelected);
            // Parameter keys must match the StoreAdjustments component's parameter names.
            // _totalNetSales is the exchange-converted total from GetSales, not the raw sum.
            // Overlay clicks and the close button are disabled, so only the dialog's own code
            // closes it.
            var result = await _DialogService.OpenAsync<StoreAdjustments>($"{store.StoreName} - Adjustment",
                                                                            new Dictionary<string, object>() {
                                                                                { "_year", getFiscalPeriod.year_code },
                                                                                { "_period", getFiscalPeriod.period_number },
                                                                                { "_week", getFiscalPeriod.week_period_number },
                                                                                { "_userId", _userId},
                                                                                { "_store", store.StoreId},
                                                                                { "_totalNetSales", _totalSales},
                                                                                { "_StoreAdjustmentModel", _StoreAdjustmentModel }
                                                                            },
                                                                        new DialogOptions()
                                                                        {
                                                                            Width = "60%",
                                                                            Height = "650px",
                                                                            Resizable = false,
                                                                            Draggable = false,
                                                                            CloseDialogOnOverlayClick = false,
                                                                            ShowClose = false
                                                                        });
            // After a result the files are reloaded too.
            if (result != null)
                await GetFiles();
            // The dialog edits this page's own model, so after a null result too (Cancel) the
            // adjustment list and the model are reloaded as saved. The sales totals are not
            // recomputed.
            await GetAdjustments();
        }
        /// <summary>
        /// Opens a Radzen tooltip with the text at the given element; options may be left out.
        /// </summary>
        private void ShowTooltip(ElementReference elementReference, string text, TooltipOptions options = null) => tooltipService.Open(elementReference, text, options);
    }
}
