/*
 * Records view events and ranks channels by how many views were recorded for them. LogView adds
 * one row per call, stamped with the server's UTC time. GetMostWatched counts those rows per
 * channel in the database, then fetches names only for the returned channel ids in a second query.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/analytics")]
public class AnalyticsController : ControllerBase
{
    private readonly AppDbContext _db;
    public AnalyticsController(AppDbContext db) => _db = db;

    [HttpPost("view")]
    public async Task<IActionResult> LogView(LogViewDto dto)
    {
        _db.ViewLogs.Add(new ViewLog { ChannelId = dto.ChannelId, MatchId = dto.MatchId, DeviceId = dto.DeviceId, Timestamp = DateTime.UtcNow });
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet("most-watched")]
    [Authorize]
    public async Task<ActionResult<List<MostWatchedItemDto>>> GetMostWatched([FromQuery] int take = 10)
    {
        // Rows without a channel are filtered out before grouping, so the non-null assertions
        // below cannot fail. Channels with equal counts come back in no fixed order.
        var topViews = await _db.ViewLogs.Where(v => v.ChannelId != null)
            .GroupBy(v => v.ChannelId)
            .Select(g => new { ChannelId = g.Key, Count = g.Count() })
            .OrderByDescending(g => g.Count)
            .Take(take)
            .ToListAsync();

        var channelIds = topViews.Select(c => c.ChannelId!.Value).ToList();
        var channelNames = await _db.Channels.Where(c => channelIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.Name);

        // A channel id with no matching Channels row still appears, under a fallback name such as
        // "#42".
        return topViews.Select(c => new MostWatchedItemDto(c.ChannelId, null, channelNames.GetValueOrDefault(c.ChannelId!.Value, $"#{c.ChannelId}"), c.Count)).ToList();
    }
}
