// Stand-in back end: sign-in. World Manager, Azure AD and corporate (SAML) sign-in are plain
// stand-in pages where a seeded user is picked; they hand back what the client's code expects.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.Auth.Requests;
using QuanoRia.Royalty.Shared.Constants.Permission;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.Requests.Security;
using QuanoRia.Royalty.Shared.Responses.Authentication;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;

namespace QuanoRia.Royalty.Server.Api
{
    public static class AuthApi
    {
        private record PendingCode(int User, string State, string Challenge);

        private static readonly ConcurrentDictionary<string, PendingCode> Codes = new();
        private static readonly ConcurrentDictionary<string, string> AzureStates = new();

        public static void Map(WebApplication app)
        {
            app.MapGet(AuthEndPoints.AuthenticationState, (IConfiguration configuration) =>
                new ServiceResponse<bool> { Data = configuration.GetValue("ProviderSignIn", true) });

            app.MapGet(AuthEndPoints.WorldManagerAuthUrl, () => new ServiceResponse<string> { Data = "stub/worldmanager" });
            app.MapGet("stub/worldmanager", (Db db, int? user) => user is null
                ? UserPicker(db, "World Manager", "stub/worldmanager?")
                : Results.Redirect("/account/login?code=" + NewCode(user.Value, null, null)));
            app.MapPost(AuthEndPoints.WorldManagerToken, (Db db, Tokens tokens, WorldManagerTokenRequest request) =>
                Codes.TryRemove(request.Code ?? "", out var code) && code.State == null
                    ? TokenFor(db, tokens, code.User)
                    : Fail("The World Manager authorization code is not valid."));

            app.MapPost(AuthEndPoints.LoginAs, (Db db, Tokens tokens, WmLoginAsRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Token))
                {
                    var user = db.Users.FirstOrDefault(u => string.Equals(u.Username, request.UserName, StringComparison.OrdinalIgnoreCase));
                    return user == null ? Fail($"The user '{request.UserName}' was not found.") : TokenFor(db, tokens, user.UserId);
                }
                var admin = db.Users.FirstOrDefault(u => u.UserId == tokens.UserId(request.Token));
                if (admin == null || (admin.AllowAdminPages ?? 0) == 0)
                    return Fail("Only a signed-in user with admin pages may log in as another user.");
                return TokenFor(db, tokens, request.UserId);
            });

            app.MapGet(AuthEndPoints.AzureAdAuthConfig, () =>
            {
                var state = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(16));
                var verifier = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
                var challenge = Challenge(verifier);
                AzureStates[state] = challenge;
                return new ServiceResponse<AzureAdAuthResponse>
                {
                    Data = new AzureAdAuthResponse
                    {
                        AuthenticationURL = $"stub/azuread?state={state}&code_challenge={challenge}&code_challenge_method=S256",
                        State = state, CodeChallenge = challenge, CodeVerifier = verifier
                    }
                };
            });
            app.MapGet("stub/azuread", (Db db, int? user, string state) =>
            {
                if (!AzureStates.TryGetValue(state ?? "", out var challenge))
                    return Results.BadRequest("Unknown sign-in request.");
                return user is null
                    ? UserPicker(db, "Azure AD", $"stub/azuread?state={WebUtility.UrlEncode(state)}&")
                    : Results.Redirect("/account/login?identity=azuread&code=" + NewCode(user.Value, state, challenge));
            });
            app.MapPost(AuthEndPoints.AzureAdToken, (Db db, Tokens tokens, AzureAdAuthorizationCodeRequest request) =>
            {
                if (!Codes.TryGetValue(request.Code ?? "", out var code) || code.State == null)
                    return Fail("The Azure AD authorization code is not valid.");
                if (code.State != request.State || code.Challenge != Challenge(request.CodeVerifier ?? ""))
                    return Fail("The Azure AD sign-in could not be verified: state or code verifier do not match.");
                Codes.TryRemove(request.Code, out _);
                AzureStates.TryRemove(code.State, out _);
                return TokenFor(db, tokens, code.User);
            });

            app.MapGet("AuthenticationAzure", (Db db, Tokens tokens, int? user) =>
            {
                if (user is null)
                    return UserPicker(db, "Corporate", "AuthenticationAzure?");
                var token = TokenFor(db, tokens, user.Value).Data;
                return Results.Content($"<script>localStorage.setItem('authToken', JSON.stringify('{token}'));"
                    + "localStorage.setItem('identityProvider', 'AzureSaml');location.replace('/account/login/true');</script>", "text/html");
            });

            app.MapGet(AuthEndPoints.UserData, (Db db, Tokens tokens, HttpRequest http) =>
            {
                var user = db.Users.FirstOrDefault(u => u.UserId == tokens.UserId(http.Headers.Authorization.ToString().Replace("Bearer ", "")));
                if (user == null)
                    return new ServiceResponse<UserApplicationData> { Success = false, Message = "Your session is not valid, please sign in again." };
                return new ServiceResponse<UserApplicationData>
                {
                    Data = new UserApplicationData
                    {
                        UserId = user.UserId, Username = user.Username, FirstName = user.FirstName, LastName = user.LastName, Email = user.Email,
                        HasAdminPages = (user.AllowAdminPages ?? 0) > 0,
                        HasStoreDetailPages = user.Permissions.Contains(Permissions.StoreDetailPages),
                        HasStoreDetailReadOnly = user.Permissions.Contains(Permissions.StoreDetailReadOnly)
                    }
                };
            });

            app.MapPost(FranchisesEndPoints.GetBrandsByUser, (Db db, GetBrandsByUserRequest request) =>
                new ServiceResponse<List<BrandViewModel>> { Data = db.UserBrands(request.User) });
        }

        private static string NewCode(int user, string state, string challenge)
        {
            var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(16));
            Codes[code] = new PendingCode(user, state, challenge);
            return code;
        }

        private static string Challenge(string verifier) => Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

        private static ServiceResponse<string> TokenFor(Db db, Tokens tokens, int userId)
        {
            var user = db.Users.FirstOrDefault(u => u.UserId == userId);
            return user == null ? Fail("The user was not found.") : new ServiceResponse<string> { Data = tokens.Issue(user) };
        }

        private static ServiceResponse<string> Fail(string message) => new() { Success = false, Message = message };

        /// <summary>
        /// The stand-in provider page: one link per seeded user.
        /// </summary>
        private static IResult UserPicker(Db db, string provider, string link)
        {
            var items = string.Concat(db.Users.Select(u => $"<li><a href=\"/{link}user={u.UserId}\">{WebUtility.HtmlEncode(u.Username)}</a> ({WebUtility.HtmlEncode(u.FirstName + " " + u.LastName)})</li>"));
            return Results.Content($"<html><body><h3>{provider} sign-in (stand-in)</h3><p>Sign in as:</p><ul>{items}</ul></body></html>", "text/html");
        }
    }
}
