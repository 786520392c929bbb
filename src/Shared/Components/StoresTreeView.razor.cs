/*
 * Renders a refresh button above one of three views: a two-level tree of brands and their stores,
 * a spinner while the parent marks it loading, or a "No stores found" message when the brand list
 * is empty. Refresh reads the brand list as JSON from local storage, preferring the login-as copy,
 * then restores the remembered store as the tree selection and marks its brand expanded. Picking a
 * store in the tree writes its encoded id back to local storage. Clicking a brand or store label
 * navigates to that brand's or store's route. The selection field is shared by the tree binding,
 * OnChange and RefreshStores.
 */
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    public class StoresTreeView : ComponentBase
    {
        /// <summary>
        /// This is added as a valueless attribute on every rendered element, so style rules scoped
        /// by this attribute apply to them.
        /// </summary>
        private const string CssScope = "b-kp1hck6rvs";

        /// <summary>
        /// When true, every brand node opens expanded, whatever the number of brands.
        /// </summary>
        [Parameter] public bool isFiltering { get; set; }
        [Parameter] public List<BrandViewModel> UserBrands { get; set; } = new List<BrandViewModel>();
        /// <summary>
        /// While true, the tree area shows the Loading spinner instead; the refresh button still
        /// renders above it.
        /// </summary>
        [Parameter] public bool _loading { get; set; }

        [Inject] private IAuthService _authService { get; set; }
        [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        int userId = 0;
        /// <summary>
        /// The tree's bound value. The tree sets it through ValueChanged, and RefreshStores sets it
        /// when the remembered store is found. OnChange reads it to decide whether a store was
        /// picked.
        /// </summary>
        object selection;
        private string storeCode;
        private List<BrandViewModel> UserBrandsFilter { get; set; } = new List<BrandViewModel>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "store-tree my-3");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "text-right");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "id", "btnRefreshStores");
            builder.AddAttribute(8, "class", "btn btn-outline-light border-0");
            builder.AddAttribute(9, "type", "button");
            // The handler only reloads UserBrands and selection from local storage. An
            // EventCallback created with this component as receiver re-renders it once the
            // handler's task finishes, so the tree shows the new data.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshStores));
            builder.AddAttribute(11, CssScope);
            builder.AddMarkupContent(12, "<i class=\"fas fa-sync-alt\" " + CssScope + "></i>");
            builder.CloseElement();
            builder.CloseElement();

            if (_loading)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "row w-100");
                builder.AddAttribute(15, "style", "min-height: 95vh;");
                builder.AddAttribute(16, CssScope);
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "col-12 my-auto mx-auto text-center");
                builder.AddAttribute(19, CssScope);
                builder.OpenComponent<Loading>(20);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (UserBrands.Count() > 0)
            {
                // Brands open by default when filtering, or when at most one distinct BrandId
                // exists. For example, brand ids 3, 3 and 7 form two groups, so expand is false
                // unless filtering.
                bool expand = isFiltering ? isFiltering : UserBrands.GroupBy(g => g.BrandId).Count() <= 1;

                builder.OpenComponent<RadzenTree>(21);
                builder.AddAttribute(22, "Style", "width: 100%; max-heights: 465px");
                builder.AddAttribute(23, "Data", UserBrands);
                builder.AddAttribute(24, "Change", EventCallback.Factory.Create<TreeEventArgs>(this, OnChange));
                builder.AddAttribute(25, "class", "store-treeview");
                builder.AddAttribute(26, "Value", selection);
                // This binds the value by hand: the tree reports the clicked item, and the field
                // keeps it so the next render passes it back as Value and OnChange can read it.
                builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<object>(this, value => { selection = value; }));
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(treeBuilder =>
                {
                    treeBuilder.OpenComponent<RadzenTreeLevel>(29);
                    treeBuilder.AddAttribute(30, "TextProperty", "BrandName");
                    treeBuilder.AddAttribute(31, "ChildrenProperty", "Stores");
                    // A brand opens with the state computed above, or when it holds the remembered store.
                    treeBuilder.AddAttribute(32, "Expanded", new Func<object, bool>(data => expand || ((BrandViewModel)data).Expanded));
                    treeBuilder.AddAttribute(33, "Template", (RenderFragment<RadzenTreeItem>)(context => brandBuilder =>
                    {
                        var brand = context.Value as BrandViewModel;
                        brandBuilder.OpenElement(34, "label");
                        // Clicking a brand label navigates to the brand route built from its code.
                        // The same code is written raw into data-brand.
                        brandBuilder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowBrandDetails(brand.BrandCode)));
                        brandBuilder.AddAttribute(36, "data-brand", brand.BrandCode);
                        brandBuilder.AddAttribute(37, "class", "store-label");
                        brandBuilder.AddAttribute(38, CssScope);
                        brandBuilder.AddContent(39, brand.BrandName);
                        brandBuilder.CloseElement();
                    }));
                    treeBuilder.CloseComponent();
                    treeBuilder.AddMarkupContent(40, "\r\n                ");
                    treeBuilder.OpenComponent<RadzenTreeLevel>(41);
                    treeBuilder.AddAttribute(42, "TextProperty", "StoreName");
                    // Stores are leaves, so the tree draws no expander for them.
                    treeBuilder.AddAttribute(43, "HasChildren", new Func<object, bool>(store => false));
                    treeBuilder.AddAttribute(44, "Template", (RenderFragment<RadzenTreeItem>)(context => storeBuilder =>
                    {
                        var store = context.Value as StoreViewModel;
                        storeBuilder.OpenElement(45, "label");
                        // The route's second segment is the store number, not its id or code.
                        storeBuilder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowStoresDetails(store.BrandId, store.StoreNumber.ToString())));
                        // data-store carries the encoded StoreCode, whereas OnChange saves the
                        // encoded StoreId; these are different fields.
                        storeBuilder.AddAttribute(47, "data-store", QuanoRia.Royalty.Shared.Utils.Base64Encode(store.StoreCode.ToString()));
                        storeBuilder.AddAttribute(48, "class", "store-label");
                        storeBuilder.AddAttribute(49, CssScope);
                        storeBuilder.AddContent(50, store.StoreNumber.ToString() + " - " + store.StoreName);
                        storeBuilder.CloseElement();
                    }));
                    treeBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(51, "<h4 class=\"text-center\" style=\"color: #CCAC4B;\" " + CssScope + ">No stores found.</h4>");
            }
            builder.CloseElement();
        }

        private async Task OnChange()
        {
            // The tree can also select a brand. The as-cast gives null for a BrandViewModel, so
            // only store selections are saved.
            var selectedStore = selection as StoreViewModel;
            if (selectedStore != null)
            {
                // StoreId is saved as text passed through Utils.Base64Encode. RefreshStores
                // reverses this with Base64Decode and Convert.ToInt32, so the two steps must stay
                // paired.
                storeCode = QuanoRia.Royalty.Shared.Utils.Base64Encode(selectedStore.StoreId.ToString());
                await _localStorage.SetItemAsync(StorageConstants.Local.StoreSelected, storeCode);
            }
        }

        public void ShowStoresDetails(int brandId, string store)
        {
            // The brand code is looked up by the store's BrandId. First takes the earliest brand
            // carrying that id if several share it.
            var _brandCode = UserBrands.Where(w => w.BrandId == brandId).First().BrandCode;
            // Passing false for forceLoad keeps client-side routing, and false for replace adds a
            // new history entry instead of replacing the current one.
            _navigationManager.NavigateTo($"/{_brandCode}/{store}", false, false);
        }

        public void ShowBrandDetails(string _brandCode)
        {
            _navigationManager.NavigateTo($"/{_brandCode}", false, false);
        }
        public async Task RefreshStores()
        {
            string jsonString = await _localStorage.GetItemAsync<string>(StorageConstants.Local.UserStores);
            var _loginAs = await _localStorage.GetItemAsync<string>(StorageConstants.Local.UserStoresLoginAs);
            // A non-empty login-as store list takes precedence over the user's own list.
            if (!string.IsNullOrEmpty(_loginAs))
            {
                jsonString = _loginAs;
            }
            if (jsonString != null)
            {
                // This replaces the list the parent passed in. UserBrandsFilter then refers to the
                // same list instance, not a copy.
                UserBrands = JsonSerializer.Deserialize<List<BrandViewModel>>(jsonString);
                UserBrandsFilter = UserBrands;
                storeCode = await _localStorage.GetItemAsync<string>(StorageConstants.Local.StoreSelected);
                if (storeCode != null)
                {
                    // The decoded text is expected to be the integer written by OnChange.
                    var storeId = Convert.ToInt32(QuanoRia.Royalty.Shared.Utils.Base64Decode(storeCode));
                    // All stores of all brands are searched for the id. If no store matches,
                    // selection and brand expansion are left as they were.
                    var storeSelected = UserBrands.SelectMany(s => s.Stores).ToList().Where(w => w.StoreId == storeId).FirstOrDefault();
                    if (storeSelected != null)
                    {
                        var index = UserBrands.FindIndex(w => w.BrandId == storeSelected.BrandId);
                        // Setting Expanded lets the tree's Expanded callback open this brand even
                        // when expand is false, so the selected store is visible.
                        UserBrands[index].Expanded = true;
                        selection = storeSelected;
                    }
                }
            }
            else
            {
                // With no stored list, the next render shows "No stores found"; selection keeps
                // its previous value.
                UserBrands = new List<BrandViewModel>();
            }
        }
    }
}
