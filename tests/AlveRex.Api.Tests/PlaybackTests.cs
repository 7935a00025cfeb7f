/*
 * Checks that play tokens for channels, movies and episodes resolve into a play request listing
 * only active sources, and that a token is refused when it is reused, used from another device or
 * expired. Unknown tokens and unknown content get 404. Watch progress is stored per device and per
 * content, and the content type in the route is matched regardless of letter case.
 */
using System.Net;
using System.Net.Http.Json;
using AlveRex.Shared.Dtos;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Tests;

public class PlaybackTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    private static readonly PlaybackProfileDto Profile = new("UA", null, null, null);

    [Fact]
    public async Task Play_tokens_resolve_once_into_the_active_sources()
    {
        var admin = await api.AdminClientAsync();
        var client = api.CreateClient();
        var channel = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Live", null, null, 0, true));
        // This source is inactive and must never show up in a resolved play request.
        await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources", new ChannelSourceUpsertDto("Off", "https://c/0", "hls", 0, false, Profile));
        await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources", new ChannelSourceUpsertDto("On", "https://c/1", "hls", 1, true, Profile));
        var movie = await admin.PostReadAsync<MovieDto>("api/v1/movies", new MovieUpsertDto("Film", null, null, null, null, null, 0, true));
        await admin.PostReadAsync<MovieSourceDto>($"api/v1/movies/{movie.Id}/sources", new MovieSourceUpsertDto("HD", "https://m/1", "mp4", "m.vtt", 0, true, Profile));
        var series = await admin.PostReadAsync<SeriesDto>("api/v1/series", new SeriesUpsertDto("Show", null, null, null, 0, true));
        var episode = await admin.PostReadAsync<EpisodeDto>($"api/v1/series/{series.Id}/episodes", new EpisodeUpsertDto(1, 1, "Pilot", null, null, 0));
        await admin.PostReadAsync<EpisodeSourceDto>($"api/v1/episodes/{episode.Id}/sources", new EpisodeSourceUpsertDto("HD", "https://e/1", "hls", null, 0, true, new(null, null, null, null)));

        // Every token is requested for device tv-1. Resolve uses that device unless another is
        // given.
        async Task<string> Token(string path) => (await client.PostReadAsync<PlayTokenResponseDto>($"api/v1/{path}/play-token?deviceId=tv-1", new { })).Token;
        Task<HttpResponseMessage> Resolve(string token, string device = "tv-1") => client.GetAsync($"api/v1/stream/resolve?token={token}&deviceId={device}");

        var channelToken = await Token($"channels/{channel.Id}");
        var play = await (await Resolve(channelToken)).Content.ReadFromJsonAsync<PlayRequestDto>();
        Assert.Equal(("Live", false, "Channel"), (play!.Title, play.IsVod, play.ContentType));
        // Only the active source comes back, and it carries the user agent from its profile.
        Assert.Equal(["https://c/1"], play.Sources.Select(s => s.StreamUrl));
        Assert.Equal("UA", play.Sources[0].Playback.UserAgent);
        var moviePlay = await (await Resolve(await Token($"movies/{movie.Id}"))).Content.ReadFromJsonAsync<PlayRequestDto>();
        // Movies count as VOD and keep their subtitle URL. The channel above did not count as VOD.
        Assert.Equal(("Film", true, "m.vtt"), (moviePlay!.Title, moviePlay.IsVod, moviePlay.Sources.Single().SubtitleUrl));
        var episodePlay = await (await Resolve(await Token($"episodes/{episode.Id}"))).Content.ReadFromJsonAsync<PlayRequestDto>();
        Assert.Equal(("Pilot", "Episode", "https://e/1"), (episodePlay!.Title, episodePlay.ContentType, episodePlay.Sources.Single().StreamUrl));

        // The same token resolved a second time gets 401, so a token works only once.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Resolve(channelToken)).StatusCode);
        // A fresh token resolved from a different device gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Resolve(await Token($"channels/{channel.Id}"), "phone-2")).StatusCode);
        var expired = await Token($"movies/{movie.Id}");
        // Moves the expiry back one minute directly in the database, so the next resolve sees an
        // expired token.
        api.Db(db => db.PlayTokens.Where(t => t.Token == expired).ExecuteUpdate(s => s.SetProperty(t => t.ExpiresAt, DateTime.UtcNow.AddMinutes(-1))));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Resolve(expired)).StatusCode);
        // An unknown token gets 404, not the 401 given for a reused or expired one.
        Assert.Equal(HttpStatusCode.NotFound, (await Resolve("unknown")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("api/v1/movies/0/play-token?deviceId=tv-1", null)).StatusCode);
    }

    [Fact]
    public async Task Watch_progress_is_kept_per_device()
    {
        var client = api.CreateClient();
        // Channels do not take watch progress, so this request gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("api/v1/watch-progress/tv-1/channel/1", new WatchProgressUpsertDto(1, 2))).StatusCode);

        await client.PutAsJsonAsync("api/v1/watch-progress/tv-1/episode/3", new WatchProgressUpsertDto(100, 1200));
        // "Episode" with a capital E updates the same record: the position goes from 100 to 300.
        await client.PutAsJsonAsync("api/v1/watch-progress/tv-1/Episode/3", new WatchProgressUpsertDto(300, 1200));
        var progress = await client.GetFromJsonAsync<WatchProgressDto>("api/v1/watch-progress/tv-1/episode/3");
        Assert.Equal(("Episode", 3, 300, 1200), (progress!.ContentType, progress.ContentId, progress.PositionSeconds, progress.DurationSeconds));
        // No progress exists for the same episode on device tv-2.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/v1/watch-progress/tv-2/episode/3")).StatusCode);
    }
}
