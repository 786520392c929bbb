/*
 * Login page under the login layout. It draws a titled card and places ExternalLogin in its body,
 * which does the actual sign-in. The optional Redirect route value marks a return after sign-in:
 * ExternalLogin force-reloads account/login/true on success, and this page then checks the logged
 * user and moves to the root when that user is authenticated.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Client.Extensions;
using Microsoft.JSInterop;
using System.Security.Claims;

namespace QuanoRia.Royalty.Client.Pages.Account;

[Layout(typeof(_LoginLayout))]
[Route("/account/login")]
[Route("/account/login/{Redirect:bool?}")]
public class Login : ComponentBase
{
    #region Services
    [Inject] private IFranchisesService _franServices { get; set; }
    [Inject] private IAuthService _authService { get; set; }
    [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
    [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    #endregion
    #region Paramenters
    [Parameter] public bool? Redirect { get; set; }
    #endregion

    #region Overrides
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Login")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card");
        builder.AddMarkupContent(7, "<h4 class=\"card-header text-center\">Login</h4>\r\n    ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-body");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row");
        builder.OpenComponent<ExternalLogin>(14);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // GetValueOrDefault makes a null Redirect act as false, so a plain visit skips the user
        // check and only shows the sign-in options. When the check finds no authenticated user,
        // the page stays on the login card.
        if (Redirect.GetValueOrDefault())
        {
            var state = await _stateProvider.GetLoggedUser(false);
            if (state.Identity.IsAuthenticated == true)
            {
                _navigationManager.NavigateTo("/", forceLoad: false, false);
            }
        }
    }


    #endregion
}
