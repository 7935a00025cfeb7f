/*
 * Transfer records for play tokens, the play request with its sources and start position, saved
 * watch progress, view logging and most-watched counts.
 */
namespace AlveRex.Shared.Dtos;

public record PlayTokenResponseDto(string Token, int ExpiresInSeconds);
public record PlaySourceDto(string Label, string StreamUrl, string StreamType, PlaybackProfileDto Playback, string? SubtitleUrl);
public record PlayRequestDto(string Title, List<PlaySourceDto> Sources, bool IsVod, int StartPositionSeconds, string ContentType, int ContentId);
public record WatchProgressDto(string ContentType, int ContentId, int PositionSeconds, int DurationSeconds, DateTime LastWatchedAt);
public record WatchProgressUpsertDto(int PositionSeconds, int DurationSeconds);
/// <summary>
/// ChannelId and MatchId are both nullable, so a view can be logged against either one.
/// </summary>
public record LogViewDto(int? ChannelId, int? MatchId, string? DeviceId);
public record MostWatchedItemDto(int? ChannelId, int? MatchId, string Name, int Count);
