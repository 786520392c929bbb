// Stand-in back end: issues and checks the signed JWTs the client keeps.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using QuanoRia.Royalty.Shared.Constants.Permission;

namespace QuanoRia.Royalty.Server
{
    public class Tokens
    {
        private readonly SymmetricSecurityKey _key;

        public Tokens(IConfiguration configuration)
        {
            _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]));
        }

        public string Issue(StubUser user)
        {
            var claims = new List<Claim>
            {
                new(JwtRegisteredClaimNames.NameId, user.UserId.ToString()),
                new(JwtRegisteredClaimNames.UniqueName, user.Username),
                new(JwtRegisteredClaimNames.GivenName, user.FirstName ?? ""),
                new(JwtRegisteredClaimNames.FamilyName, user.LastName ?? ""),
                new(JwtRegisteredClaimNames.Email, user.Email ?? ""),
                new(Permissions.AdminPages, (user.AllowAdminPages ?? 0).ToString()),
                new(Permissions.LocalPermissions, user.LocalPermissions.ToString())
            };
            claims.AddRange(user.Permissions.Select(p => new Claim(Permissions.ClaimType, p)));
            var token = new JwtSecurityToken("stub", "client", claims, expires: DateTime.UtcNow.AddHours(8),
                signingCredentials: new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// The user id of a valid token, or null.
        /// </summary>
        public int? UserId(string token)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                var principal = handler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidIssuer = "stub", ValidAudience = "client", IssuerSigningKey = _key
                }, out _);
                return int.Parse(principal.FindFirst(JwtRegisteredClaimNames.NameId).Value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
