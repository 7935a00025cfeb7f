/*
 * Transfer records for live TV: channels with their stream sources and playback headers, matches,
 * source reports and search results. Upsert records leave out Id, and the channel upsert also
 * leaves out Sources and HasIssue.
 */
namespace AlveRex.Shared.Dtos;

public record PlaybackProfileDto(string? UserAgent, string? Referer, string? Origin, string? CustomHeadersJson);
public record ChannelSourceDto(int Id, string Label, string StreamUrl, string StreamType, int Order, bool IsActive, PlaybackProfileDto Playback);
public record ChannelSourceUpsertDto(string Label, string StreamUrl, string StreamType, int Order, bool IsActive, PlaybackProfileDto Playback);
/// <summary>
/// Sources is nullable so a channel can be sent without its source list, and HasIssue is false when
/// not given.
/// </summary>
public record ChannelDto(int Id, string Name, string? LogoUrl, int? CategoryId, int Order, bool IsActive, List<ChannelSourceDto>? Sources, bool HasIssue = false);
public record ChannelUpsertDto(string Name, string? LogoUrl, int? CategoryId, int Order, bool IsActive);
public record MatchDto(int Id, string HomeTeam, string AwayTeam, string? HomeTeamLogo, string? AwayTeamLogo, string? Competition, DateTime MatchDateTime, int? ChannelId, string Status);
public record MatchUpsertDto(string HomeTeam, string AwayTeam, string? HomeTeamLogo, string? AwayTeamLogo, string? Competition, DateTime MatchDateTime, int? ChannelId, string Status);
public record ReportCreateDto(int ChannelSourceId);
public record SourceReportSummaryDto(int ChannelSourceId, string ChannelName, string SourceLabel, int Count, DateTime LastReportedAt);
public record SearchResultDto(List<ChannelDto> Channels, List<MatchDto> Matches);
