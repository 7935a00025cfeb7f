/*
 * Round-trips channels, movies, series with their episodes, and matches through the admin client.
 * The tests check that nested sources and their playback profiles survive creates and updates, and
 * that deleting a parent leaves no readable children. Matches also check which status values are
 * accepted and that filtering by status works.
 */
using System.Net;
using System.Net.Http.Json;
using AlveRex.Shared.Dtos;

namespace AlveRex.Api.Tests;

public class CatalogTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Playback profile shared by all tests. Its last field is a JSON string of headers, so it must
    /// come back unchanged for record equality to hold.
    /// </summary>
    private static readonly PlaybackProfileDto Profile = new("AlveRexPlayer", "https://ref.example", null, "{\"X-Key\":\"1\"}");

    [Fact]
    public async Task Channels_with_sources_and_playback_profiles()
    {
        var admin = await api.AdminClientAsync();
        var channel = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Sport 1", "logo.png", null, 2, true));
        // A new channel comes back with an empty Sources list, not null.
        Assert.Empty(channel.Sources!);
        var source = await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources",
            new ChannelSourceUpsertDto("HD", "https://s/1.m3u8", "hls", 0, true, Profile));
        // Record equality compares all four profile fields with what was sent.
        Assert.Equal(Profile, source.Playback);

        await admin.PutAsJsonAsync($"api/v1/channels/{channel.Id}/sources/{source.Id}",
            new ChannelSourceUpsertDto("SD", "https://s/2.m3u8", "hls", 1, false, Profile with { UserAgent = "Other" }));
        var sources = await admin.GetFromJsonAsync<List<ChannelSourceDto>>($"api/v1/channels/{channel.Id}/sources");
        Assert.Equal(("SD", false, "Other"), (sources![0].Label, sources[0].IsActive, sources[0].Playback.UserAgent));

        await admin.PutAsJsonAsync($"api/v1/channels/{channel.Id}", new ChannelUpsertDto("Sport One", null, null, 2, true));
        // A single channel can be read without logging in.
        Assert.Equal("Sport One", (await api.CreateClient().GetFromJsonAsync<ChannelDto>($"api/v1/channels/{channel.Id}"))!.Name);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/channels/{channel.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/v1/channels/{channel.Id}")).StatusCode);
        // After the channel is deleted, deleting its source also gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/v1/channels/{channel.Id}/sources/{source.Id}")).StatusCode);
    }

    [Fact]
    public async Task Movies_with_sources()
    {
        var admin = await api.AdminClientAsync();
        var movie = await admin.PostReadAsync<MovieDto>("api/v1/movies", new MovieUpsertDto("Heat", "p.jpg", "LA", 1995, 170, null, 0, true));
        var source = await admin.PostReadAsync<MovieSourceDto>($"api/v1/movies/{movie.Id}/sources",
            new MovieSourceUpsertDto("1080p", "https://m/heat.mp4", "mp4", "heat.vtt", 0, true, Profile));
        await admin.PutAsJsonAsync($"api/v1/movies/{movie.Id}/sources/{source.Id}",
            new MovieSourceUpsertDto("720p", "https://m/heat.mp4", "mp4", null, 0, true, Profile));
        // The update clears the subtitle. The cast gives the expected tuple a string? element so
        // it matches the listed type.
        Assert.Equal([("720p", (string?)null)], (await admin.GetFromJsonAsync<List<MovieSourceDto>>($"api/v1/movies/{movie.Id}/sources"))!
            .Select(s => (s.Label, s.SubtitleUrl)));

        await admin.PutAsJsonAsync($"api/v1/movies/{movie.Id}", new MovieUpsertDto("Heat (1995)", null, null, 1995, 171, null, 0, true));
        Assert.Equal(171, (await admin.GetFromJsonAsync<MovieDto>($"api/v1/movies/{movie.Id}"))!.DurationMinutes);
        // Movie id 0 does not exist, so adding a source to it gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("api/v1/movies/0/sources", source)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/movies/{movie.Id}")).StatusCode);
        // After the movie is deleted, its sources route returns an empty list, not 404.
        Assert.Empty((await admin.GetFromJsonAsync<List<MovieSourceDto>>($"api/v1/movies/{movie.Id}/sources"))!);
    }

    [Fact]
    public async Task Series_with_episodes_and_episode_sources()
    {
        var admin = await api.AdminClientAsync();
        var series = await admin.PostReadAsync<SeriesDto>("api/v1/series", new SeriesUpsertDto("Dark", null, null, null, 0, true));
        var second = await admin.PostReadAsync<EpisodeDto>($"api/v1/series/{series.Id}/episodes", new EpisodeUpsertDto(1, 2, "Lies", null, 50, 2));
        var first = await admin.PostReadAsync<EpisodeDto>($"api/v1/series/{series.Id}/episodes", new EpisodeUpsertDto(1, 1, "Secrets", null, 50, 1));
        // The second episode was created first, yet it is listed after the first one. The order
        // comes from the episode fields, not from the order of creation.
        Assert.Equal([first.Id, second.Id], (await admin.GetFromJsonAsync<List<EpisodeDto>>($"api/v1/series/{series.Id}/episodes"))!.Select(e => e.Id));
        // Moves that episode to season 2 with a new title, duration and last field.
        await admin.PutAsJsonAsync($"api/v1/series/{series.Id}/episodes/{second.Id}", new EpisodeUpsertDto(2, 1, "Past", null, 55, 3));

        var source = await admin.PostReadAsync<EpisodeSourceDto>($"api/v1/episodes/{first.Id}/sources",
            new EpisodeSourceUpsertDto("HD", "https://e/1.m3u8", "hls", null, 0, true, Profile));
        await admin.PutAsJsonAsync($"api/v1/episodes/{first.Id}/sources/{source.Id}",
            new EpisodeSourceUpsertDto("HD", "https://e/1b.m3u8", "hls", "1.vtt", 0, true, Profile));
        Assert.Equal("https://e/1b.m3u8", (await admin.GetFromJsonAsync<List<EpisodeSourceDto>>($"api/v1/episodes/{first.Id}/sources"))![0].StreamUrl);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/episodes/{first.Id}/sources/{source.Id}")).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/series/{series.Id}/episodes/{first.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/series/{series.Id}")).StatusCode);
        // After the series is deleted, its episodes route returns an empty list.
        Assert.Empty((await admin.GetFromJsonAsync<List<EpisodeDto>>($"api/v1/series/{series.Id}/episodes"))!);
    }

    [Fact]
    public async Task Matches_refuse_a_bad_status_and_filter_by_status()
    {
        var admin = await api.AdminClientAsync();
        // A fixed kickoff keeps the values stable. Only the status matters in this test.
        var kickoff = new DateTime(2026, 12, 12, 20, 0, 0);
        // "Postponed" is not an accepted status, so the request gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/v1/matches",
            new MatchUpsertDto("A", "B", null, null, null, kickoff, null, "Postponed"))).StatusCode);
        var live = await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("Hull", "Leeds", null, null, "Cup", kickoff, null, "Upcoming"));
        // The lowercase "finished" is accepted, so status matching ignores case.
        await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("York", "Bath", null, null, null, kickoff, null, "finished"));

        Assert.Equal(HttpStatusCode.NoContent, (await admin.PutAsJsonAsync($"api/v1/matches/{live.Id}", new MatchUpsertDto("Hull", "Leeds", null, null, "Cup", kickoff, null, "Live"))).StatusCode);
        // Filtering with the lowercase "live" returns only the updated match.
        Assert.Equal([live.Id], (await admin.GetFromJsonAsync<List<MatchDto>>("api/v1/matches?status=live"))!.Select(m => m.Id));
        // Only this test creates matches in this class, so the unfiltered list holds exactly these
        // two.
        Assert.Equal(2, (await admin.GetFromJsonAsync<List<MatchDto>>("api/v1/matches"))!.Count);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/matches/{live.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/v1/matches/{live.Id}")).StatusCode);
    }
}
