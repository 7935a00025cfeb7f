using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Api.Data.Infrastructure;
using AlveRex.Api.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

public record LoginRequest(string Email, string Password);
public record LoginResponse(string Token, DateTime? ExpiresAt, bool RequiresTwoFactor);
public record TwoFactorLoginRequest(string Email, string Password, string Code);
