/*
 * Signs admin login tokens with an HMAC-SHA256 key read from the Jwt:Key setting. Program.cs
 * shares one instance, so the bearer middleware validates with the same Key that Issue signs with.
 */
using System.Security.Claims;
using System.Text;
using AlveRex.Api.Data.Entities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace AlveRex.Api.Data.Infrastructure;

public class JwtTokenIssuer(IConfiguration config)
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(12);

    public SymmetricSecurityKey Key { get; } = new(Encoding.UTF8.GetBytes(config["Jwt:Key"]!));

    public (string Token, DateTime ExpiresAt) Issue(AdminUser admin)
    {
        // Computed once, so the returned expiry matches the token's expiry exactly; for example, a
        // call at 08:00 UTC gives 20:00 UTC.
        var expiresAt = DateTime.UtcNow.Add(Lifetime);
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, admin.Id.ToString()), new Claim(ClaimTypes.Email, admin.Email)]),
            Expires = expiresAt,
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256)
        });
        return (token, expiresAt);
    }
}
