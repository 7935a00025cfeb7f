/*
 * Drives the screens API end to end through the ApiFactory fixture. An admin client seeds
 * channels, matches, movies, series, watch progress and a home screen with sections. An anonymous
 * client then reads the assembled screen, and the test checks each section's payload. A second
 * test exercises the admin endpoints for screens and sections, including the status codes returned
 * for duplicate keys, unknown section types and mismatched screen keys.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AlveRex.Shared.Dtos;

namespace AlveRex.Api.Tests;

public class ScreensTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Home_screen_returns_each_active_section_with_its_payload()
    {
        var admin = await api.AdminClientAsync();
        // Sort orders 1 and 2 put Quiet before Broken, which is the order the ChannelsGrid
        // assertion expects.
        var quiet = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Quiet", null, null, 1, true));
        var broken = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Broken", null, null, 2, true));
        // Only Broken gets a source. The three reports filed against it next are expected to
        // surface as hasIssue true, while Quiet stays false.
        await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{broken.Id}/sources",
            new ChannelSourceUpsertDto("HD", "https://s/b.m3u8", "hls", 0, true, new(null, null, null, null)));
        for (var i = 0; i < 3; i++) await admin.PostAsync($"api/v1/reports/channel/{broken.Id}", null);
        var at = DateTime.UtcNow;
        // One Live match now and one Upcoming match a day later: MatchesSlider is expected to
        // carry both, and LiveNow only the Live one.
        await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("A", "B", null, null, null, at, null, "Live"));
        await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("C", "D", null, null, null, at.AddDays(1), null, "Upcoming"));
        await admin.PostReadAsync<MovieDto>("api/v1/movies", new MovieUpsertDto("Shown", null, null, null, null, null, 0, true));
        // Inactive movie, which is expected to be left out of MoviesGrid.
        await admin.PostReadAsync<MovieDto>("api/v1/movies", new MovieUpsertDto("Hidden", null, null, null, null, null, 1, false));
        await admin.PostReadAsync<SeriesDto>("api/v1/series", new SeriesUpsertDto("Dark", null, null, null, 0, true));
        // Progress for content 7 on device dev-1. ContinueWatching shows it only when the screen
        // is requested with that deviceId.
        await admin.PutAsJsonAsync("api/v1/watch-progress/dev-1/movie/7", new WatchProgressUpsertDto(60, 600));
        await admin.PostReadAsync<int>("api/v1/screens-admin", new { Key = "home", Title = "Home" });
        string[] types = ["ChannelsGrid", "MatchesSlider", "LiveNow", "MoviesGrid", "SeriesGrid", "ContinueWatching", "Banner", "AdSlot"];
        // Each section's order equals its index, so the returned sections are expected in the same
        // order as the types array. The shared config supplies the image URL that Banner and
        // AdSlot echo back.
        for (var i = 0; i < types.Length; i++)
            await admin.PostReadAsync<int>("api/v1/screens/home/sections", new SectionUpsertDto(types[i], i, "{\"limit\":5,\"imageUrl\":\"b.png\"}", true));
        // Inactive section, which is expected to be missing from the public response; this is why
        // the type list matches exactly eight entries.
        await admin.PostReadAsync<int>("api/v1/screens/home/sections", new SectionUpsertDto("CategoryList", 9, "", false));

        var sections = (await api.CreateClient().GetFromJsonAsync<JsonElement>("api/v1/screens/home?deviceId=dev-1")).GetProperty("sections");
        string Payload(int i) => sections[i].GetProperty("payload").GetRawText();
        Assert.Equal(types, sections.EnumerateArray().Select(s => s.GetProperty("type").GetString()));
        Assert.Equal([(quiet.Id, false), (broken.Id, true)], sections[0].GetProperty("payload").EnumerateArray()
            .Select(c => (c.GetProperty("id").GetInt32(), c.GetProperty("hasIssue").GetBoolean())));
        Assert.Equal(2, sections[1].GetProperty("payload").GetArrayLength());
        Assert.Contains("\"homeTeam\":\"A\"", Payload(2));
        Assert.DoesNotContain("\"homeTeam\":\"C\"", Payload(2));
        Assert.Contains("Shown", Payload(3));
        Assert.DoesNotContain("Hidden", Payload(3));
        Assert.Contains("Dark", Payload(4));
        Assert.Contains("\"contentId\":7", Payload(5));
        Assert.Contains("b.png", Payload(6));
        Assert.Contains("b.png", Payload(7));
        // Without a deviceId, ContinueWatching at index 5 is expected to come back as an empty
        // array.
        Assert.Equal("[]", (await api.CreateClient().GetFromJsonAsync<JsonElement>("api/v1/screens/home"))
            .GetProperty("sections")[5].GetProperty("payload").GetRawText());
    }

    [Fact]
    public async Task Screen_admin_manages_screens_and_sections()
    {
        var admin = await api.AdminClientAsync();
        await admin.PostReadAsync<int>("api/v1/screens-admin", new { Key = "kids", Title = "Kids" });
        Assert.Equal(HttpStatusCode.Conflict, (await admin.PostAsJsonAsync("api/v1/screens-admin", new { Key = "kids", Title = "Again" })).StatusCode);
        Assert.Contains(await admin.GetFromJsonAsync<List<ScreenSummaryDto>>("api/v1/screens-admin"), s => s.Key == "kids");
        // Carousel is not an accepted section type, so the request is rejected.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/v1/screens/kids/sections", new SectionUpsertDto("Carousel", 0, "", true))).StatusCode);

        var banner = await admin.PostReadAsync<int>("api/v1/screens/kids/sections", new SectionUpsertDto("Banner", 0, "", true));
        var movies = await admin.PostReadAsync<int>("api/v1/screens/kids/sections", new SectionUpsertDto("MoviesGrid", 1, "", true));
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PutAsJsonAsync($"api/v1/screens/kids/sections/{banner}", new SectionUpsertDto("AdSlot", 0, "{\"unit\":1}", false))).StatusCode);
        // Moves banner to order 5, behind movies at 1. The admin listing is expected to be sorted
        // by order and to include the inactive section.
        await admin.PutAsJsonAsync("api/v1/screens/kids/sections/reorder", new ReorderRequest([new(banner, 5), new(movies, 1)]));
        Assert.Equal([new SectionAdminDto(movies, "MoviesGrid", 1, "", true), new SectionAdminDto(banner, "AdSlot", 5, "{\"unit\":1}", false)],
            await admin.GetFromJsonAsync<List<SectionAdminDto>>("api/v1/screens-admin/kids/sections"));

        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/screens/kids/sections/{movies}")).StatusCode);
        // Section ids are looked up within the named screen, so a valid id under another key gives
        // NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"api/v1/screens/other/sections/{banner}")).StatusCode);
        Assert.Single((await admin.GetFromJsonAsync<List<SectionAdminDto>>("api/v1/screens-admin/kids/sections"))!);
    }
}
