/*
 * Exercises the reporting, view analytics, app settings, ads and search endpoints end to end. Each
 * test creates its data through the admin client and then reads it, often through an anonymous
 * client. All tests in the class share one fixture database, and assertions on exact lists hold
 * because each kind of data here is created by only one test.
 */
using System.Net;
using System.Net.Http.Json;
using AlveRex.Shared.Dtos;

namespace AlveRex.Api.Tests;

public class AppServicesTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Source_reports_are_summed_up_and_flag_sources_with_many_reports()
    {
        var admin = await api.AdminClientAsync();
        var channel = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Reported", null, null, 0, true));
        var first = await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources", new ChannelSourceUpsertDto("A", "u", "hls", 0, true, new(null, null, null, null)));
        var second = await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources", new ChannelSourceUpsertDto("B", "u", "hls", 1, true, new(null, null, null, null)));
        var client = api.CreateClient();
        // These are three anonymous channel-level reports. The summary below expects all three
        // credited to source A rather than B.
        for (var i = 0; i < 3; i++) await client.PostAsync($"api/v1/reports/channel/{channel.Id}", null);
        // A report on a single source is accepted with 204 and no body.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("api/v1/reports", new ReportCreateDto(second.Id))).StatusCode);
        // Id 0 matches no source, so the API is expected to refuse the report with 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/v1/reports", new ReportCreateDto(0))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("api/v1/reports/channel/0", null)).StatusCode);

        var summary = await admin.GetFromJsonAsync<List<SourceReportSummaryDto>>("api/v1/reports/summary");
        // Expected: A with 3 reports and then B with 1, each carrying the channel name and the
        // source label.
        Assert.Equal([(first.Id, "Reported", "A", 3), (second.Id, "Reported", "B", 1)], summary!.Select(s => (s.ChannelSourceId, s.ChannelName, s.SourceLabel, s.Count)));
        // A's 3 reports put it on this list and B's single report does not, so the cutoff lies
        // between those two counts.
        Assert.Equal([first.Id], await client.GetFromJsonAsync<List<int>>("api/v1/reports/recent-issue-source-ids"));
    }

    [Fact]
    public async Task Views_rank_the_most_watched_channels()
    {
        var admin = await api.AdminClientAsync();
        var channel = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Popular", null, null, 0, true));
        // Two views of the real channel, one of an id with no channel, and one with a null id. All
        // four are accepted with 204.
        foreach (var id in new int?[] { channel.Id, channel.Id, 424242, null })
            Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsJsonAsync("api/v1/analytics/view", new LogViewDto(id, 1, "tv"))).StatusCode);

        // The channel ranks first with 2 views. Id 424242 has no channel, so it appears with 1
        // view under the name "#424242". The view with a null id is left out of the ranking.
        Assert.Equal([new MostWatchedItemDto(channel.Id, null, "Popular", 2), new MostWatchedItemDto(424242, null, "#424242", 1)],
            await admin.GetFromJsonAsync<List<MostWatchedItemDto>>("api/v1/analytics/most-watched"));
    }

    [Fact]
    public async Task App_settings_are_read_by_all_and_upserted_by_admins()
    {
        var admin = await api.AdminClientAsync();
        await admin.PutAsJsonAsync("api/v1/app-settings", new Dictionary<string, string> { ["minVersion"] = "1.0", ["theme"] = "dark" });
        // The second PUT sends only minVersion. The expected result still holds theme, so a PUT
        // updates the keys it sends and keeps the others.
        await admin.PutAsJsonAsync("api/v1/app-settings", new Dictionary<string, string> { ["minVersion"] = "1.2" });
        Assert.Equal(new Dictionary<string, string> { ["minVersion"] = "1.2", ["theme"] = "dark" },
            await api.CreateClient().GetFromJsonAsync<Dictionary<string, string>>("api/v1/app-settings"));
    }

    [Fact]
    public async Task Ads_are_managed_by_admins_and_served_per_app()
    {
        var admin = await api.AdminClientAsync();
        var network = await admin.PostReadAsync<AdNetworkDto>("api/v1/ads/networks", new AdNetworkUpsertDto("AdMob", true, 1));
        var banner = await admin.PostReadAsync<AdUnitDto>("api/v1/ads/units", new AdUnitUpsertDto(network.Id, "Banner", "ca-1", "home", "Catalog", true));
        var preRoll = await admin.PostReadAsync<AdUnitDto>("api/v1/ads/units", new AdUnitUpsertDto(network.Id, "PreRoll", "ca-2", "player", "Player", true));
        // An ad unit with placement "Both" is refused with 400, although the direct ads below
        // accept "Both".
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/v1/ads/units", new AdUnitUpsertDto(network.Id, "Popup", "x", null, "Both", true))).StatusCode);
        var now = DateTime.UtcNow;
        var current = await admin.PostReadAsync<DirectAdDto>("api/v1/ads/direct", new DirectAdUpsertDto("now.png", null, now.AddDays(-1), now.AddDays(1), "top", "Both", true));
        // This ad's window ended 8 days ago, so it must not be served as active.
        await admin.PostReadAsync<DirectAdDto>("api/v1/ads/direct", new DirectAdUpsertDto("old.png", null, now.AddDays(-9), now.AddDays(-8), "top", "Both", true));
        var rule = await admin.PostReadAsync<AdTriggerRuleDto>("api/v1/ads/trigger-rules", new AdTriggerRuleUpsertDto("Clicks", 3, preRoll.Id, "Player", true));
        // The threshold changes from 3 to 5, and the player context below must show 5.
        await admin.PutAsJsonAsync($"api/v1/ads/trigger-rules/{rule.Id}", new AdTriggerRuleUpsertDto("Clicks", 5, preRoll.Id, "Player", true));

        var client = api.CreateClient();
        // The context is sent as "catalog" here and as "Player" below, and both are accepted
        // regardless of letter case.
        var catalog = await client.GetFromJsonAsync<ActiveAdsDto>("api/v1/ads/active?context=catalog");
        // The catalog gets the network, the banner and the current "Both" ad, but no trigger
        // rules, because the only rule targets Player.
        Assert.Equal((network.Id, banner.Id, current.Id, 0), (catalog!.Networks.Single().Id, catalog.Units.Single().Id, catalog.DirectAds.Single().Id, catalog.TriggerRules.Count));
        var player = await client.GetFromJsonAsync<ActiveAdsDto>("api/v1/ads/active?context=Player");
        Assert.Equal((preRoll.Id, 5), (player!.Units.Single().Id, player.TriggerRules.Single().ClickThreshold));
        // "tv" is not a known context, so the request gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/ads/active?context=tv")).StatusCode);

        // Turning off the network and the banner, and moving the direct ad to Player, should leave
        // the catalog with nothing.
        await admin.PutAsJsonAsync($"api/v1/ads/networks/{network.Id}", new AdNetworkUpsertDto("AdMob", false, 1));
        await admin.PutAsJsonAsync($"api/v1/ads/units/{banner.Id}", new AdUnitUpsertDto(network.Id, "Native", "ca-1", "home", "Catalog", false));
        await admin.PutAsJsonAsync($"api/v1/ads/direct/{current.Id}", new DirectAdUpsertDto("now.png", null, now.AddDays(-1), now.AddDays(1), "top", "Player", true));
        // Comparing the raw string also fixes the camelCase property names and requires empty
        // arrays rather than nulls.
        Assert.Equal("{\"networks\":[],\"units\":[],\"directAds\":[],\"triggerRules\":[]}", await client.GetStringAsync("api/v1/ads/active?context=catalog"));
        foreach (var path in new[] { $"networks/{network.Id}", $"units/{banner.Id}", $"direct/{current.Id}", $"trigger-rules/{rule.Id}" })
            Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"api/v1/ads/{path}")).StatusCode);
        // Only the pre-roll unit (code ca-2) remains. Deleting its network did not remove it.
        Assert.Equal(["ca-2"], (await admin.GetFromJsonAsync<List<AdUnitDto>>("api/v1/ads/units"))!.Select(u => u.AdUnitIdOrCode));
        // The expired ad is still listed for admins, even though it was never served.
        Assert.Single((await admin.GetFromJsonAsync<List<DirectAdDto>>("api/v1/ads/direct"))!);
        Assert.Empty((await admin.GetFromJsonAsync<List<AdNetworkDto>>("api/v1/ads/networks"))!);
        Assert.Empty((await admin.GetFromJsonAsync<List<AdTriggerRuleDto>>("api/v1/ads/trigger-rules"))!);
    }

    [Fact]
    public async Task Search_finds_active_channels_with_sources_and_matches()
    {
        var admin = await api.AdminClientAsync();
        var channel = await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Arena Sport", null, null, 0, true));
        await admin.PostReadAsync<ChannelDto>("api/v1/channels", new ChannelUpsertDto("Arena Off", null, null, 0, false));
        await admin.PostReadAsync<ChannelSourceDto>($"api/v1/channels/{channel.Id}/sources", new ChannelSourceUpsertDto("HD", "u", "hls", 0, true, new("UA", null, null, null)));
        await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("Ajax", "PSV", null, null, "Arena Cup", DateTime.UtcNow, channel.Id, "Upcoming"));
        await admin.PostReadAsync<MatchDto>("api/v1/matches", new MatchUpsertDto("Roma", "Lazio", null, null, null, DateTime.UtcNow, null, "Upcoming"));

        var found = await api.CreateClient().GetFromJsonAsync<SearchResultDto>("api/v1/search?q=arena");
        // "Arena Off" is inactive and is left out. The match for the active channel's source
        // carries its playback profile with the user agent "UA".
        Assert.Equal(("Arena Sport", "UA"), (found!.Channels.Single().Name, found.Channels[0].Sources!.Single().Playback.UserAgent));
        Assert.Equal("Ajax", found.Matches.Single().HomeTeam);
        // "azi" matches only inside "Lazio", the away team, so the search looks at both team
        // names. The earlier "arena" matched "Arena", which shows the search ignores case.
        Assert.Equal(["Roma"], (await api.CreateClient().GetFromJsonAsync<SearchResultDto>("api/v1/search?q=azi"))!.Matches.Select(m => m.HomeTeam));
        // A query of one space (%20) returns empty lists instead of every record.
        Assert.Equal("{\"channels\":[],\"matches\":[]}", await api.CreateClient().GetStringAsync("api/v1/search?q=%20"));
    }
}
