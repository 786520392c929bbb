/*
 * Renders the sign-in choices shown inside the login page and runs the external sign-in flows
 * behind them. A visible control starts an authorization step (WorldManagerAuthorization or
 * AzureAdAuthorization), which records the chosen provider in local storage and opens the
 * provider's URL in a centered popup through the PopupCenter JS function. When the component
 * starts with a code in the query string, it saves that code and calls closePopupLogin with the
 * selector of a hidden button; that button's handler trades the stored code for a token. Local
 * storage, not fields, carries the code and the Azure AD state and verifier between these steps.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Auth.Requests;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Responses.Authentication;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Shared.Requests.Security;

namespace QuanoRia.Royalty.Client.Pages.Account;
public class ExternalLogin : ComponentBase
{
    [Inject] private IConfiguration configuration { get; set; }
    [Inject] private IAuthService _authService { get; set; }
    [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
    [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }

    private string worldManagerAuthUrl = "";
    private string userName = "";
    /// <summary>
    /// Starts true, so the first render shows the single sign-in link. OnInitializedAsync replaces
    /// it with GetAuthenticationState. When it is false, the page shows the user-name box and Login
    /// button instead, and WorldManagerAuthorization skips the popup.
    /// </summary>
    private bool _authenticationEnabled = true;
    /// <summary>
    /// Last authorization URL opened in the popup, set by either WorldManagerAuthorization or
    /// AzureAdAuthorization.
    /// </summary>
    private string _authenticationURL = "";
    /// <summary>
    /// Holds the Azure AD config fetched by AzureAdAuthorization. LoginAzureAd overwrites its
    /// State, CodeChallenge and CodeVerifier with the values kept in local storage before using
    /// them.
    /// </summary>
    private AzureAdAuthResponse _azureConfigAuth = new AzureAdAuthResponse();

    /// <summary>
    /// Blazor diffs renders by these sequence numbers, so each must stay a unique constant within
    /// this method. The two branches on _authenticationEnabled use separate ranges (1 to 23 and 24
    /// to 30) so neither collides with the other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"col-12 text-justify\"><p>\r\n        You are about to log in to the Northwind <b>Royalty Management</b> application.\r\n    </p>\r\n\r\n    <p>Click the button below to open up the World Manager Login.</p>\r\n\r\n    <p>\r\n        You will be redirected to the application upon successful login with your World Manager credentials.\r\n    </p></div>");
        // Sign-in by user name, used when authentication is turned off. The text box binds two
        // ways to userName, and the button runs WorldManagerAuthorization, which then takes its
        // login-as path.
        if (!_authenticationEnabled)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "col-xl-12 col-md-12 col-12 login-container my-2");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-12 text-center");
            builder.OpenComponent<RadzenTextBox>(7);
            builder.AddAttribute(8, "class", "form-control");
            builder.AddAttribute(9, "id", "txtUserName");
            builder.AddAttribute(10, "Placeholder", "User name");
            builder.AddAttribute(11, "Value", userName);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userName = value));
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => userName));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n    ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-xl-12 col-md-12 col-12 login-container");
            builder.OpenComponent<RadzenButton>(17);
            builder.AddAttribute(18, "id", "BtnLoginAs");
            builder.AddAttribute(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => WorldManagerAuthorization()));
            builder.AddAttribute(20, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(21, "Icon", "account_circle");
            builder.AddAttribute(22, "Text", "Login");
            builder.AddAttribute(23, "class", "w-100");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-xl-12 col-md-12 col-12 login-container");
            builder.OpenElement(26, "a");
            builder.AddAttribute(27, "class", "btn btn-block btn-social btn-dropbox text-light w-100 mx-auto");
            // Normal path: the link runs WorldManagerAuthorization, which opens the sign-in popup.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WorldManagerAuthorization));
            builder.AddMarkupContent(29, "<img src=\"images/icons/world_manager.png\" width=\"20\" style=\"top: 4px; padding-right: 2px;\"> ");
            builder.AddMarkupContent(30, "<b>Sign in with World Manager</b>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddMarkupContent(31, "<br>\r\n<hr class=\"white-horizontal-line\">\r\n");
        // Both buttons stay hidden (d-none) and are meant to be clicked by script. Their ids are
        // the selectors that OnInitializedAsync passes to closePopupLogin, so renaming one breaks
        // that call.
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "d-none");
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "id", "btnLogin");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginWorldManager));
        builder.AddContent(38, "Login");
        builder.CloseElement();
        // The Azure AD popup clicks this one ("#btnLoginAd"), which runs LoginAzureAd.
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "id", "btnLoginAd");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginAzureAd));
        builder.AddContent(43, "Login");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once when the component starts. A code in the query string is kept in local storage
    /// under AuthCode, because both exchange handlers read it from there rather than from this
    /// instance. An identity value picks the Azure AD button. Otherwise the sign-in button is
    /// chosen only when no redirect value is present; with a redirect, closePopupLogin is not
    /// called. The authentication state is loaded last, on every start.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var queryStrings = _navigationManager.QueryString();
        //Validacion code world manager
        if (queryStrings["code"] != null)
        {
            await _localStorage.SetItemAsync(StorageConstants.Auth.AuthCode, queryStrings["code"]);

            if(queryStrings["identity"] != null)
            {
                await _jsRuntime.InvokeVoidAsync("closePopupLogin", "#btnLoginAd");

            }else if(queryStrings["redirect"] == null)
            {
                // Solo cierra la ventana cuando es login de world manager
                await _jsRuntime.InvokeVoidAsync("closePopupLogin", "#btnLogin");
            }
        }

        _authenticationEnabled = await _authService.GetAuthenticationState();
    }

    /// <summary>
    /// Records World Manager as the provider before either branch runs. With authentication
    /// disabled, it logs in directly by user name, with Token empty and UserId 0, and stops; an
    /// empty name only shows a warning and sends nothing. Otherwise it fetches the authorization
    /// URL and opens it in a 900 by 500 popup. The token exchange happens later, in
    /// LoginWorldManager.
    /// </summary>
    public async Task WorldManagerAuthorization()
    {
        await _localStorage.SetItemAsStringAsync(StorageConstants.Local.IdentityProvider, StorageConstants.Local.ProviderWorldManager);

        if(_authenticationEnabled == false)
        {
            var request = new WmLoginAsRequest();
            if (userName == "")
            {
                _toastService.ShowWarning("You must specify your user name");
                return;
            }
            request.UserName = userName;
            request.Token = "";
            request.UserId = 0;
            await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we obtain your information");
            var result = await _authService.GetLoginAsJWTAsync(request, false);

            if (result.Success)
            {
                // No call hides the loading overlay here, because NavigateTo with forceLoad true
                // reloads the whole app at account/login/true, where Login checks the new user
                // state.
                _navigationManager.NavigateTo("account/login/true", true);
                return;
            }         
            else
            {
                // On failure the overlay is dismissed and the service's message is shown, and the
                // user stays on this page.
                await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
                _toastService.ShowError(result.Message);
                return;
            }
        }


        _authenticationURL = await _authService.GetWorldManagerAuthUrl();

        await _jsRuntime.InvokeVoidAsync("PopupCenter", _authenticationURL, "World Manager - Login", "900", "500");
    }

    /// <summary>
    /// Reads the code that OnInitializedAsync saved and exchanges it with GetWorldManagerJWTAsync.
    /// The stored code is removed only after a successful exchange, so a failed attempt leaves it
    /// in place for another click.
    /// </summary>
    public async Task LoginWorldManager()
    {
        var code = await _localStorage.GetItemAsync<string>(StorageConstants.Auth.AuthCode);

        var request = new WorldManagerTokenRequest();
        request.Code = code;
        await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we obtain your information");
        var result = await _authService.GetWorldManagerJWTAsync(request);
        
        if (result.Success)
        {
            await _localStorage.RemoveItemAsync(StorageConstants.Auth.AuthCode);
            _navigationManager.NavigateTo("account/login/true", true);
        }
        else
        {
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
            _toastService.ShowError(result.Message);
            return;
        }
    }

    /// <summary>
    /// Logs in as a given user from an encoded id and a token, with no user name. The text returned
    /// by Utils.Base64Decode must parse as an int; otherwise Convert.ToInt32 throws before any
    /// request is sent.
    /// </summary>
    public async Task LoginAs(string userIdEncode, string token)
    {
        var dataRequest = new WmLoginAsRequest();
        dataRequest.Token = token;

        dataRequest.UserId = Convert.ToInt32(Utils.Base64Decode(userIdEncode));

        await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we obtain your information");
        var result = await _authService.GetLoginAsJWTAsync(dataRequest, false);
        if (!result.Success)
        {
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
            _toastService.ShowError(result.Message);
            return;
        }
        _navigationManager.NavigateTo("account/login/true", true);
    }

    /// <summary>
    /// Marks Azure AD as the provider, fetches the authorization config, and stores State,
    /// CodeChallenge and CodeVerifier in local storage before the popup opens. LoginAzureAd reads
    /// them back from there, so this must run first in the same browser.
    /// </summary>
    public async Task AzureAdAuthorization()
    {
        await _localStorage.SetItemAsStringAsync(StorageConstants.Local.IdentityProvider, StorageConstants.Local.ProviderAzureAd);
        _azureConfigAuth = await _authService.GetAzureAdAuthConfig();
        _authenticationURL = _azureConfigAuth.AuthenticationURL;

        await _localStorage.SetItemAsStringAsync(StorageConstants.Auth.State, _azureConfigAuth.State);
        await _localStorage.SetItemAsStringAsync(StorageConstants.Auth.CodeChallenge, _azureConfigAuth.CodeChallenge);
        await _localStorage.SetItemAsStringAsync(StorageConstants.Auth.CodeVerifier, _azureConfigAuth.CodeVerifier);
        
        await _jsRuntime.InvokeVoidAsync("PopupCenter", _authenticationURL, "Azure Ad - Login", "900", "500");
    }

    /// <summary>
    /// Builds the exchange request from the stored code, State and CodeVerifier. On success all
    /// four stored keys are removed so a later sign-in starts clean; on failure they are kept.
    /// </summary>
    public async Task LoginAzureAd()
    {
        AzureAdAuthorizationCodeRequest _requestAuthCode = new AzureAdAuthorizationCodeRequest();
        var _authCode = await _localStorage.GetItemAsync<string>(StorageConstants.Auth.AuthCode);
        _azureConfigAuth.State = await _localStorage.GetItemAsStringAsync(StorageConstants.Auth.State);
        _azureConfigAuth.CodeChallenge = await _localStorage.GetItemAsStringAsync(StorageConstants.Auth.CodeChallenge);
        _azureConfigAuth.CodeVerifier = await _localStorage.GetItemAsStringAsync(StorageConstants.Auth.CodeVerifier);
        
        _requestAuthCode.CodeVerifier = _azureConfigAuth.CodeVerifier;
        _requestAuthCode.State = _azureConfigAuth.State;
        _requestAuthCode.Code = _authCode;

        await _jsRuntime.InvokeVoidAsync("ShowLoading", false, "Please wait, until we obtain your information");
        var result = await _authService.GetAzureJWTAsync(_requestAuthCode);

        if (result.Success)
        {
            await _localStorage.RemoveItemAsync(StorageConstants.Auth.AuthCode);
            await _localStorage.RemoveItemAsync(StorageConstants.Auth.State);
            await _localStorage.RemoveItemAsync(StorageConstants.Auth.CodeChallenge);
            await _localStorage.RemoveItemAsync(StorageConstants.Auth.CodeVerifier);

            _navigationManager.NavigateTo("account/login/true", true);
        }
        else
        {
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
            _toastService.ShowError(result.Message);
            return;
        }
    }

    public void RedirectToLoginAzure()
    {
        // Full page load of AuthenticationAzure, not an in-app route change.
        _navigationManager.NavigateTo("AuthenticationAzure", true);
    }
}
