/*
 * Serves an HTTP API over the movie catalogue and each movie's stream sources, reading and writing
 * through the injected AppDbContext. The list and fetch routes for movies carry no Authorize
 * attribute, while movie writes and every source route do. The ToDto overloads turn entities into
 * DTOs, nesting each source's playback headers inside it. Each write calls SaveChangesAsync once
 * before replying.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/movies")]
public class MoviesController : ControllerBase
{
    /// <summary>
    /// Shared by every action; each write ends with a single SaveChangesAsync call on it.
    /// </summary>
    private readonly AppDbContext _db;
    public MoviesController(AppDbContext db) => _db = db;

    /// <summary>
    /// Copies the playback headers, including the raw custom header JSON string, into the DTO
    /// without changing them.
    /// </summary>
    private static PlaybackProfileDto ToDto(PlaybackProfile p) =>
        new(p.UserAgent, p.Referer, p.Origin, p.CustomHeadersJson);

    private static MovieSourceDto ToDto(MovieSource s) =>
        new(s.Id, s.Label, s.StreamUrl, s.StreamType, s.SubtitleUrl, s.Order, s.IsActive, ToDto(s.Playback));

    /// <summary>
    /// Sources are mapped only when withSources is true, sorted by Order; otherwise the DTO's
    /// source list is null. Create is the only caller that passes true.
    /// </summary>
    private static MovieDto ToDto(Movie m, bool withSources) =>
        new(m.Id, m.Title, m.PosterUrl, m.Description, m.ReleaseYear, m.DurationMinutes,
            m.CategoryId, m.Order, m.IsActive,
            withSources ? m.Sources.OrderBy(s => s.Order).Select(ToDto).ToList() : null);

    // ── Películas ──────────────────────────────────────────────────────────────

    [HttpGet]
    public async Task<ActionResult<List<MovieDto>>> GetAll([FromQuery] int? categoryId)
    {
        IQueryable<Movie> q = _db.Movies;
        // With no categoryId every movie is listed; with one, only that category's movies.
        // IsActive is not filtered here, so inactive movies appear too.
        if (categoryId.HasValue) q = q.Where(m => m.CategoryId == categoryId);
        var movies = await q.OrderBy(m => m.Order).ToListAsync();
        // Mapping runs in memory after ToListAsync, and sources are left out.
        return movies.Select(m => ToDto(m, false)).ToList();
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<MovieDto>> GetById(int id)
    {
        var m = await _db.Movies.FirstOrDefaultAsync(m => m.Id == id);
        // Sources are never included here; they are read through the sources route, which needs
        // authorization.
        return m is null ? NotFound() : ToDto(m, false);
    }

    [HttpPost, Authorize]
    public async Task<ActionResult<MovieDto>> Create(MovieUpsertDto dto)
    {
        // Id is left unset; the database assigns it during SaveChangesAsync, and CreatedAtAction
        // reads it afterwards for the Location header.
        var entity = new Movie
        {
            Title = dto.Title, PosterUrl = dto.PosterUrl, Description = dto.Description,
            ReleaseYear = dto.ReleaseYear, DurationMinutes = dto.DurationMinutes,
            CategoryId = dto.CategoryId, Order = dto.Order, IsActive = dto.IsActive
        };
        _db.Movies.Add(entity);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetById), new { id = entity.Id }, ToDto(entity, true));
    }

    [HttpPut("{id:int}"), Authorize]
    public async Task<IActionResult> Update(int id, MovieUpsertDto dto)
    {
        // FindAsync returns an already tracked instance without querying when the context holds
        // one.
        var m = await _db.Movies.FindAsync(id);
        if (m is null) return NotFound();
        // Every field is overwritten from the body, so fields the client omits take the DTO's
        // defaults instead of keeping their stored values.
        m.Title = dto.Title; m.PosterUrl = dto.PosterUrl; m.Description = dto.Description;
        m.ReleaseYear = dto.ReleaseYear; m.DurationMinutes = dto.DurationMinutes;
        m.CategoryId = dto.CategoryId; m.Order = dto.Order; m.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id:int}"), Authorize]
    public async Task<IActionResult> Delete(int id)
    {
        var m = await _db.Movies.FindAsync(id);
        if (m is null) return NotFound();
        _db.Movies.Remove(m);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ── Fuentes ────────────────────────────────────────────────────────────────

    [HttpGet("{movieId:int}/sources"), Authorize]
    public async Task<ActionResult<List<MovieSourceDto>>> GetSources(int movieId)
    {
        // An unknown movieId gives an empty list, not 404.
        var sources = await _db.MovieSources
            .Where(s => s.MovieId == movieId)
            .OrderBy(s => s.Order)
            .ToListAsync();
        return sources.Select(ToDto).ToList();
    }

    [HttpPost("{movieId:int}/sources"), Authorize]
    public async Task<ActionResult<MovieSourceDto>> AddSource(int movieId, MovieSourceUpsertDto dto)
    {
        // Checked first so that a missing movie gets 404 before an entity with that MovieId
        // reaches SaveChangesAsync.
        if (!await _db.Movies.AnyAsync(m => m.Id == movieId))
            return NotFound("Movie not found");

        var entity = new MovieSource
        {
            MovieId = movieId,
            Label = dto.Label,
            StreamUrl = dto.StreamUrl,
            StreamType = dto.StreamType,
            SubtitleUrl = dto.SubtitleUrl,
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
        _db.MovieSources.Add(entity);
        await _db.SaveChangesAsync();
        // Location points at the movie's source list, since this controller has no GET route for a
        // single source.
        return CreatedAtAction(nameof(GetSources), new { movieId }, ToDto(entity));
    }

    [HttpPut("{movieId:int}/sources/{sourceId:int}"), Authorize]
    public async Task<IActionResult> UpdateSource(int movieId, int sourceId, MovieSourceUpsertDto dto)
    {
        // Matching on both ids means a source id that belongs to another movie returns 404.
        var s = await _db.MovieSources.FirstOrDefaultAsync(s => s.Id == sourceId && s.MovieId == movieId);
        if (s is null) return NotFound();
        s.Label = dto.Label; s.StreamUrl = dto.StreamUrl; s.StreamType = dto.StreamType;
        s.SubtitleUrl = dto.SubtitleUrl; s.Order = dto.Order; s.IsActive = dto.IsActive;
        // Playback is edited in place, so the same PlaybackProfile object is kept.
        s.Playback.UserAgent = dto.Playback.UserAgent;
        s.Playback.Referer = dto.Playback.Referer;
        s.Playback.Origin = dto.Playback.Origin;
        s.Playback.CustomHeadersJson = dto.Playback.CustomHeadersJson;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{movieId:int}/sources/{sourceId:int}"), Authorize]
    public async Task<IActionResult> DeleteSource(int movieId, int sourceId)
    {
        // The same two-id match as UpdateSource stops a source being deleted through another
        // movie's path.
        var s = await _db.MovieSources.FirstOrDefaultAsync(s => s.Id == sourceId && s.MovieId == movieId);
        if (s is null) return NotFound();
        _db.MovieSources.Remove(s);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
