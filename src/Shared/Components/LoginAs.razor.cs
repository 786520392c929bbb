/*
 * Shows a "Logged in as" banner with a button to end the session while a login-as session is
 * active. On initialization it asks the auth state provider for the login-as user. If one is
 * returned, it fills in the name, email and button text and sets the flag that lets the banner
 * render. Otherwise the component renders nothing. Clicking the button ends the session through
 * the auth service and forces a full reload at the site root.
 */
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Security.Claims;
using System.Threading.Tasks;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    public class LoginAs : ComponentBase
    {
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// This stays false until OnInitializedAsync finds a login-as user. The first render, which
        /// can run before that await completes, therefore outputs nothing, and the banner appears
        /// on the render after initialization.
        /// </summary>
        private bool _showLoginAs = false;
        private string _userFullName;
        private string _userEmail;
        private string _logOutText;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_showLoginAs)
            {
                return;
            }

            // All content hangs off one RadzenText. The fixed sequence numbers must stay unique
            // and unchanged so the renderer can match frames between renders.
            builder.OpenComponent<RadzenText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.OpenComponent<RadzenIcon>(2);
                textBuilder.AddAttribute(3, "Icon", "person");
                textBuilder.AddAttribute(4, "Style", "vertical-align: middle;");
                textBuilder.CloseComponent();
                textBuilder.AddMarkupContent(5, "\r\n        ");
                textBuilder.OpenComponent<RadzenLabel>(6);
                textBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddMarkupContent(8, "\r\n            Logged in as ");
                    labelBuilder.AddContent(9, _userFullName);
                    labelBuilder.AddContent(10, " ");
                    // Any email other than the empty string is wrapped in parentheses after the
                    // name. An empty string adds nothing.
                    labelBuilder.AddContent(11, _userEmail != "" ? "(" + _userEmail + ")" : "");
                }));
                textBuilder.CloseComponent();
                textBuilder.AddMarkupContent(12, "\r\n        ");
                textBuilder.OpenComponent<RadzenButton>(13);
                textBuilder.AddAttribute(14, "Variant", Variant.Text);
                textBuilder.AddAttribute(15, "Text", _logOutText);
                textBuilder.AddAttribute(16, "ButtonStyle", ButtonStyle.Primary);
                textBuilder.AddAttribute(17, "Style", "vertical-align: middle;");
                textBuilder.AddAttribute(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutAs));
                textBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            var userInfo = await _stateProvider.GetAuthenticationStateLoginAs();
            if (userInfo is not null)
            {
                var userName = userInfo.Identity.Name;
                var firstName = userInfo.GetFirstName();
                var lastName = userInfo.GetLastName();
                _userEmail = userInfo.GetEmail();
                // The first and last names are joined whenever either is non-empty. For example,
                // first name "X" and last name "" gives "X " with a trailing space. When both are
                // empty, it falls back to the identity name.
                _userFullName = (firstName != "" || lastName != "") ? firstName + " " + lastName : userName;
                _logOutText = "Log out as " + _userFullName;
                _showLoginAs = true;
            }
        }

        private async void LogoutAs()
        {
            await _authService.LogoutAs();
            // Passing true for forceLoad reloads the app from the server instead of routing
            // client-side, so state built while acting as the other user is dropped.
            _navigationManager.NavigateTo("/", true);
        }
    }
}
