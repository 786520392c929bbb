/*
 * Handles sign-in and session storage on the client. Token calls go through KeepToken, which on
 * success reads the user id from the JWT, fetches that user's brands, and writes both to local
 * storage. It uses the own-session keys, or separate LoginAs keys when logging in as another user.
 * Logout clears both sets plus the selected store and provider, while LogoutAs ends only the
 * login-as session. The remaining methods forward to the auth routes and return the server's
 * response or its Data.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using System.Text.Json;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth.Requests;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.Requests.Security;
using QuanoRia.Royalty.Shared.Responses.Authentication;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Client.Services
{
    public class AuthService : IAuthService
    {
        private readonly HttpClient _httpClient;
        private readonly ILocalStorageService _localStorage;
        private readonly IFranchisesService _franchisesService;
        private readonly Blazored.Toast.Services.IToastService _toastService;

        public AuthService(HttpClient httpClient, ILocalStorageService localStorage, IFranchisesService franchisesService, Blazored.Toast.Services.IToastService toastService)
        {
            _httpClient = httpClient;
            _localStorage = localStorage;
            _franchisesService = franchisesService;
            _toastService = toastService;
        }

        public async Task<bool> GetAuthenticationState()
        {
            // Only Data comes back; the response's Success and Message are dropped.
            return (await _httpClient.CallAsync<bool>(AuthEndPoints.AuthenticationState)).Data;
        }

        public async Task<string> GetWorldManagerAuthUrl()
        {
            return (await _httpClient.CallAsync<string>(AuthEndPoints.WorldManagerAuthUrl)).Data;
        }

        public async Task<ServiceResponse<string>> GetWorldManagerJWTAsync(WorldManagerTokenRequest request)
        {
            return await KeepToken(await _httpClient.CallAsync<string>(AuthEndPoints.WorldManagerToken, request), false);
        }

        public async Task<ServiceResponse<string>> GetLoginAsJWTAsync(WmLoginAsRequest request, bool showToast)
        {
            // Kept as a login-as session only when the request carries a non-empty Token;
            // otherwise the result overwrites the own-session keys.
            var result = await KeepToken(await _httpClient.CallAsync<string>(AuthEndPoints.LoginAs, request), !string.IsNullOrEmpty(request.Token));
            // Failures toast only when the caller asks for it; success is silent either way.
            if (!result.Success && showToast)
                _toastService.ShowError(result.Message);
            return result;
        }

        public async Task<AzureAdAuthResponse> GetAzureAdAuthConfig()
        {
            return (await _httpClient.CallAsync<AzureAdAuthResponse>(AuthEndPoints.AzureAdAuthConfig)).Data;
        }

        public async Task<ServiceResponse<string>> GetAzureJWTAsync(AzureAdAuthorizationCodeRequest request)
        {
            return await KeepToken(await _httpClient.CallAsync<string>(AuthEndPoints.AzureAdToken, request), false);
        }

        public Task<ServiceResponse<UserViewModel>> RegisterUser(UserViewModel request)
        {
            return _httpClient.CallAsync<UserViewModel>(AuthEndPoints.RegisterUser, request);
        }

        public Task<ServiceResponse<List<UserViewModel>>> GetUsers()
        {
            return _httpClient.CallAsync<List<UserViewModel>>(AuthEndPoints.GetUsers);
        }

        public async Task Logout()
        {
            // Clears the login-as keys first, so no second session outlives the own one.
            await LogoutAs();
            await _localStorage.RemoveItemAsync(StorageConstants.Local.AuthToken);
            await _localStorage.RemoveItemAsync(StorageConstants.Local.UserStores);
            await _localStorage.RemoveItemAsync(StorageConstants.Local.StoreSelected);
            await _localStorage.RemoveItemAsync(StorageConstants.Local.IdentityProvider);
        }

        public async Task LogoutAs()
        {
            await _localStorage.RemoveItemAsync(StorageConstants.Local.AuthTokenLoginAs);
            await _localStorage.RemoveItemAsync(StorageConstants.Local.UserStoresLoginAs);
        }

        /// <summary>
        /// Keeps a new token, as the own session's or beside it for a login as another user, and
        /// that user's brands with their stores for the sidebar.
        /// </summary>
        private async Task<ServiceResponse<string>> KeepToken(ServiceResponse<string> result, bool loginAs)
        {
            if (!result.Success)
                return result;
            // ReadJwtToken parses without validating. A malformed token, or one with no nameid
            // claim, throws here instead of returning a failed response.
            var token = new JwtSecurityTokenHandler().ReadJwtToken(result.Data);
            var userId = Convert.ToInt32(token.Claims.First(c => c.Type == JwtRegisteredClaimNames.NameId).Value);
            // Brands are fetched before anything is written, so a throw above leaves storage
            // untouched. A failed brand call still stores the token, with an empty list.
            var brands = await _franchisesService.GetBrandsByUser(new GetBrandsByUserRequest { User = userId });
            await _localStorage.SetItemAsync(loginAs ? StorageConstants.Local.AuthTokenLoginAs : StorageConstants.Local.AuthToken, result.Data);
            // Serialized by hand before storing, and null Data becomes an empty list.
            await _localStorage.SetItemAsync(loginAs ? StorageConstants.Local.UserStoresLoginAs : StorageConstants.Local.UserStores, JsonSerializer.Serialize(brands.Data ?? new()));
            return result;
        }
    }
}
