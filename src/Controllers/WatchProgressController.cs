/*
 * Stores and returns one playback position per device, content type and content id, so a player
 * can resume where it stopped. Both actions parse the content type from the route the same way and
 * look up the row by that three-part key. Get only reads, while Upsert creates the row when it is
 * missing and overwrites it otherwise.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/watch-progress")]
public class WatchProgressController : ControllerBase
{
    private readonly AppDbContext _db;
    public WatchProgressController(AppDbContext db) => _db = db;

    private static WatchProgressDto ToDto(WatchProgress w) =>
        new(w.ContentType.ToString(), w.ContentId, w.PositionSeconds, w.DurationSeconds, w.LastWatchedAt);

    [HttpGet("{deviceId}/{contentType}/{contentId:int}")]
    public async Task<ActionResult<WatchProgressDto>> Get(string deviceId, string contentType, int contentId)
    {
        // Parsing ignores case, so movie and EPISODE both match; a channel type is rejected
        // because WatchContentType has no such member.
        if (!Enum.TryParse<WatchContentType>(contentType, true, out var type))
            return BadRequest("Invalid contentType");

        var entry = await _db.WatchProgresses.FirstOrDefaultAsync(w =>
            w.DeviceId == deviceId && w.ContentType == type && w.ContentId == contentId);
        return entry is null ? NotFound() : ToDto(entry);
    }

    [HttpPut("{deviceId}/{contentType}/{contentId:int}")]
    public async Task<IActionResult> Upsert(string deviceId, string contentType, int contentId,
        WatchProgressUpsertDto dto)
    {
        if (!Enum.TryParse<WatchContentType>(contentType, true, out var type))
            return BadRequest("Invalid contentType");

        var entry = await _db.WatchProgresses.FirstOrDefaultAsync(w =>
            w.DeviceId == deviceId && w.ContentType == type && w.ContentId == contentId);

        if (entry is null)
        {
            entry = new WatchProgress { DeviceId = deviceId, ContentType = type, ContentId = contentId };
            _db.WatchProgresses.Add(entry);
        }
        // Position and duration are taken as sent and the timestamp is server UTC time, replacing
        // any earlier values; the response is 204 with no body.
        entry.PositionSeconds = dto.PositionSeconds;
        entry.DurationSeconds = dto.DurationSeconds;
        entry.LastWatchedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
