/*
 * Exposes match records over HTTP under api/v1/matches, backed by the injected AppDbContext.
 * Matches are mapped to MatchDto with the status enum rendered as its name. Status travels as text
 * in both the query string and the request body and is parsed case-insensitively by
 * TryParseStatus. Reads are anonymous and writes require an authenticated caller. The list can be
 * filtered by status and is ordered by MatchDateTime.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/matches")]
public class MatchesController : ControllerBase
{
    private readonly AppDbContext _db;

    public MatchesController(AppDbContext db)
    {
        _db = db;
    }

    private static MatchDto ToDto(Match m) =>
        new(m.Id, m.HomeTeam, m.AwayTeam, m.HomeTeamLogo, m.AwayTeamLogo,
            m.Competition, m.MatchDateTime, m.ChannelId, m.Status.ToString());

    /// <summary>
    /// Enum.TryParse also accepts numeric text, so "7" parses even when no MatchStatus member has
    /// that value. ToDto would then echo it back as "7".
    /// </summary>
    private static bool TryParseStatus(string value, out MatchStatus status) =>
        Enum.TryParse(value, ignoreCase: true, out status);

    [HttpGet]
    public async Task<ActionResult<List<MatchDto>>> GetAll([FromQuery] string? status)
    {
        var query = _db.Matches.AsQueryable();

        // A blank or unparseable status is ignored rather than rejected, so ?status=unknownvalue
        // returns every match unfiltered.
        if (!string.IsNullOrWhiteSpace(status) && TryParseStatus(status, out var parsed))
        {
            query = query.Where(m => m.Status == parsed);
        }

        // The ordering is applied in the database query, after the optional status filter.
        var items = await query.OrderBy(m => m.MatchDateTime).ToListAsync();
        return items.Select(ToDto).ToList();
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<MatchDto>> GetById(int id)
    {
        var match = await _db.Matches.FindAsync(id);
        return match is null ? NotFound() : ToDto(match);
    }

    [Authorize]
    [HttpPost]
    public async Task<ActionResult<MatchDto>> Create(MatchUpsertDto dto)
    {
        // Status is validated before anything is built, so a bad value returns 400 and nothing is
        // stored.
        if (!TryParseStatus(dto.Status, out var status))
            return BadRequest("Invalid status");

        var entity = new Match
        {
            HomeTeam = dto.HomeTeam,
            AwayTeam = dto.AwayTeam,
            HomeTeamLogo = dto.HomeTeamLogo,
            AwayTeamLogo = dto.AwayTeamLogo,
            Competition = dto.Competition,
            MatchDateTime = dto.MatchDateTime,
            ChannelId = dto.ChannelId,
            Status = status
        };

        _db.Matches.Add(entity);
        await _db.SaveChangesAsync();

        return CreatedAtAction(nameof(GetById), new { id = entity.Id }, ToDto(entity));
    }

    [Authorize]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, MatchUpsertDto dto)
    {
        // Validation comes before the lookup, so an invalid status gives 400 even when the id does
        // not exist.
        if (!TryParseStatus(dto.Status, out var status))
            return BadRequest("Invalid status");

        // The tracked entity found here has every field overwritten from the request, and
        // SaveChangesAsync persists the changes.
        var entity = await _db.Matches.FindAsync(id);
        if (entity is null) return NotFound();

        entity.HomeTeam = dto.HomeTeam;
        entity.AwayTeam = dto.AwayTeam;
        entity.HomeTeamLogo = dto.HomeTeamLogo;
        entity.AwayTeamLogo = dto.AwayTeamLogo;
        entity.Competition = dto.Competition;
        entity.MatchDateTime = dto.MatchDateTime;
        entity.ChannelId = dto.ChannelId;
        entity.Status = status;

        await _db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        var entity = await _db.Matches.FindAsync(id);
        if (entity is null) return NotFound();
        _db.Matches.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
