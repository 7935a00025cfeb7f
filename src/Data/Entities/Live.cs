/*
 * Live-TV entities: channels with their ordered stream sources, scheduled matches that may point
 * at a channel, and timestamped reports against a single channel source.
 */
namespace AlveRex.Api.Data.Entities;

public enum MatchStatus { Upcoming = 0, Live = 1, Finished = 2 }

public class Channel
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? LogoUrl { get; set; }
    public int? CategoryId { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public List<ChannelSource> Sources { get; set; } = [];
}

/// <summary>
/// Unlike movie and episode sources, a channel source has no subtitle URL, which is why channel
/// play responses carry none.
/// </summary>
public class ChannelSource
{
    public int Id { get; set; }
    public int ChannelId { get; set; }
    public Channel? Channel { get; set; }
    public string Label { get; set; } = "";
    public string StreamUrl { get; set; } = "";
    public string StreamType { get; set; } = "";
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public PlaybackProfile Playback { get; set; } = new();
}

public class Match
{
    public int Id { get; set; }
    public string HomeTeam { get; set; } = "";
    public string AwayTeam { get; set; } = "";
    public string? HomeTeamLogo { get; set; }
    public string? AwayTeamLogo { get; set; }
    public string? Competition { get; set; }
    public DateTime MatchDateTime { get; set; }
    /// <summary>
    /// Nullable, so a match can be listed without a channel to watch it on.
    /// </summary>
    public int? ChannelId { get; set; }
    public MatchStatus Status { get; set; }
}

public class SourceReport
{
    public int Id { get; set; }
    public int ChannelSourceId { get; set; }
    public DateTime Timestamp { get; set; }
}
