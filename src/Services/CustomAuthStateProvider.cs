using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.Constants.Permission;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Constants.Storage;

namespace QuanoRia.Royalty.Client.Services
{
    /// <summary>
    /// Builds the signed-in user from the token kept in local storage. A token kept for a login
    /// as another user stands beside it and gives that user's data.
    /// </summary>
    public class CustomAuthStateProvider : AuthenticationStateProvider
    {
        private readonly ILocalStorageService _localStorage;
        private readonly HttpClient _httpClient;
        private readonly Blazored.Toast.Services.IToastService _toastService;

        public CustomAuthStateProvider(ILocalStorageService localStorage, HttpClient httpClient, Blazored.Toast.Services.IToastService toastService)
        {
            _localStorage = localStorage;
            _httpClient = httpClient;
            _toastService = toastService;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            return new AuthenticationState(await ReadToken(StorageConstants.Local.AuthToken) ?? new ClaimsPrincipal(new ClaimsIdentity()));
        }

        /// <summary>
        /// Tells the app's authorization views that the kept token is gone. The signed-out state
        /// is handed over complete, so the page showing (the logout page) is not built again.
        /// </summary>
        public void NotifyUserLogout() => NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()))));

        public async Task<ClaimsPrincipal> GetLoggedUser(bool showToast = true)
        {
            return (await GetAuthenticationStateAsync()).User;
        }

        /// <summary>
        /// The user logged in as, or null when there is none.
        /// </summary>
        public async Task<ClaimsPrincipal> GetAuthenticationStateLoginAs()
        {
            return await GetLoggedUser() is { Identity.IsAuthenticated: true } ? await ReadToken(StorageConstants.Local.AuthTokenLoginAs) : null;
        }

        /// <summary>
        /// The user whose data the pages show: the one logged in as, else the signed-in user. With
        /// refreshFromApi the names and permissions come from the API.
        /// </summary>
        public async Task<UserApplicationData> GetLoggedUserData(bool refreshFromApi = false, bool showToast = true)
        {
            var loginAs = await GetAuthenticationStateLoginAs();
            var user = loginAs ?? await GetLoggedUser(showToast);
            var data = new UserApplicationData { UserClaims = user, IsLoggedAs = loginAs != null };
            if (!user.Identity.IsAuthenticated)
                return data;

            data.UserId = Convert.ToInt32(user.GetUserId());
            data.Username = user.Identity.Name;
            data.FirstName = user.GetFirstName();
            data.LastName = user.GetLastName();
            data.Email = user.GetEmail();
            data.HasAdminPages = Convert.ToInt32(user.FindFirst(Permissions.AdminPages)?.Value ?? "0") > 0;
            data.HasStoreDetailPages = user.HasClaim(Permissions.ClaimType, Permissions.StoreDetailPages);
            data.HasStoreDetailReadOnly = user.HasClaim(Permissions.ClaimType, Permissions.StoreDetailReadOnly);

            if (refreshFromApi)
            {
                var token = await _localStorage.GetItemAsync<string>(data.IsLoggedAs ? StorageConstants.Local.AuthTokenLoginAs : StorageConstants.Local.AuthToken);
                var request = new HttpRequestMessage(HttpMethod.Get, AuthEndPoints.UserData);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await _httpClient.SendAsync(request);
                var result = response.IsSuccessStatusCode
                    ? await System.Net.Http.Json.HttpContentJsonExtensions.ReadFromJsonAsync<ServiceResponse<UserApplicationData>>(response.Content)
                    : new ServiceResponse<UserApplicationData> { Success = false, Message = response.ReasonPhrase };
                if (result.Success)
                {
                    result.Data.UserClaims = user;
                    result.Data.IsLoggedAs = data.IsLoggedAs;
                    return result.Data;
                }
                if (showToast)
                    _toastService.ShowError(result.Message);
            }
            return data;
        }

        /// <summary>
        /// The user of a kept token, or null when none is kept or it has expired.
        /// </summary>
        private async Task<ClaimsPrincipal> ReadToken(string key)
        {
            var token = await _localStorage.GetItemAsync<string>(key);
            if (string.IsNullOrEmpty(token))
                return null;
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
            if (jwt.ValidTo < DateTime.UtcNow)
                return null;
            return new ClaimsPrincipal(new ClaimsIdentity(jwt.Claims, "jwt", JwtRegisteredClaimNames.UniqueName, ClaimTypes.Role));
        }
    }
}
