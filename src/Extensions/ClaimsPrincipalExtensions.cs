/*
 * Reads the user's id, names, email and adjustment-approval permission from JWT-named claims. A
 * missing claim gives "0" for the id and an empty string for the rest, so callers never get null.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using QuanoRia.Royalty.Shared.Constants.Permission;

namespace QuanoRia.Royalty.Client.Extensions
{
    public static class ClaimsPrincipalExtensions
    {
        public static string GetUserId(this ClaimsPrincipal user) => user.FindFirst(JwtRegisteredClaimNames.NameId)?.Value ?? "0";
        public static string GetFirstName(this ClaimsPrincipal user) => user.FindFirst(JwtRegisteredClaimNames.GivenName)?.Value ?? "";
        public static string GetLastName(this ClaimsPrincipal user) => user.FindFirst(JwtRegisteredClaimNames.FamilyName)?.Value ?? "";
        public static string GetEmail(this ClaimsPrincipal user) => user.FindFirst(JwtRegisteredClaimNames.Email)?.Value ?? "";
        /// <summary>
        /// True only when a claim of Permissions.ClaimType carries the AdjustmentsApproval value.
        /// </summary>
        public static bool HasAdjustmentsAproval(this ClaimsPrincipal user) => user.HasClaim(Permissions.ClaimType, Permissions.AdjustmentsApproval);
    }
}
