/*
 * Records user reports against channel sources and reads them back as aggregates. Create targets
 * one source by id, while CreateForChannel resolves a channel to its first active source; both
 * store a SourceReport stamped with the current UTC time. GetSummary, which requires
 * authorization, and GetRecentIssueSourceIds each count reports inside a trailing window of the
 * given number of hours, grouped per source.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/reports")]
public class ReportsController : ControllerBase
{
    private readonly AppDbContext _db;

    public ReportsController(AppDbContext db)
    {
        _db = db;
    }

    [HttpPost]
    public async Task<IActionResult> Create(ReportCreateDto dto)
    {
        // An unknown source id gets a 404 and nothing is stored.
        var exists = await _db.ChannelSources.AnyAsync(s => s.Id == dto.ChannelSourceId);
        if (!exists) return NotFound("Source not found");

        _db.SourceReports.Add(new SourceReport
        {
            ChannelSourceId = dto.ChannelSourceId,
            Timestamp = DateTime.UtcNow
        });
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpPost("channel/{channelId:int}")]
    public async Task<IActionResult> CreateForChannel(int channelId)
    {
        // Inactive sources are skipped, and among active ones the lowest Order wins, so a report
        // lands on the channel's primary source.
        var source = await _db.ChannelSources
            .Where(s => s.ChannelId == channelId && s.IsActive)
            .OrderBy(s => s.Order)
            .FirstOrDefaultAsync();
        if (source == null) return NotFound("No active source for this channel");

        _db.SourceReports.Add(new SourceReport
        {
            ChannelSourceId = source.Id,
            Timestamp = DateTime.UtcNow
        });
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet("summary")]
    [Authorize]
    public async Task<ActionResult<List<SourceReportSummaryDto>>> GetSummary([FromQuery] int hours = 24)
    {
        // With hours = 24 at 12:00 UTC, since is 12:00 UTC the previous day; a negative hours
        // value moves since into the future, so nothing matches.
        var since = DateTime.UtcNow.AddHours(-hours);
        var summary = await _db.SourceReports
            .Where(r => r.Timestamp >= since)
            .GroupBy(r => r.ChannelSourceId)
            .Select(g => new
            {
                ChannelSourceId = g.Key,
                Count = g.Count(),
                LastReportedAt = g.Max(r => r.Timestamp)
            })
            .OrderByDescending(g => g.Count)
            .ToListAsync();

        // Source and channel names come from a second query, keyed by id, so the grouping itself
        // stays a single database aggregate.
        var sourceIds = summary.Select(g => g.ChannelSourceId).ToList();
        var sources = await _db.ChannelSources
            .Include(s => s.Channel)
            .Where(s => sourceIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id);

        return summary.Select(g => new SourceReportSummaryDto(
            g.ChannelSourceId,
            sources.TryGetValue(g.ChannelSourceId, out var src) ? src.Channel?.Name ?? "?" : "?",
            sources.TryGetValue(g.ChannelSourceId, out var src2) ? src2.Label : "?",
            g.Count,
            g.LastReportedAt
        )).ToList();
    }

    [HttpGet("recent-issue-source-ids")]
    public async Task<ActionResult<List<int>>> GetRecentIssueSourceIds([FromQuery] int hours = 24, [FromQuery] int minReports = 3)
    {
        var since = DateTime.UtcNow.AddHours(-hours);
        // With minReports = 3, a source with three reports in the window is returned and one with
        // two is not; the ids come back in no set order.
        var ids = await _db.SourceReports
            .Where(r => r.Timestamp >= since)
            .GroupBy(r => r.ChannelSourceId)
            .Where(g => g.Count() >= minReports)
            .Select(g => g.Key)
            .ToListAsync();
        return ids;
    }
}
