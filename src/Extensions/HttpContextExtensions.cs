/*
 * Gives the connection's remote IP as text, or null when unknown.
 */
namespace AlveRex.Api.Extensions;

public static class HttpContextExtensions
{
    public static string? ClientIp(this HttpContext context) => context.Connection.RemoteIpAddress?.ToString();
}
