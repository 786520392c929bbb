/*
 * Builds the page shell for signed-in pages. It renders a top navbar with a menu toggle and the
 * LoginAs component, and an aside that hosts SideBar. A content wrapper shows PageTitle in its
 * header and the routed page (Body) in its main section, followed by the footer. A toast host and
 * Radzen's host component sit outside the wrapper. OnInitializedAsync reads the user data without
 * an API refresh and sets the adjustments-approval flag, which decides whether the dashboard label
 * appears in the navbar.
 */
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared.Components;
using QuanoRia.Royalty.Shared.Constants.Storage;
using Microsoft.Extensions.Options;
using System;
using Microsoft.JSInterop;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Client.Extensions;
using Radzen.Blazor;


namespace QuanoRia.Royalty.Client.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Stays false until OnInitializedAsync has read the claims. The first render, which can
        /// happen while initialization awaits, omits the label; it appears on the render that
        /// follows the completed task.
        /// </summary>
        private bool _hasAdjustmentsAproval;

        [Inject] private IAuthService _authService { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        [Inject] private NavigationManager _navigationManager { get; set; }

        [Inject] ILocalStorageService _localStorage { get; set; }

        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }

        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// User data read in OnInitializedAsync with refreshFromApi false; null until that await
        /// completes.
        /// </summary>
        public UserApplicationData _loggedUser { get; set; }

        /// <summary>
        /// Each sequence number belongs to a fixed position in this method, not to whatever is
        /// emitted, so the diff can line up the optional label (7) across renders whether or not it
        /// is present; keep the numbers unique and unchanged when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrapper");
            builder.AddAttribute(2, "b-1qknqrf6e8");

            builder.OpenElement(3, "nav");
            builder.AddAttribute(4, "class", "main-header navbar navbar-expand navbar-white navbar-light");
            builder.AddAttribute(5, "b-1qknqrf6e8");
            builder.AddMarkupContent(6, "<ul class=\"navbar-nav d-block\" b-1qknqrf6e8><li class=\"nav-item\" b-1qknqrf6e8><a class=\"nav-link\" data-widget=\"pushmenu\" href=\"#\" role=\"button\" b-1qknqrf6e8><i class=\"fas fa-bars\" b-1qknqrf6e8></i></a></li></ul>");
            // The label is added only for users whose claims carry adjustments approval; its
            // container uses the same centering classes as the LoginAs container below.
            if (_hasAdjustmentsAproval)
            {
                builder.AddMarkupContent(7, "<div class=\"login-as-container mx-auto w-100 text-center\" b-1qknqrf6e8><label b-1qknqrf6e8>My Northwind Eateries Royalty Management Dashboard</label></div>");
            }
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "login-as-container mx-auto w-100 text-center");
            builder.AddAttribute(10, "b-1qknqrf6e8");
            // LoginAs is rendered for every user, independent of the approval flag.
            builder.OpenComponent<LoginAs>(11);
            builder.CloseComponent();
            builder.CloseElement();
            // This closes the nav; the next CloseElement call of this kind at the end closes the
            // outer wrapper, so the aside, the content wrapper and the footer all sit inside it.
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n    ");

            builder.OpenElement(13, "aside");
            builder.AddAttribute(14, "class", "main-sidebar d-flex flex-column sidebar-dark-primary elevation-4 sidebar-dark-warning");
            builder.AddAttribute(15, "b-1qknqrf6e8");
            builder.OpenComponent<SideBar>(16);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n    \r\n    ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "content-wrapper");
            builder.AddAttribute(20, "b-1qknqrf6e8");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "content-header");
            builder.AddAttribute(23, "b-1qknqrf6e8");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "container-fluid");
            builder.AddAttribute(26, "b-1qknqrf6e8");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row mb-2");
            builder.AddAttribute(29, "b-1qknqrf6e8");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "col-sm-6");
            builder.AddAttribute(32, "b-1qknqrf6e8");
            builder.OpenElement(33, "h1");
            builder.AddAttribute(34, "class", "m-0");
            builder.AddAttribute(35, "b-1qknqrf6e8");
            // PageTitle sits in the h1 of the content header, in the left half (col-sm-6) of the
            // row.
            builder.OpenComponent<PageTitle>(36);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n        \r\n        \r\n        ");

            builder.OpenElement(38, "section");
            builder.AddAttribute(39, "class", "content");
            builder.AddAttribute(40, "b-1qknqrf6e8");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "container-fluid");
            builder.AddAttribute(43, "b-1qknqrf6e8");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "row");
            builder.AddAttribute(46, "b-1qknqrf6e8");
            // Body is the routed page, placed directly inside a Bootstrap row, so pages lay out
            // their own columns.
            builder.AddContent(47, Body);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The fourth CloseElement closes the content-wrapper div, so the footer below is a
            // sibling of it inside the outer wrapper.
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n    ");
            builder.OpenComponent<FooterBar>(49);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n");

            // The toast host sits outside the wrapper: top-left, each toast shown for 15 seconds
            // with a progress bar, at most 3 at once, and all cleared on navigation.
            builder.OpenComponent<BlazoredToasts>(51);
            builder.AddAttribute(52, "Position", ToastPosition.TopLeft);
            builder.AddAttribute(53, "Timeout", 15);
            builder.AddAttribute(54, "ShowProgressBar", true);
            builder.AddAttribute(55, "RemoveToastsOnNavigation", true);
            builder.AddAttribute(56, "MaxToastCount", 3);
            builder.CloseComponent();
            builder.AddMarkupContent(57, "\r\n");
            // RadzenComponents hosts the Radzen dialogs, notifications and tooltips opened by
            // pages inside this layout.
            builder.OpenComponent<RadzenComponents>(58);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // No API call here; SideBar makes the refreshing call (refreshFromApi true) when it
            // loads its data.
            _loggedUser = await _stateProvider.GetLoggedUserData(refreshFromApi: false);
            _hasAdjustmentsAproval = _loggedUser.UserClaims.HasAdjustmentsAproval();
        }

    }
}
