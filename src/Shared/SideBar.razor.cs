/*
 * Renders the sidebar: logo, the user's full name, a logout link, a store search box, admin links,
 * and a StoresTreeView of brands and their stores. On initialization, a user with a positive id
 * triggers LoadDataAsync. That method refreshes user data from the API and sets the page flags. It
 * then fills UserBrands from JSON in local storage, taking the login-as list while IsLoggedAs is
 * set, or calls LoadLocations when no list is usable. UserBrandsFilter holds the full list, and
 * each keystroke in the search box rebuilds UserBrands from it, so clearing the search brings
 * every brand back.
 */
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared.Components;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Authorization;
using System.Text.Json;
using System.Reflection.Metadata.Ecma335;
using System.Security.Claims;
using QuanoRia.Royalty.Client.Extensions;

namespace QuanoRia.Royalty.Client.Shared
{


    [Authorize]
    public class SideBar : ComponentBase
    {
        /// <summary>
        /// Filled from the API-refreshed user data in LoadDataAsync; null before that, so the name
        /// paragraph renders empty.
        /// </summary>
        private string _userFullName;

        [Inject]
        private IFranchisesService _franchiseServices { get; set; }

        [Inject] private IAuthService _authService { get; set; }

        [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }

        [Inject] private NavigationManager _navigationManager { get; set; }

        [Inject] Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }

        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        public UserApplicationData _loggedUser { get; set; }


        /// <summary>
        /// The list handed to the tree view; the search handler replaces it with filtered copies.
        /// </summary>
        List<BrandViewModel> UserBrands { get; set; } = new();
        /// <summary>
        /// The full list that every search runs against. Filtering builds new BrandViewModel
        /// objects, so searches leave this list and its brands unchanged.
        /// </summary>
        List<BrandViewModel> UserBrandsFilter { get; set; } = new();

        /// <summary>
        /// Current search text, written back into the input's value on each render.
        /// </summary>
        private string searchStore { get; set; }

        int userId;


        /// <summary>
        /// Set to the store restored from StoreSelected in LoadDataAsync; storeCode keeps the
        /// Base64 text it was decoded from.
        /// </summary>
        object selection;
        string storeCode;

        /// <summary>
        /// True while the search text is non-blank; passed to the tree view.
        /// </summary>
        bool isFiltering = false;

        bool isLoading = false;

        /// <summary>
        /// Both copied from the user data in LoadDataAsync and false until then, so early renders
        /// hide the admin links and leave out the tree view.
        /// </summary>
        private bool _hasAdminPages;
        private bool _hasStoresPages;

