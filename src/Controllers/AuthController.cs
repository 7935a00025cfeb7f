/*
 * Authenticates admin users by email and password, adds an optional TOTP step, and issues a JWT.
 * Both login endpoints check the password again through FindAdminAsync. An account with a stored
 * two-factor secret gets no token from Login, only a flag telling the client to call login/2fa
 * with a code. Each successful sign-in writes an audit entry with the client IP.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Api.Data.Infrastructure;
using AlveRex.Api.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using OtpNet;

namespace AlveRex.Api.Controllers;

public record LoginRequest(string Email, string Password);
public record LoginResponse(string Token, DateTime? ExpiresAt, bool RequiresTwoFactor);
public record TwoFactorLoginRequest(string Email, string Password, string Code);

[ApiController]
[Route("api/v1/auth")]
public class AuthController : ControllerBase
{
    private readonly AppDbContext _db;
    private readonly JwtTokenIssuer _tokens;
    public AuthController(AppDbContext db, JwtTokenIssuer tokens) { _db = db; _tokens = tokens; }

    [HttpPost("login")]
    public async Task<ActionResult<LoginResponse>> Login(LoginRequest request)
    {
        var admin = await FindAdminAsync(request.Email, request.Password);
        if (admin is null) return Unauthorized();
        // In this response the token is empty and the expiry is null.
        if (admin.TwoFactorSecret is not null) return new LoginResponse("", null, RequiresTwoFactor: true);
        return await IssueTokenAsync(admin, "Login");
    }

    [HttpPost("login/2fa")]
    public async Task<ActionResult<LoginResponse>> LoginTwoFactor(TwoFactorLoginRequest request)
    {
        var admin = await FindAdminAsync(request.Email, request.Password);
        // The secret is stored in Base32. A null admin and an account without a secret both fail
        // here, so 2FA login is refused for accounts that are not enrolled.
        if (admin?.TwoFactorSecret is null ||
            !new Totp(Base32Encoding.ToBytes(admin.TwoFactorSecret)).VerifyTotp(request.Code, out _, VerificationWindow.RfcSpecifiedNetworkDelay))
            return Unauthorized();
        return await IssueTokenAsync(admin, "Login (2FA)");
    }

    private async Task<AdminUser?> FindAdminAsync(string email, string password)
    {
        var admin = await _db.AdminUsers.FirstOrDefaultAsync(a => a.Email == email);
        // Any result other than Failed counts as a match. An unknown email and a wrong password
        // both give null, so callers cannot tell them apart.
        return admin is not null && new PasswordHasher<AdminUser>().VerifyHashedPassword(admin, admin.PasswordHash, password)
            != PasswordVerificationResult.Failed ? admin : null;
    }

    private async Task<LoginResponse> IssueTokenAsync(AdminUser admin, string action)
    {
        var (token, expiresAt) = _tokens.Issue(admin);
        // The audit entry is saved before the token is returned, so a failed save produces an
        // error instead of a token.
        _db.AuditLogs.Add(new AuditLog { AdminEmail = admin.Email, Action = action, IpAddress = HttpContext.ClientIp() });
        await _db.SaveChangesAsync();
        return new LoginResponse(token, expiresAt, false);
    }
}
