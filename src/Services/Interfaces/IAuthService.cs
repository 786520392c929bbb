using QuanoRia.Royalty.Client.Services.Common;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth.Requests;
using QuanoRia.Royalty.Shared.Requests.Security;
using QuanoRia.Royalty.Shared.Responses.Authentication;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Client.Services.Interfaces
{
    /// <summary>
    /// Sign-in, sign-out and user registration. A successful sign-in keeps the token and the
    /// user's brands with their stores in local storage.
    /// </summary>
    public interface IAuthService : IManager
    {
        /// <summary>
        /// False when provider sign-in is switched off and users sign in by user name.
        /// </summary>
        Task<bool> GetAuthenticationState();
        Task<string> GetWorldManagerAuthUrl();
        Task<ServiceResponse<string>> GetWorldManagerJWTAsync(WorldManagerTokenRequest request);
        /// <summary>
        /// With an empty Token, signs in by UserName; with a token, logs in as UserId beside the
        /// own session.
        /// </summary>
        Task<ServiceResponse<string>> GetLoginAsJWTAsync(WmLoginAsRequest request, bool showToast);
        Task<AzureAdAuthResponse> GetAzureAdAuthConfig();
        Task<ServiceResponse<string>> GetAzureJWTAsync(AzureAdAuthorizationCodeRequest request);
        Task<ServiceResponse<UserViewModel>> RegisterUser(UserViewModel request);
        Task<ServiceResponse<List<UserViewModel>>> GetUsers();
        Task Logout();
        Task LogoutAs();
    }
}
