/*
 * Issues short-lived, single-use play tokens for a channel, movie or episode and later redeems
 * them for that item's playable sources. A client first POSTs to one of the three play-token
 * routes, which checks that the item exists, stores a PlayToken and returns its string and
 * lifetime in seconds. It then calls stream/resolve with that token. The token is looked up,
 * validated, marked used and saved, and only then is the item loaded with its sources and mapped
 * into a PlayRequestDto. The two phases share state only through the PlayTokens table.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1")]
public class StreamController : ControllerBase
{
    private readonly AppDbContext _db;
    public StreamController(AppDbContext db) => _db = db;

    /// <summary>
    /// Each token is valid for 120 seconds from issue, and the same value is returned to the client
    /// as whole seconds. So a token issued at time T expires at T plus 120 s, and the response says
    /// 120.
    /// </summary>
    private static readonly TimeSpan TokenLifetime = TimeSpan.FromSeconds(120);

    [HttpPost("channels/{id:int}/play-token")]
    public Task<ActionResult<PlayTokenResponseDto>> ChannelToken(int id, [FromQuery] string deviceId)
        => IssueTokenAsync(PlayContentType.Channel, id, deviceId);

    [HttpPost("movies/{id:int}/play-token")]
    public Task<ActionResult<PlayTokenResponseDto>> MovieToken(int id, [FromQuery] string deviceId)
        => IssueTokenAsync(PlayContentType.Movie, id, deviceId);

    [HttpPost("episodes/{id:int}/play-token")]
    public Task<ActionResult<PlayTokenResponseDto>> EpisodeToken(int id, [FromQuery] string deviceId)
        => IssueTokenAsync(PlayContentType.Episode, id, deviceId);

    private async Task<ActionResult<PlayTokenResponseDto>> IssueTokenAsync(
        PlayContentType type, int contentId, string deviceId)
    {
        // Any enum value without its own arm falls to false and so to 404, as does an id with no
        // matching row.
        var exists = type switch
        {
            PlayContentType.Channel => await _db.Channels.AnyAsync(c => c.Id == contentId),
            PlayContentType.Movie => await _db.Movies.AnyAsync(m => m.Id == contentId),
            PlayContentType.Episode => await _db.Episodes.AnyAsync(e => e.Id == contentId),
            _ => false
        };
        if (!exists) return NotFound();

        // Token is not set here; PlayToken fills it with a fresh GUID string when constructed, and
        // that value is what the response returns.
        var token = new PlayToken
        {
            ContentType = type,
            ContentId = contentId,
            DeviceId = deviceId,
            ExpiresAt = DateTime.UtcNow.Add(TokenLifetime)
        };
        _db.PlayTokens.Add(token);
        await _db.SaveChangesAsync();
        return new PlayTokenResponseDto(token.Token, (int)TokenLifetime.TotalSeconds);
    }

    [HttpGet("stream/resolve")]
    public async Task<ActionResult<PlayRequestDto>> Resolve([FromQuery] string token, [FromQuery] string deviceId)
    {
        var record = await _db.PlayTokens.FirstOrDefaultAsync(t => t.Token == token);
        if (record is null) return NotFound("Invalid token");
        // The checks run in this order, so a used token reports reuse even if it has also expired.
        // The expiry comparison is strict, so a token read exactly at ExpiresAt still passes.
        if (record.UsedAt is not null) return Unauthorized("Token already used");
        if (record.ExpiresAt < DateTime.UtcNow) return Unauthorized("Token expired");
        // The device binding is enforced only when both the stored and the supplied device id are
        // non-null; if either is null, the check is skipped.
        if (record.DeviceId is not null && deviceId is not null && record.DeviceId != deviceId)
            return Unauthorized("Token bound to a different device");

        // The token is marked used and saved before the content lookup. If the item has since been
        // removed, the caller gets 404 and the token cannot be redeemed again.
        record.UsedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync();

        return record.ContentType switch
        {
            PlayContentType.Channel => await ResolveChannelAsync(record.ContentId),
            PlayContentType.Movie => await ResolveMovieAsync(record.ContentId),
            PlayContentType.Episode => await ResolveEpisodeAsync(record.ContentId),
            _ => NotFound()
        };
    }

    private async Task<ActionResult<PlayRequestDto>> ResolveChannelAsync(int id)
    {
        var channel = await _db.Channels.Include(c => c.Sources).FirstOrDefaultAsync(c => c.Id == id);
        if (channel is null) return NotFound();
        // Only active sources are returned, sorted by Order ascending, so a channel with none
        // still gets a 200 with an empty list. Channel sources carry no subtitle, so null is
        // passed.
        var sources = channel.Sources.Where(s => s.IsActive)
            .OrderBy(s => s.Order)
            .Select(s => new PlaySourceDto(s.Label, s.StreamUrl, s.StreamType,
                new PlaybackProfileDto(s.Playback.UserAgent, s.Playback.Referer, s.Playback.Origin, s.Playback.CustomHeadersJson), null))
            .ToList();
        return new PlayRequestDto(channel.Name, sources, IsVod: false, StartPositionSeconds: 0, "Channel", channel.Id);
    }

    private async Task<ActionResult<PlayRequestDto>> ResolveMovieAsync(int id)
    {
        var m = await _db.Movies.Include(x => x.Sources).FirstOrDefaultAsync(x => x.Id == id);
        if (m is null) return NotFound();
        var sources = m.Sources.Where(s => s.IsActive)
            .OrderBy(s => s.Order)
            .Select(s => new PlaySourceDto(s.Label, s.StreamUrl, s.StreamType,
                new PlaybackProfileDto(s.Playback.UserAgent, s.Playback.Referer, s.Playback.Origin, s.Playback.CustomHeadersJson), s.SubtitleUrl))
            .ToList();
        return new PlayRequestDto(m.Title, sources, IsVod: true, StartPositionSeconds: 0, "Movie", m.Id);
    }

    private async Task<ActionResult<PlayRequestDto>> ResolveEpisodeAsync(int id)
    {
        var e = await _db.Episodes.Include(x => x.Sources).FirstOrDefaultAsync(x => x.Id == id);
        if (e is null) return NotFound();
        var sources = e.Sources.Where(s => s.IsActive)
            .OrderBy(s => s.Order)
            .Select(s => new PlaySourceDto(s.Label, s.StreamUrl, s.StreamType,
                new PlaybackProfileDto(s.Playback.UserAgent, s.Playback.Referer, s.Playback.Origin, s.Playback.CustomHeadersJson), s.SubtitleUrl))
            .ToList();
        return new PlayRequestDto(e.Title, sources, IsVod: true, StartPositionSeconds: 0, "Episode", e.Id);
    }
}
