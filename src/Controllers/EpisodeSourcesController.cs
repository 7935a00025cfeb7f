/*
 * Serves create, read, update and delete for the stream sources of one episode under
 * api/v1/episodes/{episodeId}/sources, and every action requires an authorized caller. Reads load
 * entities and map them to EpisodeSourceDto through the two ToDto overloads. Writes copy an
 * EpisodeSourceUpsertDto field by field onto an entity and its PlaybackProfile, then save with a
 * single SaveChangesAsync call.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/episodes")]
public class EpisodeSourcesController : ControllerBase
{
    private readonly AppDbContext _db;
    public EpisodeSourcesController(AppDbContext db) { _db = db; }

    private static PlaybackProfileDto ToDto(PlaybackProfile p) =>
        new(p.UserAgent, p.Referer, p.Origin, p.CustomHeadersJson);

    /// <summary>
    /// Nests the playback headers through the PlaybackProfile overload, which reads p's properties,
    /// so s.Playback must be populated before this is called.
    /// </summary>
    private static EpisodeSourceDto ToDto(EpisodeSource s) => new(
        s.Id, s.Label, s.StreamUrl, s.StreamType, s.SubtitleUrl, s.Order, s.IsActive,
        ToDto(s.Playback));

    [HttpGet("{episodeId:int}/sources"), Authorize]
    public async Task<ActionResult<List<EpisodeSourceDto>>> GetSources(int episodeId)
    {
        // Mapping runs in memory after the query. An unknown episode id yields an empty list with
        // 200, not 404.
        var list = await _db.EpisodeSources.Where(s => s.EpisodeId == episodeId).OrderBy(s => s.Order).ToListAsync();
        return list.Select(ToDto).ToList();
    }

    [HttpPost("{episodeId:int}/sources"), Authorize]
    public async Task<ActionResult<EpisodeSourceDto>> AddSource(int episodeId, EpisodeSourceUpsertDto dto)
    {
        // Checks the parent episode first so a bad id gets 404 instead of an insert for an episode
        // that does not exist.
        var exists = await _db.Episodes.AnyAsync(e => e.Id == episodeId);
        if (!exists) return NotFound("Episode not found");
        var entity = new EpisodeSource
        {
            EpisodeId = episodeId, Label = dto.Label, StreamUrl = dto.StreamUrl, StreamType = dto.StreamType, SubtitleUrl = dto.SubtitleUrl,
            Order = dto.Order, IsActive = dto.IsActive,
            Playback = new PlaybackProfile { UserAgent = dto.Playback.UserAgent, Referer = dto.Playback.Referer, Origin = dto.Playback.Origin, CustomHeadersJson = dto.Playback.CustomHeadersJson }
        };
        _db.EpisodeSources.Add(entity);
        await _db.SaveChangesAsync();
        // Returns 201 with a Location header aimed at this episode's list endpoint. The body reads
        // entity.Id after the save, so a store-generated key is included.
        return CreatedAtAction(nameof(GetSources), new { episodeId }, ToDto(entity));
    }

    [HttpPut("{episodeId:int}/sources/{sourceId:int}"), Authorize]
    public async Task<IActionResult> UpdateSource(int episodeId, int sourceId, EpisodeSourceUpsertDto dto)
    {
        // Matching on both ids means a source that belongs to another episode returns 404 rather
        // than being edited through the wrong route.
        var s = await _db.EpisodeSources.FirstOrDefaultAsync(s => s.Id == sourceId && s.EpisodeId == episodeId);
        if (s is null) return NotFound();
        s.Label = dto.Label; s.StreamUrl = dto.StreamUrl; s.StreamType = dto.StreamType; s.SubtitleUrl = dto.SubtitleUrl;
        s.Order = dto.Order; s.IsActive = dto.IsActive;
        // Overwrites the loaded profile property by property instead of replacing it. The tracked
        // changes are persisted by the SaveChangesAsync below.
        s.Playback.UserAgent = dto.Playback.UserAgent;
        s.Playback.Referer = dto.Playback.Referer;
        s.Playback.Origin = dto.Playback.Origin;
        s.Playback.CustomHeadersJson = dto.Playback.CustomHeadersJson;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{episodeId:int}/sources/{sourceId:int}"), Authorize]
    public async Task<IActionResult> DeleteSource(int episodeId, int sourceId)
    {
        var s = await _db.EpisodeSources.FirstOrDefaultAsync(s => s.Id == sourceId && s.EpisodeId == episodeId);
        if (s is null) return NotFound();
        _db.EpisodeSources.Remove(s);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
