/*
 * Lays out the sign-in pages. It renders an inline style that removes the padding of
 * #main-container, a dark navbar with the logo and a hidden second brand block, a "Corporate Sign
 * in" button, the page body in a centered column, and a toast host. Clicking the button calls
 * RedirectToLoginAzure, which does a full page load of AuthenticationAzure instead of routing on
 * the client.
 */
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using System.Threading;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components.Authorization;

namespace QuanoRia.Royalty.Client.Shared
{
    public class _LoginLayout : LayoutComponentBase {

        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private IAuthService _authService { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        [Inject] private NavigationManager _navigationManager { get; set; }

        [Inject] ILocalStorageService _localStorage { get; set; }

        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }

        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style element is not scoped, so the zero padding applies to #main-container
            // anywhere on the page while this layout is shown.
            builder.AddMarkupContent(0, "<style>\r\n    #main-container {\r\n        padding: 0px !important;\r\n    }\r\n</style>\r\n");
            // The right-hand brand block carries d-none, so only the left logo and the collapse
            // toggler are visible.
            builder.AddMarkupContent(1, "<nav class=\"navbar navbar-expand-md navbar-light bg-dark\"><a href=\"#\" class=\"navbar-brand\"><img src=\"images/QuanoRiasLogo.png\" class=\"img img-responsive\" style=\"width:100px; height:100px;\"></a>\r\n    <button type=\"button\" class=\"navbar-toggler\" data-toggle=\"collapse\" data-target=\"#navbarCollapse\"><span class=\"navbar-toggler-icon\"></span></button>\r\n\r\n    <div class=\"collapse navbar-collapse\" id=\"navbarCollapse\"><div class=\"navbar-nav\"></div>\r\n        <div class=\"navbar-nav ml-auto d-none\"><div class style=\"margin: auto 0 auto;\"><h1 class=\"fw-bold text-white\">Contoso Grill</h1></div>\r\n            <img src=\"images/ContosoGrillLogo.png\" class=\"img img-responsive\" style=\"width:100px; height:100px;\"></div></div></nav>\r\n");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-xl-12 col-md-12 col-12 my-3 login-container office365");
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "class", "w-100 mx-auto");
            // The anchor has no href; the click goes only to the Blazor handler, and role="button"
            // marks it as a button for assistive tools.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToLoginAzure));
            builder.AddAttribute(7, "role", "button");
            // The logo image carries d-none, so the button shows only its bold caption.
            builder.AddMarkupContent(8, "<img src=\"images/icons/Office_365_logo.png\" width=\"100\" class=\"d-none\" style=\"width:30px;top: 4px; padding-right: 2px;padding-left: 3px;\">\r\n        ");
            builder.AddMarkupContent(9, "<b>\r\n            Corporate Sign in\r\n        </b>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-md-4 offset-md-4 mt-5");
            // Body goes into a column four units wide, offset by four on medium screens and up,
            // which centers the page's form.
            builder.AddContent(13, Body);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n\r\n");

            // Toasts appear top-right for 10 seconds with a progress bar and are cleared on
            // navigation; no MaxToastCount is set, so the library default applies.
            builder.OpenComponent<BlazoredToasts>(15);
            builder.AddAttribute(16, "Position", ToastPosition.TopRight);
            builder.AddAttribute(17, "Timeout", 10);
            builder.AddAttribute(18, "ShowProgressBar", true);
            builder.AddAttribute(19, "RemoveToastsOnNavigation", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// The second argument is forceLoad, so the browser loads AuthenticationAzure from the
        /// server instead of the client router.
        /// </summary>
        public void RedirectToLoginAzure()
        {
            _navigationManager.NavigateTo("AuthenticationAzure", true);
        }


    }

}
