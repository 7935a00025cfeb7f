/*
 * Transfer records for audit-log entries, sending a push notification, and listing past
 * notifications with their send result.
 */
namespace AlveRex.Shared.Dtos;

public record AuditLogDto(int Id, string AdminEmail, string Action, string? IpAddress, DateTime CreatedAt);
public record SendNotificationDto(string Title, string Body, string Topic);
public record NotificationLogDto(int Id, string Title, string Body, string Topic, DateTime SentAt, bool WasSent);
