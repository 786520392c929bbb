/*
 * Keys under which the client keeps its session in browser local storage, identity-provider names,
 * and keys for the authorization-code exchange.
 */
namespace QuanoRia.Royalty.Shared.Constants.Storage
{
    /// <summary>
    /// Browser local-storage keys.
    /// </summary>
    public static class StorageConstants
    {
        public static class Local
        {
            public const string AuthToken = "authToken";
            /// <summary>
            /// The LoginAs keys hold a second token and brand list beside the user's own, so ending
            /// a login as another user removes only these two.
            /// </summary>
            public const string AuthTokenLoginAs = "authTokenLoginAs";
            public const string UserStores = "userStores";
            public const string UserStoresLoginAs = "userStoresLoginAs";
            public const string StoreSelected = "storeSelected";
            public const string IdentityProvider = "identityProvider";
            public const string ProviderWorldManager = "WorldManager";
            public const string ProviderAzureAd = "AzureAd";
            public const string ProviderAzureSaml = "AzureSaml";
        }

        public static class Auth
        {
            public const string AuthCode = "authCode";
            public const string State = "authState";
            public const string CodeChallenge = "authCodeChallenge";
            public const string CodeVerifier = "authCodeVerifier";
        }
    }
}
