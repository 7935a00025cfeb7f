/*
 * Serves a mobile home screen identified by a key in one response, and lets authorized callers
 * add, edit, reorder and delete that screen's sections. GetByKey loads the screen with its
 * sections, keeps the active ones in Order, and parses each section's SettingsJson into a
 * dictionary. That dictionary feeds the Limit helper and the category filter helpers, which shape
 * the catalog query chosen by the section type. The admin endpoints match a section by both its id
 * and its screen key. Each admin endpoint writes its changes with a single SaveChangesAsync call.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace AlveRex.Api.Controllers;

/// <summary>
/// Routes under api/v1/screens; reading is open, while every section-changing action carries its
/// own Authorize attribute.
/// </summary>
[ApiController]
[Route("api/v1/screens")]
public class ScreensController : ControllerBase
{
    /// <summary>
    /// One context per controller instance; every query and save below goes through it.
    /// </summary>
    private readonly AppDbContext _db;

    public ScreensController(AppDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Mobil uygulama açılınca tek çağrıda tüm ekranı getirir.
    /// Section tipine göre settingsJson deserialize edilip ilgili katalogdan veri çekilir.
    /// deviceId verilirse kullanıcının izleme geçmişi de döner.
    /// </summary>
    [HttpGet("{key}")]
    public async Task<ActionResult<ScreenDto>> GetByKey(string key, [FromQuery] string? deviceId)
    {
        // Include loads inactive sections too; they are filtered out in memory in the loop below.
        var screen = await _db.Screens
            .Include(s => s.Sections)
            .FirstOrDefaultAsync(s => s.Key == key);

        if (screen is null) return NotFound();

        var sectionDtos = new List<SectionDto>();

        // Sections are handled one at a time and each query is awaited before the next, because a
        // single EF Core DbContext does not allow overlapping operations.
        foreach (var section in screen.Sections.Where(s => s.IsActive).OrderBy(s => s.Order))
        {
            var settings = ParseSettings(section.SettingsJson);

            // The payload shape depends on the type. LiveNow ignores the limit and returns every
            // live match. ContinueWatching returns an empty list when no deviceId is given. Banner
            // and AdSlot send back the parsed settings dictionary itself. Any other type gives
            // null.
            object? payload = section.Type switch
            {
                SectionType.CategoryList => (await _db.Categories
                    .Where(c => c.IsActive)
                    .OrderBy(c => c.Order)
                    .Take(Limit(settings))
                    .ToListAsync())
                    .Select(c => new CategoryDto(c.Id, c.Name, c.IconUrl, c.Order, c.IsActive))
                    .ToList(),

                SectionType.ChannelsGrid =>
                    await BuildChannelDtosAsync(await ChannelsQuery(settings)
                        .Take(Limit(settings))
                        .ToListAsync()),

                SectionType.MatchesSlider => (await _db.Matches
                    .OrderBy(m => m.MatchDateTime)
                    .Take(Limit(settings))
                    .ToListAsync())
                    .Select(ToMatchDto)
                    .ToList(),

                SectionType.LiveNow => (await _db.Matches
                    .Where(m => m.Status == MatchStatus.Live)
                    .OrderBy(m => m.MatchDateTime)
                    .ToListAsync())
                    .Select(ToMatchDto)
                    .ToList(),

                SectionType.MoviesGrid => (await MoviesQuery(settings)
                    .Take(Limit(settings))
                    .ToListAsync())
                    .Select(ToMovieDto)
                    .ToList(),

                SectionType.SeriesGrid => (await SeriesQuery(settings)
                    .Take(Limit(settings))
                    .ToListAsync())
                    .Select(s => new SeriesDto(s.Id, s.Title, s.PosterUrl, s.Description, s.CategoryId, s.Order, s.IsActive))
                    .ToList(),

                SectionType.ContinueWatching => string.IsNullOrEmpty(deviceId)
                    ? new List<object>()
                    : (await _db.WatchProgresses
                        .Where(w => w.DeviceId == deviceId)
                        .OrderByDescending(w => w.LastWatchedAt)
                        .Take(Limit(settings))
                        .ToListAsync())
                        .Select(w => new
                        {
                            w.ContentType,
                            w.ContentId,
                            w.PositionSeconds,
                            w.DurationSeconds,
                            w.LastWatchedAt,
                        })
                        .ToList()
                    ,

                SectionType.Banner => settings,
                SectionType.AdSlot => settings,
                _ => null,
            };

            // The raw SettingsJson is sent as well as the payload, so the client gets both the
            // configuration and the resolved data.
            sectionDtos.Add(new SectionDto(
                section.Id,
                section.Type.ToString(),
                section.Order,
                section.SettingsJson,
                section.IsActive,
                payload));
        }

        return new ScreenDto(screen.Id, screen.Key, screen.Title, sectionDtos);
    }

    /// <summary>
    /// AsQueryable turns the ordered query into a plain IQueryable, so the filtered query can be
    /// assigned back to the same variable. A numeric "categoryId" setting such as 7 narrows the
    /// result to channels in category 7. Without that setting, active channels from all categories
    /// are returned in Order.
    /// </summary>
    private IQueryable<Channel> ChannelsQuery(Dictionary<string, JsonElement> settings)
    {
        var query = _db.Channels.Where(c => c.IsActive).OrderBy(c => c.Order).AsQueryable();

        if (settings.TryGetValue("categoryId", out var cat) && cat.TryGetInt32(out var categoryId))
            query = query.Where(c => c.CategoryId == categoryId).OrderBy(c => c.Order);

        return query;
    }

    /// <summary>
    /// Same pattern as ChannelsQuery, applied to active movies. An optional numeric "categoryId"
    /// setting filters them to one category.
    /// </summary>
    private IQueryable<Movie> MoviesQuery(Dictionary<string, JsonElement> settings)
    {
        var query = _db.Movies.Where(m => m.IsActive).OrderBy(m => m.Order).AsQueryable();

        if (settings.TryGetValue("categoryId", out var cat) && cat.TryGetInt32(out var categoryId))
            query = query.Where(m => m.CategoryId == categoryId).OrderBy(m => m.Order);

        return query;
    }

    /// <summary>
    /// Same pattern as ChannelsQuery, applied to active series.
    /// </summary>
    private IQueryable<Series> SeriesQuery(Dictionary<string, JsonElement> settings)
    {
        var query = _db.Series.Where(s => s.IsActive).OrderBy(s => s.Order).AsQueryable();

        if (settings.TryGetValue("categoryId", out var cat) && cat.TryGetInt32(out var categoryId))
            query = query.Where(s => s.CategoryId == categoryId).OrderBy(s => s.Order);

        return query;
    }

    /// <summary>
    /// Channel listesini DTO'ya çevirir; son 24 saatte aktif sorun raporu olan
    /// kanallarda HasIssue=true döner. Tek batch sorgu, kanal başına N+1 yok.
    /// </summary>
    private async Task<List<ChannelDto>> BuildChannelDtosAsync(List<Channel> channels)
    {
        // The window is measured in UTC, so report timestamps are compared against UTC time.
        var since = DateTime.UtcNow.AddHours(-24);
        var channelIds = channels.Select(c => c.Id).ToList();

        // Reports are joined to their sources to find the owning channel, so reports on different
        // sources of one channel add up. For example, two reports on source A and one on source B
        // within 24 hours give a count of 3, which sets HasIssue. The channelIds list limits the
        // query to the channels being returned.
        var issueChannelIds = (await _db.SourceReports
            .Where(r => r.Timestamp >= since)
            .Join(_db.ChannelSources,
                r => r.ChannelSourceId,
                s => s.Id,
                (r, s) => new { s.ChannelId, r.Id })
            .Where(x => channelIds.Contains(x.ChannelId))
            .GroupBy(x => x.ChannelId)
            .Where(g => g.Count() >= 3) // aynı kanal için en az 3 rapor → gerçek sorun
            .Select(g => g.Key)
            .ToListAsync())
            .ToHashSet();

        // The output keeps the order of the input list. The seventh argument is passed as null for
        // every channel here.
        return channels.Select(c => new ChannelDto(
            c.Id, c.Name, c.LogoUrl, c.CategoryId, c.Order, c.IsActive,
            null,
            issueChannelIds.Contains(c.Id))).ToList();
    }

    /// <summary>
    /// Status is sent as its enum name, not its number.
    /// </summary>
    private static MatchDto ToMatchDto(Match m) =>
        new(m.Id, m.HomeTeam, m.AwayTeam, m.HomeTeamLogo, m.AwayTeamLogo,
            m.Competition, m.MatchDateTime, m.ChannelId, m.Status.ToString());

    /// <summary>
    /// The last argument is always null in this mapping.
    /// </summary>
    private static MovieDto ToMovieDto(Movie m) =>
        new(m.Id, m.Title, m.PosterUrl, m.Description, m.ReleaseYear,
            m.DurationMinutes, m.CategoryId, m.Order, m.IsActive, null);

    /// <summary>
    /// Reads the "limit" setting. A missing key gives 20. A number that does not fit an Int32, such
    /// as 3.5, also gives 20 because TryGetInt32 returns false. {"limit": 5} gives 5.
    /// </summary>
    private static int Limit(Dictionary<string, JsonElement> settings)
        => settings.TryGetValue("limit", out var l) && l.TryGetInt32(out var n) ? n : 20;

    /// <summary>
    /// Returns an empty dictionary for empty or whitespace text, for the JSON literal null
    /// (Deserialize returns null), and for text that fails to parse. A section with bad settings
    /// still renders, using the defaults.
    /// </summary>
    private static Dictionary<string, JsonElement> ParseSettings(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, JsonElement>();
        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)
                   ?? new Dictionary<string, JsonElement>();
        }
        catch (JsonException)
        {
            return new Dictionary<string, JsonElement>();
        }
    }

    // ==========================================
    // ADMIN — Section yönetimi
    // ==========================================

    [HttpPost("{key}/sections")]
    [Authorize]
    public async Task<ActionResult> AddSection(string key, SectionUpsertDto dto)
    {
        // The screen key is checked first, so an unknown key gives 404 even when the type is also
        // invalid.
        var screen = await _db.Screens.FirstOrDefaultAsync(s => s.Key == key);
        if (screen is null) return NotFound("Screen not found");

        // Matches a SectionType name without regard to case, so "bannER" is accepted as Banner.
        if (!Enum.TryParse<SectionType>(dto.Type, ignoreCase: true, out var type))
            return BadRequest("Invalid section type");

        var section = new Section
        {
            ScreenId = screen.Id,
            Type = type,
            Order = dto.Order,
            SettingsJson = dto.SettingsJson,
            IsActive = dto.IsActive
        };
        _db.Sections.Add(section);
        await _db.SaveChangesAsync();
        // Returns the new section's Id, read after the save has completed.
        return Ok(section.Id);
    }

    [HttpPut("{key}/sections/{sectionId:int}")]
    [Authorize]
    public async Task<IActionResult> UpdateSection(string key, int sectionId, SectionUpsertDto dto)
    {
        // Matching on the screen key as well as the id means a section that belongs to another
        // screen gives 404.
        var section = await _db.Sections
            .Include(s => s.Screen)
            .FirstOrDefaultAsync(s => s.Id == sectionId && s.Screen.Key == key);

        if (section is null) return NotFound();

        // The type is validated before any field is assigned, so a bad request leaves the tracked
        // entity unchanged.
        if (!Enum.TryParse<SectionType>(dto.Type, ignoreCase: true, out var type))
            return BadRequest("Invalid section type");

        section.Type = type;
        section.Order = dto.Order;
        section.SettingsJson = dto.SettingsJson;
        section.IsActive = dto.IsActive;

        await _db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The :int constraint on the other section routes keeps the literal segment "reorder" from
    /// being taken as a sectionId.
    /// </summary>
    [HttpPut("{key}/sections/reorder")]
    [Authorize]
    public async Task<IActionResult> Reorder(string key, ReorderRequest request)
    {
        var screen = await _db.Screens
            .Include(s => s.Sections)
            .FirstOrDefaultAsync(s => s.Key == key);

        if (screen is null) return NotFound();

        // Ids that are not on this screen are skipped without an error. Sections missing from the
        // request keep their current Order. If an id appears twice, the last item wins.
        foreach (var item in request.Items)
        {
            var section = screen.Sections.FirstOrDefault(s => s.Id == item.SectionId);
            if (section is not null) section.Order = item.Order;
        }

        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{key}/sections/{sectionId:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteSection(string key, int sectionId)
    {
        // Scoped to the screen key in the same way as UpdateSection.
        var section = await _db.Sections.Include(s => s.Screen)
            .FirstOrDefaultAsync(s => s.Id == sectionId && s.Screen.Key == key);

        if (section is null) return NotFound();

        _db.Sections.Remove(section);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
