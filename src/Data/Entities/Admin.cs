/*
 * Entity classes for admin accounts, their audit trail, key-value app settings and a record of
 * push notifications. Their string properties default to empty strings, so they are non-null
 * before being filled.
 */
namespace AlveRex.Api.Data.Entities;

public class AdminUser
{
    public int Id { get; set; }
    public string Email { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    public string? TwoFactorSecret { get; set; }
}

public class AuditLog
{
    public int Id { get; set; }
    public string AdminEmail { get; set; } = "";
    public string Action { get; set; } = "";
    public string? IpAddress { get; set; }
    /// <summary>
    /// Set to the UTC time when the object is constructed, not when it is saved.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

public class AppSetting
{
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}

public class NotificationLog
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string Topic { get; set; } = "";
    public DateTime SentAt { get; set; } = DateTime.UtcNow;
    public bool WasSent { get; set; }
}
