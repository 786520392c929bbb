/*
 * Holds the signed-in user as plain settable fields. Strings start empty rather than null, and the
 * claims start as a principal with an unauthenticated identity, so a fresh instance reads as
 * nobody logged in.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;

namespace QuanoRia.Royalty.Shared.Auth
{
    /// <summary>
    /// The signed-in user as the client sees it: identity, names, page permissions and claims.
    /// </summary>
    public class UserApplicationData
    {
        public int UserId { get; set; }
        public string Username { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Email { get; set; } = "";
        /// <summary>
        /// Trimmed so that a missing first or last name leaves no stray space; with both empty the
        /// result is an empty string.
        /// </summary>
        public string FullName => (FirstName + " " + LastName).Trim();
        public bool HasAdminPages { get; set; }
        public bool HasStoreDetailPages { get; set; }
        public bool HasStoreDetailReadOnly { get; set; }
        public bool IsLoggedAs { get; set; }
        /// <summary>
        /// Left out of JSON, so a deserialized copy always carries the empty principal.
        /// </summary>
        [JsonIgnore]
        public ClaimsPrincipal UserClaims { get; set; } = new ClaimsPrincipal(new ClaimsIdentity());
    }
}