        /// <summary>
        /// Sequence numbers are fixed per position, including 39–42 of the conditional tree view,
        /// so diffing stays stable whether or not the tree is rendered; keep them unchanged when
        /// editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "brand-logo");
            builder.AddMarkupContent(2, "<a href=\"/\" class=\"brand-link text-center d-flex border-bottom-0\"><img src=\"images/QuanoRiasLogo.png\" alt=\"QuanoRia Logo\" class=\"img img-responsive logo\" styles=\"width: 85px; height: 100%;\"></a>\r\n    ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "brand-link d-flex user-info-container border-bottom-0");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "info mx-auto username-side-container");
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "text-center my-0 username-side");
            builder.AddContent(9, _userFullName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n    ");

            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "href", "#");
            builder.AddAttribute(13, "class", "brand-link d-flex border-bottom-0 logout-container");
            // Clicking the logout icon runs Logout.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
            builder.AddMarkupContent(15, "<img b-qpyzu5obi2 src=\"images/icons/ionic-md-log-out.png\" alt=\"Log out\" class=\"img img-responsive my-2\" style=\"width: 25px; height: 25px;\">");
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n\r\n    ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "brand-link d-flex w-100 search-container");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "stores-searcher mx-3");
            builder.OpenElement(21, "input");
            builder.AddAttribute(22, "type", "text");
            builder.AddAttribute(23, "class", "form-control");
            builder.AddAttribute(24, "id", "txtSeachStores");
            builder.AddAttribute(25, "placeholder", "Search");
            builder.AddAttribute(26, "value", searchStore);
            // Each keystroke runs KeyboardEventHandler, which stores the text in searchStore and
            // refilters UserBrands.
            builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, KeyboardEventHandler));
            builder.AddAttribute(28, "bind:after", "KeyboardEventHandler");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n\r\n\r\n\r\n");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "sidebar my-2 overflow-hiddenss sidebar os-host os-theme-light os-host-overflow os-host-overflow-y os-host-resize-disabled os-host-scrollbar-horizontal-hidden os-host-transition");
            builder.OpenElement(32, "nav");
            builder.AddAttribute(33, "id", "sidebar-menu");
            // The admin links are always emitted; without admin pages the nav only gets d-none, so
            // it is hidden by CSS rather than left out.
            builder.AddAttribute(34, "class", "mt-2 " + (!_hasAdminPages ? "d-none" : ""));
            builder.AddMarkupContent(35, "<ul class=\"nav nav-pills nav-sidebar\" data-widget=\"treeview\" role=\"menu\" data-accordion=\"false\"><li class=\"nav-item text-center\"><a href=\"admin/users\" class=\"nav-link text-bold\"><i class=\"nav-icon fas fa-user\"></i>\r\n                    <p>\r\n                        Admin Users\r\n                    </p></a></li>\r\n            <li class=\"nav-item text-center\"><a href=\"admin/stores\" class=\"nav-link text-bold\"><i class=\"nav-icon fas fa-store-alt\"></i>\r\n                    <p>\r\n                        Admin Store\r\n                    </p></a></li>\r\n            <li class=\"nav-item text-center\"><a href=\"admin/sync-history\" class=\"nav-link text-bold\"><i class=\"nav-icon fas fa-sync\"></i>\r\n                    <p>\r\n                        Sync History\r\n                    </p></a></li></ul>");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    \r\n    ");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "user-panels");
            // The tree view gets the current UserBrands list along with the filtering and loading
            // flags; search replaces that list on each keystroke, so the tree receives a new
            // parameter value.
            if (_hasStoresPages)
            {
                builder.OpenComponent<StoresTreeView>(39);
                builder.AddAttribute(40, "UserBrands", UserBrands);
                builder.AddAttribute(41, "isFiltering", isFiltering);
                builder.AddAttribute(42, "_loading", isLoading);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n");
            builder.AddMarkupContent(44, "<div><nav id=\"nav-logout\" class=\"mt-2 fixed-bottoms\"><ul class=\"nav nav-pills nav-sidebar flex-column\"><li class=\"nav-item text-center\"></li></ul></nav></div>");
        }

        protected override async Task OnInitializedAsync()
        {
            _loggedUser = await _stateProvider.GetLoggedUserData(refreshFromApi: false);
            // Users with an id of zero or less get no data: the flags stay false, so no admin
            // links or tree appear, and the name stays empty.
            if (_loggedUser.UserId > 0)
            {
                await LoadDataAsync();
            }
        }

        private async Task LoadDataAsync()
        {
            // The API-refreshed data supplies only the full name; the two page flags come from the
            // earlier non-refreshed _loggedUser.
            var loggedData = await _stateProvider.GetLoggedUserData(refreshFromApi: true);

            _hasAdminPages = _loggedUser.HasAdminPages;
            _hasStoresPages = _loggedUser.HasStoreDetailPages;

            _userFullName = loggedData.FullName;


            #region Load locations by User            
            isLoading = true;

            string jsonString = await _localStorage.GetItemAsync<string>(StorageConstants.Local.UserStores);

            string jsonStringLoginAs = await _localStorage.GetItemAsync<string>(StorageConstants.Local.UserStoresLoginAs);

            var identityProvider = await _localStorage.GetItemAsync<string>(StorageConstants.Local.IdentityProvider);

            // The login-as list replaces the regular one only when IsLoggedAs is set and that list
            // is non-empty; otherwise the regular UserStores list is used.
            if (_loggedUser.IsLoggedAs && !string.IsNullOrEmpty(jsonStringLoginAs))
            {
                jsonString = jsonStringLoginAs;
            }

            // The stored list is used only if it is non-empty and the user has store pages; in
            // every other case LoadLocations decides whether to call the API.
            if ((!string.IsNullOrEmpty(jsonString)) && _hasStoresPages)
            {
                // Default serializer options on both sides: LoadLocations writes this entry with
                // the same defaults, so property names match.
                UserBrands = JsonSerializer.Deserialize<List<BrandViewModel>>(jsonString);
                // Both fields point to the same list at this point; the search handler later swaps
                // only UserBrands.
                UserBrandsFilter = UserBrands;

                //Expand brand from store selected before
                // StoreSelected holds the Base64 text of the numeric store id. Its brand is
                // expanded and the store preselected, so the tree reopens where the user left it.
                // Text that does not decode to an integer throws here.
                storeCode = await _localStorage.GetItemAsync<string>(StorageConstants.Local.StoreSelected);
                if (storeCode != null)
                {
                    var storeId = Convert.ToInt32(Utils.Base64Decode(storeCode));

                    // Searches the stores of all brands for the decoded id and takes the first
                    // match; with no match nothing is expanded or selected.
                    var storeSelected = UserBrands.SelectMany(s => s.Stores).ToList().Where(w => w.StoreId == storeId).FirstOrDefault();
                    if (storeSelected != null)
                    {
                        var index = UserBrands.FindIndex(w => w.BrandId == storeSelected.BrandId);

                        // This changes the shared brand object, so the expansion also shows in
                        // UserBrandsFilter.
                        UserBrands[index].Expanded = true;
                        selection = storeSelected;
                    }
                }
                //End expand brand
            }
            else
            {
                await LoadLocations();
            }

            isLoading = false;
            #endregion

        }

        /// <summary>
        /// Filters stores by whether their "StoreNumber - StoreName" text, lowercased, contains the
        /// lowercased search text. For example, store 105 named "Main St" becomes "105 - main st",
        /// which matches "5 - m". Brands without a matching store are dropped. Kept brands get only
        /// their matching stores and are expanded. Empty text matches every store.
        /// </summary>
        private async Task KeyboardEventHandler(ChangeEventArgs e)
        {
            try
            {
                if (e.Value != null)
                {
                    searchStore = e.Value.ToString();

                    isFiltering = searchStore.Trim() == "" ? false : true;

                    var StoresResults = UserBrandsFilter.SelectMany(s => s.Stores).ToList().Where(w => (w.StoreNumber.ToString() + " - " + w.StoreName).ToLower().Contains(searchStore.ToLower())).ToList();


                    var brandsIds = StoresResults.Select(s => s.BrandId).ToList();

                    // Builds new brand objects instead of changing the ones in UserBrandsFilter,
                    // so the full list stays intact for the next keystroke.
                    UserBrands = UserBrandsFilter.Select(s => new BrandViewModel()
                    {
                        BrandId = s.BrandId,
                        BrandName = s.BrandName,
                        BrandCode = s.BrandCode,
                        Stores = StoresResults.Where(w => w.BrandId == s.BrandId).ToList(),
                        Expanded = true

                    }).Where(w => brandsIds.Contains(w.BrandId)).ToList();
                }
                else
                {
                    // A null value restores the full list without filtering.
                    isFiltering = false;
                    UserBrands = UserBrandsFilter;
                }

                await Task.Delay(100);

            }

            catch (Exception ex)
            {
                // On any exception the tree is emptied and the message written to the console;
                // UserBrandsFilter is kept, so the next keystroke can rebuild the list.
                UserBrands = new List<BrandViewModel>();
                Console.WriteLine(ex.Message);
            }
        }

        private void AdminStore()
        {
            // forceLoad makes the browser do a full page load of the URL instead of client-side
            // routing; AdminUser below works the same way.
            _navigationManager.NavigateTo("admin/stores", forceLoad: true);
        }

        private void AdminUser()
        {
            _navigationManager.NavigateTo("admin/users", forceLoad: true);
        }

        /// <summary>
        /// Signs out through the auth service first, then moves to account/logout through
        /// client-side routing.
        /// </summary>
        private async void Logout()
        {
            await _authService.Logout();

            _navigationManager.NavigateTo("account/logout", forceLoad: false, replace: false);
        }


        /// <summary>
        /// Fills the brand lists from the API when the stored list could not be used.
        /// </summary>
        public async Task LoadLocations()
        {
            var authState = await _stateProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            var identityProvider = await _localStorage.GetItemAsStringAsync(StorageConstants.Local.IdentityProvider);
            // The API is called only for Azure SAML sign-in, and only while no brands are loaded.
            // The result is cached under UserStores, so the next load reads local storage instead,
            // and it is also the full list that the search filters.
            if (identityProvider == StorageConstants.Local.ProviderAzureSaml && UserBrands.Count() == 0)
            {
                // The user id comes from the authentication state's claims and must be numeric, or
                // the conversion throws.
                int userId = Convert.ToInt32(user.GetUserId());

                var response = await _franchiseServices.GetBrandsByUser(new GetBrandsByUserRequest { User = userId });
                // Both fields point to the API result, so the search starts from the full list.
                UserBrands = UserBrandsFilter = response.Data;

                await _localStorage.SetItemAsync(StorageConstants.Local.UserStores, JsonSerializer.Serialize(response.Data));
            }
        }


    }
}
