/*
 * Exposes channels and their stream sources over HTTP under api/v1/channels. It reads and writes
 * them through the injected AppDbContext and returns DTOs built by the ToDto overloads. Anonymous
 * callers may list channels or fetch one, and those reads never include sources. Every source
 * endpoint, including the source listing, and every write requires an authenticated caller. Each
 * write loads or creates an entity, copies the request fields onto it and persists with one
 * SaveChangesAsync call. Source routes nest under a channel id.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/channels")]
public class ChannelsController : ControllerBase
{
    private readonly AppDbContext _db;

    public ChannelsController(AppDbContext db)
    {
        _db = db;
    }

    private static PlaybackProfileDto ToDto(PlaybackProfile p)
        => new(p.UserAgent, p.Referer, p.Origin, p.CustomHeadersJson);

    private static ChannelSourceDto ToDto(ChannelSource s)
        => new(s.Id, s.Label, s.StreamUrl, s.StreamType, s.Order, s.IsActive, ToDto(s.Playback));

    /// <summary>
    /// Sources are mapped only when withSources is true, sorted by Order. Otherwise the DTO carries
    /// null for its source list rather than an empty list.
    /// </summary>
    private static ChannelDto ToDto(Channel c, bool withSources = false)
        => new(c.Id, c.Name, c.LogoUrl, c.CategoryId, c.Order, c.IsActive,
               withSources ? c.Sources.OrderBy(s => s.Order).Select(ToDto).ToList() : null);

    [HttpGet]
    public async Task<ActionResult<List<ChannelDto>>> GetAll()
    {
        // Loads only channel rows, ordered by Order, and inactive channels are included because
        // IsActive is not filtered. Sources are not loaded and the DTOs leave them null.
        var channels = await _db.Channels
            .OrderBy(c => c.Order)
            .ToListAsync();

        return channels.Select(c => ToDto(c)).ToList();
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<ChannelDto>> GetById(int id)
    {
        // Like GetAll, this returns the channel without its sources.
        var channel = await _db.Channels
            .FirstOrDefaultAsync(c => c.Id == id);

        if (channel is null) return NotFound();

        return ToDto(channel);
    }

    [Authorize]
    [HttpPost]
    public async Task<ActionResult<ChannelDto>> Create(ChannelUpsertDto dto)
    {
        var entity = new Channel
        {
            Name = dto.Name,
            LogoUrl = dto.LogoUrl,
            CategoryId = dto.CategoryId,
            Order = dto.Order,
            IsActive = dto.IsActive
        };

        _db.Channels.Add(entity);
        // After SaveChangesAsync the store-generated Id is set on entity, and the Location header
        // built next uses it to point at GetById.
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetById), new { id = entity.Id }, ToDto(entity, withSources: true));
    }

    [Authorize]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, ChannelUpsertDto dto)
    {
        // FindAsync returns a tracked instance, so the assignments below are detected as changes
        // and written by SaveChangesAsync. Every field is overwritten from the request, so a value
        // the request leaves out becomes its default.
        var entity = await _db.Channels.FindAsync(id);
        if (entity is null) return NotFound();

        entity.Name = dto.Name;
        entity.LogoUrl = dto.LogoUrl;
        entity.CategoryId = dto.CategoryId;
        entity.Order = dto.Order;
        entity.IsActive = dto.IsActive;

        await _db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        var entity = await _db.Channels.FindAsync(id);
        if (entity is null) return NotFound();

        _db.Channels.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize]
    [HttpGet("{channelId:int}/sources")]
    public async Task<ActionResult<List<ChannelSourceDto>>> GetSources(int channelId)
    {
        // An unknown channelId yields an empty list rather than 404, since the channel itself is
        // never looked up here.
        var sources = await _db.ChannelSources
            .Where(s => s.ChannelId == channelId)
            .OrderBy(s => s.Order)
            .ToListAsync();

        return sources.Select(ToDto).ToList();
    }

    [Authorize]
    [HttpPost("{channelId:int}/sources")]
    public async Task<ActionResult<ChannelSourceDto>> AddSource(int channelId, ChannelSourceUpsertDto dto)
    {
        // The existence check runs first, so a missing channel returns 404 with a message and no
        // source is added.
        var channelExists = await _db.Channels.AnyAsync(c => c.Id == channelId);
        if (!channelExists) return NotFound("Channel not found");

        var entity = new ChannelSource
        {
            ChannelId = channelId,
            Label = dto.Label,
            StreamUrl = dto.StreamUrl,
            StreamType = dto.StreamType,
            Order = dto.Order,
            IsActive = dto.IsActive,
            Playback = new PlaybackProfile
            {
                UserAgent = dto.Playback.UserAgent,
                Referer = dto.Playback.Referer,
                Origin = dto.Playback.Origin,
                CustomHeadersJson = dto.Playback.CustomHeadersJson
            }
        };

        _db.ChannelSources.Add(entity);
        await _db.SaveChangesAsync();

        // The Location header points at the channel's whole source list, not at the single new
        // source.
        return CreatedAtAction(nameof(GetSources), new { channelId }, ToDto(entity));
    }

    [Authorize]
    [HttpPut("{channelId:int}/sources/{sourceId:int}")]
    public async Task<IActionResult> UpdateSource(int channelId, int sourceId, ChannelSourceUpsertDto dto)
    {
        // Matching on both ids means a source id that belongs to a different channel yields 404
        // and is left unchanged.
        var entity = await _db.ChannelSources
            .FirstOrDefaultAsync(s => s.Id == sourceId && s.ChannelId == channelId);
        if (entity is null) return NotFound();

        entity.Label = dto.Label;
        entity.StreamUrl = dto.StreamUrl;
        entity.StreamType = dto.StreamType;
        entity.Order = dto.Order;
        entity.IsActive = dto.IsActive;
        // The playback profile is changed field by field on the loaded source instead of being
        // replaced with a new object.
        entity.Playback.UserAgent = dto.Playback.UserAgent;
        entity.Playback.Referer = dto.Playback.Referer;
        entity.Playback.Origin = dto.Playback.Origin;
        entity.Playback.CustomHeadersJson = dto.Playback.CustomHeadersJson;

        await _db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize]
    [HttpDelete("{channelId:int}/sources/{sourceId:int}")]
    public async Task<IActionResult> DeleteSource(int channelId, int sourceId)
    {
        // Both ids must match, as in UpdateSource, so a source under another channel is not
        // deleted.
        var entity = await _db.ChannelSources
            .FirstOrDefaultAsync(s => s.Id == sourceId && s.ChannelId == channelId);
        if (entity is null) return NotFound();

        _db.ChannelSources.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
