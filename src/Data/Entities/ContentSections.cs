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
