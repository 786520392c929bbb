/*
 * Sign-out page under the login layout. It renders a centered Loading component and a hidden
 * iframe, ends the session when it starts, and then returns to the login page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared;
using QuanoRia.Royalty.Client.Shared.Components;

namespace QuanoRia.Royalty.Client.Pages.Account;

[Layout(typeof(_LoginLayout))]
[Route("/account/logout")]
public class Logout : ComponentBase
{
    [Inject] private IAuthService _authService { get; set; }
    [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
    [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row w-100");
        builder.AddAttribute(2, "style", "min-height: 95vh;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-12 my-auto mx-auto text-center");
        builder.OpenComponent<Loading>(5);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        // The iframe is invisible (d-none); the browser still requests its source when this markup
        // is rendered.
        builder.AddMarkupContent(6, "\r\n<iframe src=\"https://wm-tenant.example/admin/index.php?logout=true\" width=\"100\" height=\"100\" class=\"d-none\"></iframe>");
    }

    protected override async Task OnInitializedAsync()
    {
        // Ends the session however the page was opened: the kept tokens are removed and the app
        // is told the user is signed out.
        await _authService.Logout();
        _stateProvider.NotifyUserLogout();
        // The two-second wait keeps the Loading view and the hidden iframe on the page before
        // leaving. NavigateTo with forceLoad false then moves to account/login inside the app,
        // without a full reload.
        await Task.Delay(2000);
        _navigationManager.NavigateTo("account/login", false, false);
    }
}
