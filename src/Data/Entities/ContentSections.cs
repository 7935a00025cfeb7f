/*
 * Catalog entities: categories, movies and series with their episodes, the stream sources behind
 * movies and episodes, and configurable screens made of ordered sections. Each source row holds a
 * URL, a stream type, an optional subtitle URL, an Order used to sort sources and an active flag.
 * It also holds a nested PlaybackProfile of request headers, and StreamController reads these to
 * build play responses.
 */
namespace AlveRex.Api.Data.Entities;

public enum SectionType
{
    ChannelsGrid = 0,
    MatchesSlider = 1,
    MoviesGrid = 2,
    SeriesGrid = 3,
    ContinueWatching = 4,
    Banner = 5,
    CategoryList = 6,
    LiveNow = 7,
    AdSlot = 8
}

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? IconUrl { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
}

public class Movie
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string? PosterUrl { get; set; }
    public string? Description { get; set; }
    public int? ReleaseYear { get; set; }
    public int? DurationMinutes { get; set; }
    public int? CategoryId { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Initialized to an empty list, so code that filters sources, such as the stream resolver,
    /// never sees null from a newly constructed movie.
    /// </summary>
    public List<MovieSource> Sources { get; set; } = [];
}

public class MovieSource
{
    public int Id { get; set; }
    public int MovieId { get; set; }
    public string Label { get; set; } = "";
    public string StreamUrl { get; set; } = "";
    public string StreamType { get; set; } = "";
    public string? SubtitleUrl { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Created with an empty profile, so the resolver can read its header fields without a null
    /// check; each field may still be null.
    /// </summary>
    public PlaybackProfile Playback { get; set; } = new();
}

public class Series
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string? PosterUrl { get; set; }
    public string? Description { get; set; }
    public int? CategoryId { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// Unlike Movie and Series, an episode has no IsActive flag; only its sources are filtered by
/// activity when resolved.
/// </summary>
public class Episode
{
    public int Id { get; set; }
    public int SeriesId { get; set; }
    public int SeasonNumber { get; set; }
    public int EpisodeNumber { get; set; }
    public string Title { get; set; } = "";
    public string? ThumbnailUrl { get; set; }
    public int? DurationMinutes { get; set; }
    public int Order { get; set; }
    public List<EpisodeSource> Sources { get; set; } = [];
}

public class EpisodeSource
{
    public int Id { get; set; }
    public int EpisodeId { get; set; }
    public string Label { get; set; } = "";
    public string StreamUrl { get; set; } = "";
    public string StreamType { get; set; } = "";
    public string? SubtitleUrl { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public PlaybackProfile Playback { get; set; } = new();
}

public class Screen
{
    public int Id { get; set; }
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public List<Section> Sections { get; set; } = [];
}

public class Section
{
    public int Id { get; set; }
    public int ScreenId { get; set; }
    /// <summary>
    /// null! silences the nullable warning; the property holds null until it is assigned or loaded.
    /// </summary>
    public Screen Screen { get; set; } = null!;
    public SectionType Type { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Section settings are kept as a raw JSON string, and this type does not parse it.
    /// </summary>
    public string SettingsJson { get; set; } = "";
    public bool IsActive { get; set; }
}
