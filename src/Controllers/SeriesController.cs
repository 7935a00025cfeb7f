/*
 * Serves the series catalogue and, nested under each series, its episodes, all through the
 * injected AppDbContext. The list and single-series reads carry no Authorize attribute, while
 * every create, update and delete action does. Writes follow one pattern: confirm the parent or
 * target row exists, copy the upsert DTO onto an entity, then call SaveChangesAsync and answer 201
 * or 204. Episode DTOs can embed their sources, sorted by Order, through ToSourceDto.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/series")]
public class SeriesController : ControllerBase
{
    private readonly AppDbContext _db;
    public SeriesController(AppDbContext db) { _db = db; }

    private static SeriesDto ToDto(Series s) => new(s.Id, s.Title, s.PosterUrl, s.Description, s.CategoryId, s.Order, s.IsActive);

    [HttpGet]
    public async Task<ActionResult<List<SeriesDto>>> GetAll([FromQuery] int? categoryId)
    {
        var q = _db.Series.AsQueryable();
        // Without categoryId every series is returned; with it, only that category's series are
        // returned. IsActive is not consulted in either case.
        if (categoryId.HasValue) q = q.Where(s => s.CategoryId == categoryId);
        var list = await q.OrderBy(s => s.Order).ToListAsync();
        return list.Select(ToDto).ToList();
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<SeriesDto>> GetById(int id)
    {
        // FindAsync looks up by primary key and returns an already tracked instance without
        // querying when one exists.
        var s = await _db.Series.FindAsync(id);
        return s is null ? NotFound() : ToDto(s);
    }

    [HttpPost, Authorize]
    public async Task<ActionResult<SeriesDto>> Create(SeriesUpsertDto dto)
    {
        var entity = new Series { Title = dto.Title, PosterUrl = dto.PosterUrl, Description = dto.Description, CategoryId = dto.CategoryId, Order = dto.Order, IsActive = dto.IsActive };
        _db.Series.Add(entity);
        await _db.SaveChangesAsync();
        // The Location header targets GetById with the new Id, which is read after the save.
        return CreatedAtAction(nameof(GetById), new { id = entity.Id }, ToDto(entity));
    }

    [HttpPut("{id:int}"), Authorize]
    public async Task<IActionResult> Update(int id, SeriesUpsertDto dto)
    {
        var e = await _db.Series.FindAsync(id);
        if (e is null) return NotFound();
        e.Title = dto.Title; e.PosterUrl = dto.PosterUrl; e.Description = dto.Description;
        e.CategoryId = dto.CategoryId; e.Order = dto.Order; e.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id:int}"), Authorize]
    public async Task<IActionResult> Delete(int id)
    {
        var e = await _db.Series.FindAsync(id);
        if (e is null) return NotFound();
        _db.Series.Remove(e);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ----- Episodes -----
    private static EpisodeDto ToEpisodeDto(Episode e, bool withSources) => new(
        e.Id, e.SeriesId, e.SeasonNumber, e.EpisodeNumber, e.Title, e.ThumbnailUrl, e.DurationMinutes, e.Order,
        withSources ? e.Sources.OrderBy(s => s.Order).Select(ToSourceDto).ToList() : null);

    /// <summary>
    /// Reads s.Playback directly, so each source needs its playback profile loaded before mapping.
    /// </summary>
    private static EpisodeSourceDto ToSourceDto(EpisodeSource s) => new(
        s.Id, s.Label, s.StreamUrl, s.StreamType, s.SubtitleUrl, s.Order, s.IsActive,
        new PlaybackProfileDto(s.Playback.UserAgent, s.Playback.Referer, s.Playback.Origin, s.Playback.CustomHeadersJson));

    [HttpGet("{seriesId:int}/episodes")]
    public async Task<ActionResult<List<EpisodeDto>>> GetEpisodes(int seriesId)
    {
        // Sorts by season, then episode number, rather than by Order, so S1E10 comes before S2E1.
        // Passing false leaves Sources unread and sends null for them.
        var list = await _db.Episodes.Where(e => e.SeriesId == seriesId).OrderBy(e => e.SeasonNumber).ThenBy(e => e.EpisodeNumber).ToListAsync();
        return list.Select(e => ToEpisodeDto(e, false)).ToList();
    }

    [HttpPost("{seriesId:int}/episodes"), Authorize]
    public async Task<ActionResult<EpisodeDto>> AddEpisode(int seriesId, EpisodeUpsertDto dto)
    {
        var exists = await _db.Series.AnyAsync(s => s.Id == seriesId);
        // A missing series returns 404 with a text message before any episode is created.
        if (!exists) return NotFound("Series not found");
        var entity = new Episode { SeriesId = seriesId, SeasonNumber = dto.SeasonNumber, EpisodeNumber = dto.EpisodeNumber, Title = dto.Title, ThumbnailUrl = dto.ThumbnailUrl, DurationMinutes = dto.DurationMinutes, Order = dto.Order };
        _db.Episodes.Add(entity);
        await _db.SaveChangesAsync();
        // Passing true maps whatever the new entity's Sources collection holds right after the
        // insert.
        return CreatedAtAction(nameof(GetEpisodes), new { seriesId }, ToEpisodeDto(entity, true));
    }

    [HttpPut("{seriesId:int}/episodes/{episodeId:int}"), Authorize]
    public async Task<IActionResult> UpdateEpisode(int seriesId, int episodeId, EpisodeUpsertDto dto)
    {
        // The episode must belong to seriesId. SeriesId is never reassigned, so episodes cannot be
        // moved between series here.
        var e = await _db.Episodes.FirstOrDefaultAsync(e => e.Id == episodeId && e.SeriesId == seriesId);
        if (e is null) return NotFound();
        e.SeasonNumber = dto.SeasonNumber; e.EpisodeNumber = dto.EpisodeNumber;
        e.Title = dto.Title; e.ThumbnailUrl = dto.ThumbnailUrl; e.DurationMinutes = dto.DurationMinutes; e.Order = dto.Order;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{seriesId:int}/episodes/{episodeId:int}"), Authorize]
    public async Task<IActionResult> DeleteEpisode(int seriesId, int episodeId)
    {
        var e = await _db.Episodes.FirstOrDefaultAsync(e => e.Id == episodeId && e.SeriesId == seriesId);
        if (e is null) return NotFound();
        _db.Episodes.Remove(e);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
