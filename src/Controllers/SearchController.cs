/*
 * Searches active channel names and match team and competition names for the query as a substring,
 * returning at most twenty of each. Channels carry their sources, sorted by order, with playback
 * headers attached; matches are sorted by date and time.
 */
using AlveRex.Api.Data;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/search")]
public class SearchController : ControllerBase
{
    private readonly AppDbContext _db;
    public SearchController(AppDbContext db) { _db = db; }

    [HttpGet]
    public async Task<ActionResult<SearchResultDto>> Search([FromQuery] string? q)
    {
        // A null, empty or whitespace-only query returns two empty lists without touching the
        // database.
        if (string.IsNullOrWhiteSpace(q))
            return new SearchResultDto([], []);

        // Include loads each channel's sources so the mapping below can read them; inactive
        // sources are still returned.
        var channels = await _db.Channels
            .Include(c => c.Sources)
            .Where(c => c.IsActive && EF.Functions.Like(c.Name, $"%{q}%"))
            .OrderBy(c => c.Order)
            .Take(20)
            .ToListAsync();

        var matches = await _db.Matches
            .Where(m => EF.Functions.Like(m.HomeTeam, $"%{q}%") ||
                        EF.Functions.Like(m.AwayTeam, $"%{q}%") ||
                        (m.Competition != null && EF.Functions.Like(m.Competition, $"%{q}%")))
            .OrderBy(m => m.MatchDateTime)
            .Take(20)
            .ToListAsync();

        // Match status is sent as the enum member's name.
        return new SearchResultDto(
            channels.Select(c => new ChannelDto(c.Id, c.Name, c.LogoUrl, c.CategoryId, c.Order, c.IsActive,
                c.Sources.OrderBy(s => s.Order).Select(s => new ChannelSourceDto(
                    s.Id, s.Label, s.StreamUrl, s.StreamType, s.Order, s.IsActive,
                    new PlaybackProfileDto(s.Playback.UserAgent, s.Playback.Referer, s.Playback.Origin, s.Playback.CustomHeadersJson)
                )).ToList(), false)).ToList(),
            matches.Select(m => new MatchDto(m.Id, m.HomeTeam, m.AwayTeam, m.HomeTeamLogo, m.AwayTeamLogo, m.Competition,
                m.MatchDateTime, m.ChannelId, m.Status.ToString())).ToList()
        );
    }
}
