/*
 * Configures the API host with a MariaDB-backed context, controllers, an HTTP-client notification
 * sender and JWT bearer authentication. Before serving, it applies pending migrations and, if no
 * admin account exists, creates one from the Admin configuration section.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Api.Data.Infrastructure;
using AlveRex.Api.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<AppDbContext>(o => o.UseMySql(
    builder.Configuration.GetConnectionString("Default"), new MariaDbServerVersion(new Version(10, 11))));
builder.Services.AddControllers();
builder.Services.AddHttpClient<INotificationSender, FcmNotificationSender>();
// Created before the container is built, so the same key signs tokens and validates them in the
// bearer options below.
var tokens = new JwtTokenIssuer(builder.Configuration);
builder.Services.AddSingleton(tokens);
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(o => o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = tokens.Key
    });

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    db.Database.Migrate();
    var admin = app.Configuration.GetSection("Admin");
    // Seeding runs only when the table is empty and both Email and Password are configured;
    // otherwise nothing is added.
    if (!db.AdminUsers.Any() && admin["Email"] is { } email && admin["Password"] is { } password)
    {
        var user = new AdminUser { Email = email, TwoFactorSecret = admin["TwoFactorSecret"] };
        user.PasswordHash = new PasswordHasher<AdminUser>().HashPassword(user, password);
        db.AdminUsers.Add(user);
        db.SaveChanges();
    }
}

// Authentication runs before authorization so the bearer token's claims are set when authorization
// is checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program;
