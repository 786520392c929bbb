/*
 * Code-behind for a Blazor component where a store's daily unit sales are entered in a grid. On
 * initialization it resolves the logged-in user's id and loads the reason-for-sales list. After
 * the first render it hands script a reference to itself so script can call back and show a
 * warning. Submission looks for problem rows among the open ones, asks for confirmation, stamps
 * the user id on every row, sends the whole list to the sale service and, on success, has the
 * cascading parent reload its sales. The grid is grouped by Closed, with the open group expanded.
 */
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Extensions;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Sales;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Radzen;
using Radzen.Blazor;
using System.Web;
using Microsoft.AspNetCore.Components.Forms;
using MoreLinq;

namespace QuanoRia.Royalty.Client.Pages.Franchises;
public partial class StoreSalesEntry : IDisposable
{
    [Inject]
    private DialogService _dialogService { get; set; }
    [Inject]
    private ISaleServices _saleServices { get; set; }
    [Inject]
    private IFranchisesService _fraServices { get; set; }
    [Inject]
    private IAuthService _authService { get; set; }
    [Inject]
    private IToastService _toastService { get; set; }
    [Inject]
    private NavigationManager _navigationManager { get; set; }
    [Inject]
    ILocalStorageService _localStorage { get; set; }
    [Inject]
    private CustomAuthStateProvider _stateProvider { get; set; }
    [Inject]
    private IJSRuntime _jsRuntime { get; set; }
    [CascadingParameter(Name = "StoreDetails")]
    public StoreDetails _Parent { get; set; }
    [Parameter]
    public List<UnitSalesViewModel > _SalesEntry { get; set; } = new List<UnitSalesViewModel>();
    [Parameter]
    public string storeCode { get; set; }
    [Parameter]
    public string _periodFrequency { get; set; }
    [Parameter]
    public int _TotalSalesDates { get; set; }
    [Parameter]
    public int _TotalSalesDatesProcessed { get; set; }
    [Parameter]
    public int _TotalSalesDatesPendings { get; set; }
    [Parameter]
    public GetSalesByFiscalPeriodRequest _requestSales { get; set; } = new GetSalesByFiscalPeriodRequest();
    private List<VwFiscalPeriodViewModel>? _fiscalPeriod;
    private List<ReasonSalesViewModel> _reasonSales = new List<ReasonSalesViewModel>();
    private string? _fiscalPeriodSelected = null;
    /// <summary>
    /// Starts true and is flipped by ShowClosedDates.
    /// </summary>
    private bool _closedDatesToggle = true;

