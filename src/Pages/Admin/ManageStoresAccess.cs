/*
 * Admin page that lets one user's store access be viewed and changed. LoadDataAsync asks the
 * franchise service for the brands and stores the edited user already has. It flattens them into a
 * list of owned store ids and compares counts with the full catalogue in _stores to set the "all
 * stores" flags. The form adds chosen stores for one brand, each brand row's checkbox adds a whole
 * brand, and the header checkbox adds everything; delete buttons in the nested store grids remove
 * single stores. Every successful change reloads with LoadDataAsync, clears the selection with
 * ClearList, then calls updateTreeViewUser, in that order, so the cached copy is built from fresh
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Client.Pages.Admin
{
    /// <summary>
    /// The ":int" constraint binds only integer segments, so a non-numeric id does not route to
    /// this page.
    /// </summary>
    [Route("/admin/manage-stores/{_userIdPermisions:int}")]
    public class ManageStoresAccess : ComponentBase
    {
        /// <summary>
        /// The user whose access is shown and edited; it is sent as User in every request this page
        /// makes.
        /// </summary>
        [Parameter]
        public int _userIdPermisions { get; set; } //user updated or with permissions
        /// <summary>
        /// The acting user, sent as Auditory and compared with _userIdPermisions in
        /// updateTreeViewUser.
        /// </summary>
        [Parameter]
        public int _userId { get; set; } //user logued
        /// <summary>
        /// When false, the form and the delete column are hidden and both assign checkboxes are
        /// disabled.
        /// </summary>
        [Parameter]
        public bool _localPermission { get; set; }
        [Inject]
        IFranchisesService _franServices { get; set; }
        [Inject]
        private DialogService _DialogService { get; set; } = default!;
        [Inject]
        IAuthService _authService { get; set; }
        [Inject]
        IToastService _toastService { get; set; }
        [Inject]
        NavigationManager _navigationManager { get; set; }
        [Inject]
        ILocalStorageService _localStorage { get; set; }
        [Inject]
        CustomAuthStateProvider _stateProvider { get; set; }
        [Inject]
        IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// Brand dropdown options; every brand is listed here, including brands the user already
        /// has stores in.
        /// </summary>
        [Parameter]
        public List<BrandViewModel> _brands { get; set; } = new List<BrandViewModel>();
        /// <summary>
        /// Full store catalogue. The dropdown options, AllStoresAssign and _hasAllStores all come
        /// from it, so with an empty list no store can be picked and a brand the user has 3 stores
        /// in compares 3 against 0.
        /// </summary>
        [Parameter]
        public List<StoreViewModel> _stores { get; set; } = new List<StoreViewModel>();
        /// <summary>
        /// Brands returned for the edited user, each carrying only that user's stores; this is the
        /// main grid's data and what updateTreeViewUser caches.
        /// </summary>
        List<BrandViewModel> _UserBrands = new List<BrandViewModel>();
        List<StoreViewModel> _UserStores = new List<StoreViewModel>();
        /// <summary>
        /// Store ids already held by the user, used to leave those stores out of the dropdown
        /// choices.
        /// </summary>
        List<int> _storesUserId = new List<int>();
        List<StoreViewModel> _storesFiltered = new List<StoreViewModel>();
        /// <summary>
        /// Doubles as the form model and the request body for ProcessStoresPermissions. Brand null
        /// means nothing is selected, a brand id picks one brand, and AssignAllStores sets 0.
        /// </summary>
        UserStoreAccessViewModel _UserStoreModel = new UserStoreAccessViewModel();
        /// <summary>
        /// One request object reused by every delete; DeleteStore overwrites both fields each time.
        /// </summary>
        RemoveUserStoreRequest _requestRemoveStore = new RemoveUserStoreRequest();
        /// <summary>
        /// Starts true so the grid shows its loading state until the first load ends.
        /// </summary>
        bool _isLoading = true;
        bool _hasAllStores;

        /// <summary>
        /// Runs once; a later change of the route id does not trigger another load here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadDataAsync();
        }
        /// <summary>
        /// Flags are derived from counts, not ids. For a brand with 10 catalogue stores, a user
        /// holding 10 gets AllStoresAssign true and a user holding 9 gets false.
        /// </summary>
        private async Task LoadDataAsync()
        {
            _isLoading = true;
            GetBrandsByUserRequest _requestBrandUser = new GetBrandsByUserRequest();
            _requestBrandUser.User = _userIdPermisions;
            var brandByuser = await _franServices.GetBrandsByUser(_requestBrandUser);
            _UserBrands = brandByuser.Data;
            // Cleared first so repeated loads after each change do not duplicate stores.
            _UserStores.Clear();
            foreach (var brand in _UserBrands)
            {
                _UserStores.AddRange(brand.Stores);

                brand.AllStoresAssign = brand.Stores.Count() == _stores.Where(w => w.BrandId == brand.BrandId).Count();
            }

            _storesUserId = _UserStores.Select(s => s.StoreId).ToList();


            _isLoading = false;
            // Resets the form model to the edited user with no brand; Stores is left as it is, so
            // callers run ClearList afterwards.
            _UserStoreModel.Auditory = _userId;
            _UserStoreModel.User = _userIdPermisions;
            _UserStoreModel.Brand = null;

            // True when the user's store count equals the catalogue's, e.g. 40 of 40; it drives
            // the header checkbox.
            _hasAllStores = _stores.Count() == _UserStores.Count();
        }

        /// <summary>
        /// Runs on the brand dropdown's Change after the new value is written. The store selection
        /// and options are cleared first, so clearing the brand leaves an empty store list.
        /// </summary>
        void OnBrandChange(object selectedValue)
        {
            ClearList();
            if (selectedValue != null)
            {
                var brandId = Convert.ToInt32(selectedValue);
                // For brand 3 with stores 101, 102 and 103 where the user has 102, the options are
                // 101 and 103, ordered by store number.
                _storesFiltered = _stores.Where(w=>w.BrandId == brandId && !_storesUserId.Contains(w.StoreId)).OrderBy(o=>o.StoreNumber).ToList();
            }
        }


        /// <summary>
        /// Called by the store dropdown for its data when the user types a filter. The brand comes
        /// from the bound model value, not from the arguments.
        /// </summary>
        void LoadData(LoadDataArgs args)
        {
            // With no filter text, the list is every store of the currently selected brand that
            // the user does not have yet, as OnBrandChange builds it.
            var result = _stores.Where(w => w.BrandId == _UserStoreModel.Brand && !_storesUserId.Contains(w.StoreId)).ToList();
            if (!string.IsNullOrEmpty(args.Filter))
            {
                // Filtering narrows that list, so a shorter filter brings stores back. Store
                // numbers are matched as text, for example filter "12" matches store 1205.
                // Matching ignores case.
                result = result.Where(c => (c.StoreNumber.ToString().ToLower().Contains(args.Filter.ToLower())) || (c.StoreName.ToLower().Contains(args.Filter.ToLower()))).ToList();
            }

            _storesFiltered = result.OrderBy(o=>o.StoreNumber).ToList();

            // Queues a re-render so the dropdown shows the new list; the call is not awaited.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Submit handler of the template form, which runs once the required brand validator
        /// passes. It sends the chosen brand and store ids. LoadDataAsync runs before
        /// updateTreeViewUser so the cached brands include the new stores, and ClearList runs after
        /// it because LoadDataAsync does not reset Stores.
        /// </summary>
        private async Task HandleRegistration(UserStoreAccessViewModel _formData)
        {
            var result = await _franServices.ProcessStoresPermissions(_formData);
            if (result.Success)
            {
                await LoadDataAsync();
                ClearList();
                await updateTreeViewUser();
                _toastService.ShowSuccess("Stores Added successfully.");
            }
            else
            {
                // On failure the selection is kept, so the same request can be submitted again.
                _toastService.ShowError(result.Message);
            }


        }
        /// <summary>
        /// Fills the shared request, then asks for confirmation. Confirm returns a nullable bool,
        /// so closing the dialog without a choice counts the same as "No".
        /// </summary>
        private async Task DeleteStore(StoreViewModel StoreData)
        {
            _requestRemoveStore.Store = StoreData.StoreId;
            _requestRemoveStore.User = _userIdPermisions;

            var confirmResult = await _DialogService.Confirm($"Are you sure to delete the '{StoreData.StoreNumber} - {StoreData.StoreName}' from this user?", "Stores", new ConfirmOptions { OkButtonText = "Yes", CancelButtonText = "No" });
            if (confirmResult == true)
            {
                var result = await _franServices.DeleteStoreUser(_requestRemoveStore);
                if (result.Success)
                {
                    await LoadDataAsync();
                    await updateTreeViewUser();
                    _toastService.ShowSuccess("Stores Removed successfully.");
                }
                else
                {
                    // A failed delete shows a warning and leaves the grid as it was.
                    _toastService.ShowWarning(result.Message);
                }
            }
        }
        /// <summary>
        /// Change handler of a brand row's checkbox, given the new checked state and that row's
        /// BrandId. The model's brand is set either way, but only a checked box sends a request. On
        /// success the whole brand's stores are added through the same service call the form uses.
        /// </summary>
        private async Task AssignBrand(bool _allStoresCheckbox, int _brandId)
        {
            _UserStoreModel.Brand = _brandId;
            _UserStoreModel.User = _userIdPermisions;
            _UserStoreModel.Auditory = _userId;

            if (_allStoresCheckbox)
            {
                // Get Everything
                await _jsRuntime.InvokeVoidAsync("ShowLoading");
                var response = await _franServices.ProcessStoresPermissions(_UserStoreModel);
                await _jsRuntime.InvokeVoidAsync("ShowLoading", true);
                if (response.Success)
                {
                    await LoadDataAsync();
                    ClearList();
                    await updateTreeViewUser();
                    _toastService.ShowSuccess("All Stores Added successfully.");
                    _UserStoreModel.Brand = null;
                }
                else
                {
                    _toastService.ShowError(response.Message);
                }

            }

        }

        /// <summary>
        /// Header checkbox handler; it differs from AssignBrand only in sending Brand 0 rather than
        /// a brand id, through the same service call.
        /// </summary>
        private async Task AssignAllStores(bool _allStoresCheckbox)
        {
            _UserStoreModel.Brand = 0;
            _UserStoreModel.User = _userIdPermisions;
            _UserStoreModel.Auditory = _userId;

            if (_allStoresCheckbox)
            {
                // Get Everything
                await _jsRuntime.InvokeVoidAsync("ShowLoading");
                var response = await _franServices.ProcessStoresPermissions(_UserStoreModel);
                await _jsRuntime.InvokeVoidAsync("ShowLoading", true);
                if (response.Success)
                {
                    await LoadDataAsync();
                    ClearList();
                    await updateTreeViewUser();
                    _toastService.ShowSuccess("All Stores Added successfully.");
                    _UserStoreModel.Brand = null;
                }
                else
                {
                    _toastService.ShowError(response.Message);
                }
            }

        }
        /// <summary>
        /// Assigns fresh lists, which empties both the selected store ids and the store options.
        /// </summary>
        void ClearList()
        {
            _UserStoreModel.Stores = new List<int>();
            _storesFiltered = new List<StoreViewModel>();
        }
        /// <summary>
        /// Runs only when users edit their own access. It stores _UserBrands as a JSON string under
        /// the user-stores key, then calls the page script updateTreeview, so it must follow
        /// LoadDataAsync.
        /// </summary>
        async Task updateTreeViewUser()
        {
            if (_userId == _userIdPermisions)
            {
                await _localStorage.SetItemAsync(QuanoRia.Royalty.Shared.Constants.Storage.StorageConstants.Local.UserStores, System.Text.Json.JsonSerializer.Serialize(_UserBrands));
                await _jsRuntime.InvokeVoidAsync("updateTreeview");
            }

        }

        /// <summary>
        /// Sequence numbers are fixed constants that Blazor's diff uses to match frames between
        /// renders; keep each one tied to its position. Five divs open before the form and four
        /// close after it. The grid row therefore sits inside the outer col-12 div, below the card,
        /// and the last CloseElement closes that outer div.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card p-0");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body p-0");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12");

            builder.OpenComponent<RadzenTemplateForm<UserStoreAccessViewModel>>(10);
            builder.AddAttribute(11, "class", "p-3");
            builder.AddAttribute(12, "Data", _UserStoreModel);
            builder.AddAttribute(13, "Submit", EventCallback.Factory.Create<UserStoreAccessViewModel>(this, HandleRegistration));
            builder.AddAttribute(14, "autocomplete", "off");
            // The form is not rendered for users without _localPermission.
            builder.AddAttribute(15, "Visible", _localPermission);
            // The EditContext argument is unused; the method group becomes the fragment.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildAccessForm));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "row");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "col-12");

            builder.OpenComponent<RadzenDataGrid<BrandViewModel>>(89);
            builder.AddAttribute(90, "Data", _UserBrands);
            builder.AddAttribute(91, "class", "");
            // Single expand mode keeps at most one brand's store grid open at a time.
            builder.AddAttribute(92, "ExpandMode", DataGridExpandMode.Single);
            builder.AddAttribute(93, "IsLoading", _isLoading);
            builder.AddAttribute(94, "AllowFiltering", true);
            builder.AddAttribute(95, "AllowSorting", true);
            builder.AddAttribute(96, "AllowPaging", true);
            builder.AddAttribute(97, "ShowPagingSummary", true);
            builder.AddAttribute(98, "PageSize", 10);
            builder.AddAttribute(99, "FilterMode", FilterMode.Advanced);
            builder.AddAttribute(100, "GridLines", DataGridGridLines.Both);
            builder.AddAttribute(101, "Responsive", true);
            // Each expanded brand row renders the nested store grid built by BuildBrandStores.
            builder.AddAttribute(102, "Template", (RenderFragment<BrandViewModel>)BuildBrandStores);
            builder.AddAttribute(143, "Columns", (RenderFragment)BuildBrandColumns);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the form body: a required brand dropdown, a multi-select of that brand's stores
        /// not yet held, and Submit and Cancel buttons.
        /// </summary>
        private void BuildAccessForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "form-row");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "form-group col-md-6");
            builder.AddMarkupContent(21, "<label for=\"ddBrand\">Brands:<b class=\"text-danger\">*</b></label>");
            builder.OpenComponent<RadzenDropDown<int?>>(22);
            builder.AddAttribute(23, "id", "ddBrand");
            builder.AddAttribute(24, "AllowClear", true);
            builder.AddAttribute(25, "Data", _brands);
            builder.AddAttribute(26, "TextProperty", "BrandName");
            builder.AddAttribute(27, "ValueProperty", "BrandId");
            builder.AddAttribute(28, "InputAttributes", new Dictionary<string, object> { { "id", "ddBrand" } });
            builder.AddAttribute(29, "AllowFiltering", true);
            builder.AddAttribute(30, "EmptyText", "Select Stores");
            builder.AddAttribute(31, "Value", _UserStoreModel.Brand);
            // ValueChanged writes the choice into the model before Change runs OnBrandChange, so
            // both see the same brand.
            builder.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _UserStoreModel.Brand = value));
            builder.AddAttribute(33, "ValueExpression", (Expression<Func<int?>>)(() => _UserStoreModel.Brand));
            builder.AddAttribute(34, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(35, "Style", "display: block; max-width: 400px;");
            builder.AddAttribute(36, "Class", "w-100");
            builder.AddAttribute(37, "Change", EventCallback.Factory.Create<object>(this, OnBrandChange));
            // Each item comes as dynamic and is assigned to BrandViewModel, which holds because
            // Data is _brands; it shows "code - name".
            builder.AddAttribute(38, "Template", (RenderFragment<dynamic>)(data => content =>
            {
                BrandViewModel brand = data;
                content.AddContent(39, brand.BrandCode);
                content.AddContent(40, " - ");
                content.AddContent(41, brand.BrandName);
            }));
            // The validator below finds the dropdown by this name.
            builder.AddAttribute(42, "Name", "ddBrand");
            builder.CloseComponent();
            // Blocks Submit while Brand is null, so HandleRegistration always gets a brand.
            builder.OpenComponent<RadzenRequiredValidator>(43);
            builder.AddAttribute(44, "Component", "ddBrand");
            builder.AddAttribute(45, "Text", "Brand field is required");
            builder.AddAttribute(46, "Style", "position: absolute");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "form-group col-md-6");
            builder.AddMarkupContent(50, "<label for=\"ddStores\">Stores:</label>");
            // A multi-select whose values are StoreId ints, stored straight into the model's
            // Stores list.
            builder.OpenComponent<RadzenDropDown<List<int>>>(51);
            builder.AddAttribute(52, "id", "ddStores");
            builder.AddAttribute(53, "AllowClear", true);
            builder.AddAttribute(54, "Multiple", true);
            builder.AddAttribute(55, "AllowFiltering", true);
            // With LoadData set, the dropdown's options come from _storesFiltered, which LoadData
            // rewrites on each filter change.
            builder.AddAttribute(56, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, LoadData));
            builder.AddAttribute(57, "Data", _storesFiltered);
            builder.AddAttribute(58, "TextProperty", "StoreName");
            builder.AddAttribute(59, "ValueProperty", "StoreId");
            builder.AddAttribute(60, "InputAttributes", new Dictionary<string, object> { { "id", "ddStores" } });
            builder.AddAttribute(61, "EmptyText", "Select Stores");
            builder.AddAttribute(62, "Value", _UserStoreModel.Stores);
            builder.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<List<int>>(this, value => _UserStoreModel.Stores = value));
            builder.AddAttribute(64, "ValueExpression", (Expression<Func<List<int>>>)(() => _UserStoreModel.Stores));
            builder.AddAttribute(65, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(66, "FilterOperator", StringFilterOperator.StartsWith);
            builder.AddAttribute(67, "Style", "display: block;width: 100%; max-width: 400px;");
            builder.AddAttribute(68, "Template", (RenderFragment<dynamic>)(data => content =>
            {
                // Casts the dynamic item to StoreViewModel to show "number - name".
                StoreViewModel store = data;
                content.AddContent(69, store.StoreNumber);
                content.AddContent(70, " - ");
                content.AddContent(71, store.StoreName);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "form-group my-3");
            builder.OpenComponent<RadzenButton>(75);
            builder.AddAttribute(76, "ButtonType", Radzen.ButtonType.Submit);
            builder.AddAttribute(77, "Text", "Submit");
            builder.CloseComponent();
            builder.OpenComponent<RadzenButton>(79);
            builder.AddAttribute(80, "ButtonType", Radzen.ButtonType.Button);
            builder.AddAttribute(81, "ButtonStyle", Radzen.ButtonStyle.Light);
            builder.AddAttribute(82, "Text", "Cancel");
            // Cancel closes the open Radzen dialog with result false; it does not reset the form.
            builder.AddAttribute(83, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => _DialogService.Close(false)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Returns the expanded-row content for one brand: a compact grid of the stores the user
        /// holds in it. The Actions column holds a delete button and is shown only with
        /// _localPermission.
        /// </summary>
        private RenderFragment BuildBrandStores(BrandViewModel brand)
        {
            return builder =>
            {
                builder.OpenComponent<RadzenDataGrid<StoreViewModel>>(103);
                builder.AddAttribute(104, "Data", brand.Stores);
                builder.AddAttribute(105, "Density", Density.Compact);
                builder.AddAttribute(106, "AllowSorting", true);
                builder.AddAttribute(107, "FilterMode", FilterMode.Advanced);
                builder.AddAttribute(108, "AllowPaging", true);
                builder.AddAttribute(109, "PageSize", 10);
                builder.AddAttribute(110, "AllowFiltering", true);
                builder.AddAttribute(111, "GridLines", DataGridGridLines.Both);
                builder.AddAttribute(112, "Responsive", true);
                builder.AddAttribute(114, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(115);
                    columns.AddAttribute(116, "Property", nameof(StoreViewModel.StoreNumber));
                    columns.AddAttribute(117, "Title", "Store Number");
                    columns.CloseComponent();
                    columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(119);
                    columns.AddAttribute(120, "Property", nameof(StoreViewModel.StoreName));
                    columns.AddAttribute(121, "Title", "Store Name");
                    columns.CloseComponent();
                    columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(123);
                    columns.AddAttribute(124, "Property", nameof(StoreViewModel.StoreCode));
                    columns.AddAttribute(125, "Title", "Store Code");
                    columns.CloseComponent();
                    columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(127);
                    columns.AddAttribute(128, "Property", nameof(StoreViewModel.Country));
                    columns.AddAttribute(129, "Title", "Country");
                    columns.CloseComponent();
                    columns.OpenComponent<RadzenDataGridColumn<StoreViewModel>>(131);
                    columns.AddAttribute(132, "Property", nameof(StoreViewModel.StoreId));
                    columns.AddAttribute(133, "Title", "Actions");
                    columns.AddAttribute(134, "Filterable", false);
                    columns.AddAttribute(135, "Sortable", false);
                    columns.AddAttribute(136, "Visible", _localPermission);
                    columns.AddAttribute(137, "Template", (RenderFragment<StoreViewModel>)(data => cell =>
                    {
                        cell.OpenComponent<RadzenButton>(138);
                        cell.AddAttribute(139, "ButtonStyle", ButtonStyle.Danger);
                        cell.AddAttribute(140, "Icon", "delete_forever");
                        cell.AddAttribute(141, "Text", "Delete");
                        // Captures that row's store; the lambda returns DeleteStore's task, so the
                        // EventCallback awaits it before re-rendering.
                        cell.AddAttribute(142, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteStore(data)));
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Brand grid columns: code, name, and an assign column whose header checkbox covers every
        /// store and whose cells cover one brand each.
        /// </summary>
        private void BuildBrandColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<BrandViewModel>>(144);
            builder.AddAttribute(145, "Property", nameof(BrandViewModel.BrandCode));
            builder.AddAttribute(146, "Title", "Brand Code");
            builder.CloseComponent();
            builder.OpenComponent<RadzenDataGridColumn<BrandViewModel>>(148);
            builder.AddAttribute(149, "Property", nameof(BrandViewModel.BrandName));
            builder.AddAttribute(150, "Title", "Brand Name");
            builder.CloseComponent();
            builder.OpenComponent<RadzenDataGridColumn<BrandViewModel>>(152);
            builder.AddAttribute(153, "Property", nameof(BrandViewModel.BrandId));
            builder.AddAttribute(154, "Title", "Assign All Stores");
            builder.AddAttribute(155, "Filterable", false);
            builder.AddAttribute(156, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenCheckBox<bool>>(157);
                header.AddAttribute(158, "Value", _hasAllStores);
                header.AddAttribute(159, "Name", "ChkAllStores");
                // Value is bound one way. After a successful request LoadDataAsync recomputes
                // _hasAllStores, and the next render shows that value.
                header.AddAttribute(160, "Change", EventCallback.Factory.Create<bool>(this, args => AssignAllStores(args)));
                header.AddAttribute(161, "Disabled", !_localPermission);
                header.CloseComponent();
                header.OpenComponent<RadzenLabel>(163);
                header.AddAttribute(164, "Text", "Assign All Stores");
                header.AddAttribute(165, "Component", "ChkAllStores");
                header.AddAttribute(166, "Style", "margin-left: 8px; vertical-align: middle;");
                header.CloseComponent();
            }));
            builder.AddAttribute(167, "Template", (RenderFragment<BrandViewModel>)(data => cell =>
            {
                cell.OpenComponent<RadzenCheckBox<bool>>(168);
                cell.AddAttribute(169, "Value", data.AllStoresAssign);
                // The brand code is appended so each row's checkbox gets its own name.
                cell.AddAttribute(170, "Name", "ChkAllStores_" + data.BrandCode);
                // Passes the new checked state and this row's brand to AssignBrand.
                cell.AddAttribute(171, "Change", EventCallback.Factory.Create<bool>(this, args => AssignBrand(args, data.BrandId)));
                cell.AddAttribute(172, "Disabled", !_localPermission);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
