namespace QuanoRia.Royalty.Shared.Auth.Requests
{
    /// <summary>
    /// A user-name sign-in (Token "" and UserId 0), or logging in as the user UserId with an admin's Token.
    /// </summary>
    public class WmLoginAsRequest
    {
        public string UserName { get; set; }
        public string Token { get; set; }
        public int UserId { get; set; }
    }

    public class WorldManagerTokenRequest
    {
        public string Code { get; set; }
    }
}

namespace QuanoRia.Royalty.Shared.Requests.Security
{
    public class AzureAdAuthorizationCodeRequest
    {
        public string Code { get; set; }
        public string State { get; set; }
        public string CodeVerifier { get; set; }
    }
}

namespace QuanoRia.Royalty.Shared.Responses.Authentication
{
    public class AzureAdAuthResponse
    {
        public string AuthenticationURL { get; set; }
        public string State { get; set; }
        public string CodeChallenge { get; set; }
        public string CodeVerifier { get; set; }
    }
}