    private string currencyFormat = "{0:0.00}";
    private int _userId = 0;
    /// <summary>
    /// Null until the first render, which is why Dispose uses a null-conditional call.
    /// </summary>
    private DotNetObjectReference<StoreSalesEntry> _objectReference;
    protected override async Task OnInitializedAsync()
    {
        await LoadDataAsync();

    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs once so script holds a reference to this component and can call
            // ShowNotificationSalesZero. The reference is released when the component goes.
            await _jsRuntime.InvokeVoidAsync("DnetJs.CacheMyComponent", _objectReference = DotNetObjectReference.Create(this));
        }
    }

    public void Dispose() => _objectReference?.Dispose();


    private async Task HandleRegistration()
    {
        try
        {
            List<DateTime> LstInvalidDate = new List<DateTime>();

            // Only rows that are not Closed are checked.
            foreach (var validationDate in _SalesEntry.Where(w => !w.Closed).ToList())
            {
                if (validationDate.ValidateEmptyDecimal())
                {
                    // Comparing formatted dates ignores the time of day, so a SaleDate of today at
                    // 00:00 matches now at 15:30. Only rows that are dated today and for which
                    // ValidateEmptyDecimal returns true are listed.
                    if (validationDate.SaleDate.ToString("MM/dd/yyyy") == DateTime.Now.ToString("MM/dd/yyyy"))
                        LstInvalidDate.Add(validationDate.SaleDate);
                }
            }

            if (LstInvalidDate.Count() > 0)
            {
                var BuildDates = BuildInvalidDates(LstInvalidDate);                
                // The list is inserted as markup, so the HTML built by BuildInvalidDates renders
                // as a bulleted list.
                var resultConfirm = await _dialogService.Confirm(b => b.AddMarkupContent(0, $"The following dates are incomplete {BuildDates} Are you sure to continue?"), "Sales Entry"
                            , new ConfirmOptions() { OkButtonText = "Yes", CancelButtonText = "No" });

                // GetValueOrDefault treats a dismissed dialog (null) the same as No, which cancels
                // the submission.
                if (!resultConfirm.GetValueOrDefault())
                    return;
            }

            // Every row gets the current id, closed ones too. The id stays 0 if the user was not
            // authenticated.
            _SalesEntry.ForEach(c => c.UserId = _userId);
            await _jsRuntime.InvokeVoidAsync("ShowLoading");

            var result = await _saleServices.ProcessUnitSalesEntry(_SalesEntry);
            // The same script function runs before the request and again with true after it
            // returns. If ProcessUnitSalesEntry throws, this second call is skipped.
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true);
            if (result.Success)
            {
                _toastService.ShowSuccess("Daily Sale Entry has been submitted successfully.");
                // The parent reloads the sales, which refreshes the grid with the saved values.
                await _Parent.GetSales(); // Reload Data after Save
            }
            else
                _toastService.ShowError(result.Message);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    private async Task LoadDataAsync()
    {
        var loggedUser = await _stateProvider.GetLoggedUser();

        // When the user is not authenticated, _userId keeps its initial 0.
        if (loggedUser.Identity.IsAuthenticated)
            _userId = Convert.ToInt32(loggedUser.GetUserId());

        var getReasonSales = await _saleServices.GetReasonSales();
        _reasonSales = getReasonSales.Data;
    }
    /// <summary>
    /// Wraps each date, formatted as MM/dd/yyyy, in an li inside a ul. Two dates give
    /// "&lt;ul&gt;&lt;li&gt;…&lt;/li&gt;&lt;li&gt;…&lt;/li&gt;&lt;/ul&gt;", and an empty list gives
    /// "&lt;ul&gt;&lt;/ul&gt;".
    /// </summary>
    private string BuildInvalidDates(List<DateTime> LstInvalidDate)
    {
        var r = "";

        r = r + "<ul>";

        foreach (var d in LstInvalidDate)
        {
            r = r + "<li>";
            r = r + d.ToString("MM/dd/yyyy");
            r = r + "</li>";
        }

        r = r + "</ul>";

        return r;
       
    }
    public void Export(string type)
    {
        // The export uses the fiscal-period request held in _requestSales.
        _saleServices.ExporttoExcel(_requestSales);
    }

    /// <summary>
    /// Script calls this under the name ShowNotificationSalesZero. It waits 100 ms before showing
    /// the toast.
    /// </summary>
    [JSInvokable("ShowNotificationSalesZero")]
    public async void ShowNotification()
    {
        await Task.Delay(100);
        _toastService.ShowWarning("You must add a Reason for Zero on all the empty dates.");
    }

    private void OnRender(DataGridRenderEventArgs<UnitSalesViewModel> args)
    {
        if (args.FirstRender)
        {
            // The grouping on Closed is added only on the grid's first render, so it is not added
            // again on later renders. StateHasChanged then re-renders so the groups appear.
            args.Grid.Groups.Add(new GroupDescriptor() { Property = "Closed" });
            StateHasChanged();
        }
    }

    void OnGroupRowRender(GroupRowRenderEventArgs args)
    {        
        // Only the group whose key is false, the open dates, starts expanded. The closed group
        // keeps the grid's default state.
        if (args.FirstRender && args.Group.Data.Key == false)
        {
            args.Expanded = true;
        }
    }

    void ShowClosedDates() 
    {
        _closedDatesToggle = !_closedDatesToggle;
    }
}
