/*
 * Renders a fixed spinner with a "Loading..." text for screen readers. It holds no state of its
 * own, so every render gives the same output.
 */
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    public class Loading : ComponentBase
    {
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AddMarkupContent inserts the string as raw HTML rather than escaped text, so the
            // class and role attributes reach the DOM exactly as written.
            builder.AddMarkupContent(0, "<div class=\" spinner-border text-primary\" role=\"status\"><span class=\"sr-only\">Loading...</span></div>");
        }
    }
}
