/*
 * Renders the not-found page. It sets the document title through PageTitle and writes one fixed
 * block of markup: a 404 badge, a message and a link back to the site root. It keeps no state, so
 * every render gives the same output.
 */
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    public class _404 : ComponentBase
    {
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle hands its child content to the app's HeadOutlet, so the browser tab reads
            // "404 - Not Found" while this component is shown.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "404 - Not Found");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            // The whole page body is one raw-HTML frame, so changes are plain string edits. The
            // "Return home" link is an ordinary anchor to "/", not a NavigationManager call.
            builder.AddMarkupContent(4,
                "<div class=\"page-404\"><div class=\"outer\"><div class=\"middle\"><div class=\"inner\">" +
                "<div class=\"inner-circle\"><i class=\"fa fa-home\"></i><span>404</span></div>\r\n" +
                "                <span class=\"inner-status\">Oops! You're lost</span>\r\n" +
                "                <span class=\"inner-detail\">\r\n" +
                "                    We can not find the page you're looking for.\r\n" +
                "                    <a href=\"/\" class=\"btn btn-info mtl my-2\"><i class=\"fa fa-home\"></i>&nbsp;\r\n" +
                "                        Return home\r\n" +
                "                    </a></span></div></div></div></div>");
        }
    }
}
