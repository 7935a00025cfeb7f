/*
 * Hosts the API in memory for tests against a database on the local server that is named per
 * factory instance, seeds the admin login through configuration, and drops that database when the
 * factory is disposed. Tests get an admin client from AdminClientAsync, reach the database through
 * Db, and post and read JSON in one step with PostReadAsync.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using AlveRex.Api.Controllers;
using AlveRex.Api.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace AlveRex.Api.Tests;

public class ApiFactory : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@alverex.test", AdminPassword = "S3cret!pass";
    /// <summary>
    /// A new GUID for each instance gives each fixture its own database, so test classes do not see
    /// each other's rows.
    /// </summary>
    private readonly string _database = $"alverex_test_{Guid.NewGuid():N}";
    /// <summary>
    /// Null leaves two-factor login off. TwoFactorApiFactory overrides this to turn it on.
    /// </summary>
    protected virtual string? TwoFactorSecret => null;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Server=127.0.0.1;Port=3306;Database={_database};User=alverex;Password=alverex");
        builder.UseSetting("Admin:Email", AdminEmail);
        builder.UseSetting("Admin:Password", AdminPassword);
        if (TwoFactorSecret is not null) builder.UseSetting("Admin:TwoFactorSecret", TwoFactorSecret);
    }

    public T Db<T>(Func<AppDbContext, T> use)
    {
        // Each call opens its own scope, and the context is disposed with it. Return plain values,
        // not tracked entities or queries that still need the context.
        using var scope = Services.CreateScope();
        return use(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    public async Task<HttpClient> AdminClientAsync()
    {
        var client = CreateClient();
        var login = await client.PostAsJsonAsync("api/v1/auth/login", new LoginRequest(AdminEmail, AdminPassword));
        // The login token becomes this client's default bearer header, so every later request on
        // it is sent as the admin.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (await login.Content.ReadFromJsonAsync<LoginResponse>())!.Token);
        return client;
    }

    public override async ValueTask DisposeAsync()
    {
        // Runs before base disposal, while the service provider that Db needs still exists.
        Db(db => db.Database.EnsureDeleted());
        await base.DisposeAsync();
    }
}

public class TwoFactorApiFactory : ApiFactory
{
    public const string Secret = "JBFHX9CSUMMI2IFV";
    protected override string? TwoFactorSecret => Secret;
}

public static class HttpClientJson
{
    public static async Task<T> PostReadAsync<T>(this HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        // A failing setup call throws here, so it is not read as a default object.
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }
}
