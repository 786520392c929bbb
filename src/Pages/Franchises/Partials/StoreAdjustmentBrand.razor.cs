/*
 * Renders a dialog form that lists a brand's stores in a grid. Each row takes an adjustment as
 * either an amount added to net sales or the resulting total, plus a comment. Editing one numeric
 * field recomputes the other through CalculateAdjustment and makes the other read-only while it
 * holds a value. Save submits the form to HandleRegistration, which keeps rows with both values
 * set, stamps audit fields and sends them to the franchises service in one batch. All edits are
 * written straight into the Adjustment objects of the StoreViewModel instances passed in through
 * _brandStores.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Web;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Messages;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
namespace QuanoRia.Royalty.Client.Pages.Franchises.Partials;

/// <summary>
/// The markup is built by hand with RenderTreeBuilder. Each nested RenderFragment has its own
/// sequence numbering, so the numbers restart at 0 inside every lambda. Within one builder they
/// must stay fixed literals so diffing can match frames between renders.
/// </summary>
public class StoreAdjustmentBrand : ComponentBase
{

    /// <summary>
    /// Copied into CreatedBy and LastModifiedBy of every adjustment that is saved.
    /// </summary>
    [Parameter] public int _userSessionId { get; set; }

    [Parameter] public VwFiscalPeriodViewModel _fiscalPeriod { get; set; }

    [Parameter] public BrandViewModel _brand { get; set; }

    /// <summary>
    /// Serves as both the EditForm model and the grid data. Every element's Adjustment must be
    /// non-null, because the cell templates and HandleRegistration dereference it without checks.
    /// </summary>
    [Parameter] public List<StoreViewModel> _brandStores { get; set; }

    [Inject] private IFranchisesService _franchisesServices { get; set; }

    /// <summary>
    /// Closes the hosting dialog. The result is true after a successful save and null on Cancel.
    /// </summary>
    [Inject] private DialogService _DialogService { get; set; }

    [Inject] private IAuthService _authService { get; set; }

    [Inject] private IToastService _toastService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private ILocalStorageService _localStorage { get; set; }

    [Inject] private CustomAuthStateProvider _stateProvider { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.OpenComponent<EditForm>(2);
        builder.AddAttribute(3, "class", "p-3");
        // EditForm needs a non-null Model. No validator component is added, so every submit
        // reaches OnValidSubmit.
        builder.AddAttribute(4, "Model", _brandStores);
        builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleRegistration));
        builder.AddAttribute(6, "autocomplete", "off");
        // EditForm passes unmatched attributes to the form element. This handler cancels Enter key
        // presses, so pressing Enter inside a grid input does not submit the form.
        builder.AddAttribute(7, "onkeydown", "return event.keyCode !== 13");
        builder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<RadzenStack>(0);
            formBuilder.AddAttribute(1, "JustifyContent", JustifyContent.SpaceBetween);
            // The height cap, together with the flex: 1 / overflow: auto wrapper below, makes the
            // grid scroll inside its own area while the button row stays visible.
            formBuilder.AddAttribute(2, "style", "max-height:calc(100vh - 100px);");
            formBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenElement(0, "div");
                stackBuilder.AddAttribute(1, "style", "flex: 1; overflow: auto");
                stackBuilder.OpenElement(2, "div");
                stackBuilder.AddAttribute(3, "class", "col-12");
                stackBuilder.AddContent(4, (RenderFragment)BuildStoresGrid);
                stackBuilder.CloseElement();
                stackBuilder.CloseElement();
                stackBuilder.AddContent(5, (RenderFragment)BuildButtons);
            }));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Three columns set Property to NetSales, so sorting any of them orders rows by net sales. The
    /// Comments column sorts by StoreName. The templates, not Property, decide what each cell
    /// shows.
    /// </summary>
    private void BuildStoresGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<StoreViewModel>>(0);
        builder.AddAttribute(1, "Data", _brandStores);
        builder.AddAttribute(2, "class", "w-100");
        builder.AddAttribute(3, "AllowFiltering", false);
        builder.AddAttribute(4, "AllowSorting", true);
        builder.AddAttribute(5, "AllowPaging", false);
        builder.AddAttribute(6, "ShowPagingSummary", true);
        builder.AddAttribute(7, "PageSize", 10);
        builder.AddAttribute(8, "FilterMode", FilterMode.Simple);
        builder.AddAttribute(9, "GridLines", DataGridGridLines.Both);
        builder.AddAttribute(10, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        builder.AddAttribute(11, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(0);
            columns.AddAttribute(1, "Property", "StoreNumber");
            columns.AddAttribute(2, "Title", "Store Number");
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(3);
            columns.AddAttribute(4, "Property", "NetSales");
            columns.AddAttribute(5, "Title", "Total Net Sales");
            columns.AddAttribute(6, "Template", (RenderFragment<StoreViewModel>)(store => cell =>
            {
                // Culture is pinned to en-US whatever the browser culture is. For example, 1234.5
                // renders as $1,234.50.
                cell.AddContent(0, string.Format(new CultureInfo("en-US"), "{0:C}", store.NetSales));
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(7);
            columns.AddAttribute(8, "Property", "NetSales");
            columns.AddAttribute(9, "Title", "Adjusted By Amount");
            columns.AddAttribute(10, "CssClass", "p-1");
            columns.AddAttribute(11, "Template", (RenderFragment<StoreViewModel>)(store => cell =>
            {
                cell.OpenComponent<RadzenNumeric<decimal?>>(0);
                cell.AddAttribute(1, "Name", "TxtAdjustAmount");
                cell.AddAttribute(2, "class", "form-control");
                cell.AddAttribute(3, "ShowUpDown", false);
                cell.AddAttribute(4, "Format", "c2");
                // Change triggers the recalculation of the paired total. OnAdjustFieldChange
                // assigns the amount itself, so its result does not depend on whether ValueChanged
                // runs before it.
                cell.AddAttribute(5, "Change", EventCallback.Factory.Create<decimal?>(this, args => OnAdjustFieldChange(args, store)));
                cell.AddAttribute(6, "Placeholder", "Enter the adjustment value");
                cell.AddAttribute(7, "InputAttributes", new Dictionary<string, object> { { "aria-label", "enter value" } });
                // DisableAmount is set by OnTotalFieldChange while the total field holds a value,
                // so only one of the two fields is editable at a time.
                cell.AddAttribute(8, "ReadOnly", store.Adjustment.DisableAmount);
                cell.AddAttribute(9, "Value", store.Adjustment.AdjustmentAmount);
                cell.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => store.Adjustment.AdjustmentAmount = value));
                // ValueExpression identifies the bound property, which Blazor input components
                // need alongside Value/ValueChanged.
                cell.AddAttribute(11, "ValueExpression", (Expression<Func<decimal?>>)(() => store.Adjustment.AdjustmentAmount));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(12);
            columns.AddAttribute(13, "Property", "NetSales");
            columns.AddAttribute(14, "Title", "Total By Adjusted");
            columns.AddAttribute(15, "CssClass", "p-1");
            columns.AddAttribute(16, "Template", (RenderFragment<StoreViewModel>)(store => cell =>
            {
                cell.OpenComponent<RadzenNumeric<decimal?>>(0);
                cell.AddAttribute(1, "Name", "TxtTotalAdjust");
                cell.AddAttribute(2, "class", "form-control");
                cell.AddAttribute(3, "ShowUpDown", false);
                cell.AddAttribute(4, "Format", "c2");
                // This mirrors the amount column. Editing the total derives the amount and locks
                // the amount field.
                cell.AddAttribute(5, "Change", EventCallback.Factory.Create<decimal?>(this, args => OnTotalFieldChange(args, store)));
                cell.AddAttribute(6, "Placeholder", "Enter the total adjustment value");
                cell.AddAttribute(7, "InputAttributes", new Dictionary<string, object> { { "aria-label", "enter value" } });
                cell.AddAttribute(8, "ReadOnly", store.Adjustment.DisableTotal);
                cell.AddAttribute(9, "Value", store.Adjustment.TotalAdjustment);
                cell.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => store.Adjustment.TotalAdjustment = value));
                cell.AddAttribute(11, "ValueExpression", (Expression<Func<decimal?>>)(() => store.Adjustment.TotalAdjustment));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(17);
            columns.AddAttribute(18, "Property", "StoreName");
            columns.AddAttribute(19, "Title", "Comments");
            columns.AddAttribute(20, "CssClass", "p-1");
            columns.AddAttribute(21, "Template", (RenderFragment<StoreViewModel>)(store => cell =>
            {
                cell.OpenComponent<RadzenTextArea>(0);
                cell.AddAttribute(1, "Rows", 1);
                cell.AddAttribute(2, "Cols", 1);
                cell.AddAttribute(3, "class", "w-100");
                cell.AddAttribute(4, "Value", store.Adjustment.Commentary);
                // Comments are bound directly and trigger no calculation. A row with only a
                // comment and no amounts is dropped at save time.
                cell.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => store.Adjustment.Commentary = value));
                cell.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => store.Adjustment.Commentary));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "Gap", "0.5rem");
        builder.AddAttribute(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<RadzenButton>(0);
            buttons.AddAttribute(1, "Text", "Save");
            buttons.AddAttribute(2, "ButtonType", ButtonType.Submit);
            buttons.AddAttribute(3, "ButtonStyle", ButtonStyle.Dark);
            buttons.AddAttribute(4, "Icon", "save");
            buttons.CloseComponent();

            buttons.OpenComponent<RadzenButton>(5);
            buttons.AddAttribute(6, "ButtonType", ButtonType.Button);
            buttons.AddAttribute(7, "ButtonStyle", ButtonStyle.Success);
            buttons.AddAttribute(8, "Icon", "cancel");
            buttons.AddAttribute(9, "Text", "Cancel");
            // Cancel closes with a null result. Values already typed stay in the store objects,
            // because bindings write to them immediately.
            buttons.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => _DialogService.Close(null)));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
    }

    /// <summary>
    /// First records the amount, then derives the total, then locks the total field while an amount
    /// is present. For example, NetSales 1000 and amount -50 give a total of 950 with the total
    /// read-only. Clearing the amount (null) makes the total null and unlocks it.
    /// </summary>
    private void OnAdjustFieldChange(decimal? amount, StoreViewModel store)
    {
        store.Adjustment.AdjustmentAmount = amount;
        CalculateAdjustment(1, store);
        store.Adjustment.DisableTotal = amount.HasValue ? true : false;
    }

    /// <summary>
    /// For example, a total of 1200 against NetSales 1000 sets the amount to 200 and locks the
    /// amount field. Clearing the total nulls the amount and unlocks it.
    /// </summary>
    private void OnTotalFieldChange(decimal? amount, StoreViewModel store)
    {
        store.Adjustment.TotalAdjustment = amount;
        CalculateAdjustment(2, store);
        store.Adjustment.DisableAmount = amount.HasValue ? true : false;
    }

    /// <summary>
    /// fieldEdited 1 means the amount was edited and the total is derived; any other value derives
    /// the amount from the total. C# lifted arithmetic yields null when either operand is null, so
    /// the null branch returns the same null the expression would.
    /// </summary>
    private void CalculateAdjustment(int fieldEdited, StoreViewModel store)
    {
        if (fieldEdited == 1)
        {
            // NetSales + amount; for example, 500 + 25 gives 525.
            store.Adjustment.TotalAdjustment =
                store.NetSales + store.Adjustment.AdjustmentAmount == null
                    ? null
                    : store.NetSales + store.Adjustment.AdjustmentAmount;
        }
        else
        {
            // total − NetSales; for example, 480 − 500 gives −20.
            store.Adjustment.AdjustmentAmount =
                store.Adjustment.TotalAdjustment - store.NetSales == null
                    ? null
                    : store.Adjustment.TotalAdjustment - store.NetSales;
        }
    }

    /// <summary>
    /// Runs only through the form's Save submit. The loading overlay is shown only after the empty
    /// check, so the early return leaves no overlay to clear.
    /// </summary>
    private async Task HandleRegistration()
    {
        // Only rows where both numbers are set are processed. Because the two fields are kept in
        // step, a row normally has both or neither.
        var Adjustments = _brandStores.Select(s => s.Adjustment)
                                      .Where(w => w.AdjustmentAmount.HasValue && w.TotalAdjustment.HasValue).ToList();
        // With nothing to save, an error toast is shown and the dialog stays open.
        if (Adjustments.Count() == 0)
        {
            _toastService.ShowError("There are no adjustments to process.");
            return;
        }



        // ShowLoading is a page-level JavaScript function. This call passes false and a wait
        // message; the call after the save passes true and an empty string.
        await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we process your request.");

        // Rows whose IsApproved is nonzero have AdjustmentId reset to 0. Rows with IsApproved 0
        // keep their existing id.
        var Selected = Adjustments.Where(w => w.IsApproved != 0);
        foreach (var item in Selected)
        {
            item.AdjustmentId = 0;
        }
        // The same session user is recorded as creator and last modifier on every row, including
        // rows that keep an existing AdjustmentId.
        Adjustments.ForEach(f => f.CreatedBy = _userSessionId);
        Adjustments.ForEach(f => f.LastModifiedBy = _userSessionId);
        // DateTime.Now is local client time and is read separately for each row and each field, so
        // the timestamps can differ by a few ticks.
        Adjustments.ForEach(f => f.DateCreated = DateTime.Now);
        Adjustments.ForEach(f => f.LastModifiedOn = DateTime.Now);

        // All filtered adjustments go in one call. Success is read from the returned object's
        // Success flag.
        var saveAdjustment = await _franchisesServices.SaveBatchAdjustment(Adjustments);

        // On success the dialog closes with true. On failure it stays open with the edits intact
        // so the user can retry.
        if (saveAdjustment.Success)
        {
            _toastService.ShowSuccess("Adjustments registerd successfully.");
            _DialogService.Close(true);
        }
        else
        {
            _toastService.ShowError(ErrorMessages.GenericError);
        }

        // The second ShowLoading call runs after both the success and failure branches.
        await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
    }
}
