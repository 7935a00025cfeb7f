/*
 * Checks that password login issues a bearer token that admin endpoints accept and that the login
 * is written to the audit log, and that wrong credentials get 401. With the two-factor fixture,
 * login takes two steps: the first call reports that a code is needed and gives no token, and the
 * second must carry the current TOTP code computed from the same secret the fixture configured.
 */
using System.Net;
using System.Net.Http.Json;
using AlveRex.Api.Controllers;
using AlveRex.Shared.Dtos;
using OtpNet;

namespace AlveRex.Api.Tests;

public class AuthTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Password_login_gives_a_token_that_admin_actions_accept_and_is_audited()
    {
        var client = await api.AdminClientAsync();

        var created = await client.PostAsJsonAsync("api/v1/channels", new ChannelUpsertDto("News", null, null, 1, true));
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var log = await client.GetFromJsonAsync<List<AuditLogDto>>("api/v1/audit-log");
        // The login shows up in the audit log under the admin's email with the action "Login".
        Assert.Contains(log!, a => a.AdminEmail == ApiFactory.AdminEmail && a.Action == "Login");
    }

    [Fact]
    public async Task Wrong_password_or_unknown_email_gives_401()
    {
        var client = api.CreateClient();

        var wrongPassword = await client.PostAsJsonAsync("api/v1/auth/login", new LoginRequest(ApiFactory.AdminEmail, "nope"));
        // An unknown email gets the same 401 as a wrong password.
        var unknownEmail = await client.PostAsJsonAsync("api/v1/auth/login", new LoginRequest("who@alverex.test", ApiFactory.AdminPassword));
        Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, unknownEmail.StatusCode);
    }
}

public class TwoFactorAuthTests(TwoFactorApiFactory api) : IClassFixture<TwoFactorApiFactory>
{
    [Fact]
    public async Task Two_factor_admin_needs_the_current_code()
    {
        var client = api.CreateClient();

        var first = await (await client.PostAsJsonAsync("api/v1/auth/login", new LoginRequest(ApiFactory.AdminEmail, ApiFactory.AdminPassword)))
            .Content.ReadFromJsonAsync<LoginResponse>();
        Assert.True(first!.RequiresTwoFactor);
        // The first step gives an empty token, so a password alone grants no access.
        Assert.Empty(first.Token);

        var code = new Totp(Base32Encoding.ToBytes(TwoFactorApiFactory.Secret)).ComputeTotp();
        // Uses whichever of 000000 and 111111 differs from the current code, so this code is
        // always wrong.
        var wrong = await client.PostAsJsonAsync("api/v1/auth/login/2fa", new TwoFactorLoginRequest(ApiFactory.AdminEmail, ApiFactory.AdminPassword, code == "000000" ? "111111" : "000000"));
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

        var right = await client.PostAsJsonAsync("api/v1/auth/login/2fa", new TwoFactorLoginRequest(ApiFactory.AdminEmail, ApiFactory.AdminPassword, code));
        var token = (await right.Content.ReadFromJsonAsync<LoginResponse>())!.Token;
        // The token is set on this request only, because this client has no default authorization
        // header.
        var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/audit-log") { Headers = { Authorization = new("Bearer", token) } };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(request)).StatusCode);
    }
}
