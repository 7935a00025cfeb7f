/*
 * Entities for playback: header profiles attached to sources, single-use play tokens, per-device
 * watch progress and view logs.
 */
namespace AlveRex.Api.Data.Entities;

/// <summary>
/// The two enums number their shared members differently: Movie is 0 here but 1 in PlayContentType.
/// Values must therefore be mapped by name, not cast.
/// </summary>
public enum WatchContentType { Movie = 0, Episode = 1 }
public enum PlayContentType { Channel = 0, Movie = 1, Episode = 2 }

public class PlaybackProfile
{
    public string? UserAgent { get; set; }
    public string? Referer { get; set; }
    public string? Origin { get; set; }
    public string? CustomHeadersJson { get; set; }
}

public class PlayToken
{
    public int Id { get; set; }
    /// <summary>
    /// Each new token gets a fresh GUID formatted as 32 hex digits without hyphens.
    /// </summary>
    public string Token { get; set; } = Guid.NewGuid().ToString("N");
    public PlayContentType ContentType { get; set; }
    public int ContentId { get; set; }
    public string? DeviceId { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? UsedAt { get; set; }
}

public class WatchProgress
{
    public int Id { get; set; }
    public string DeviceId { get; set; } = "";
    public WatchContentType ContentType { get; set; }
    public int ContentId { get; set; }
    public int PositionSeconds { get; set; }
    public int DurationSeconds { get; set; }
    public DateTime LastWatchedAt { get; set; }
}

public class ViewLog
{
    public int Id { get; set; }
    public int? ChannelId { get; set; }
    public int? MatchId { get; set; }
    public string? DeviceId { get; set; }
    public DateTime Timestamp { get; set; }
}
