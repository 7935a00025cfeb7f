/*
 * Serves ad settings over HTTP from four tables: networks, units, direct ads and trigger rules.
 * GetActive is the only action without an [Authorize] attribute; it gathers the active rows that
 * apply to one app context. Each table also has list, create, replace and delete actions. Every
 * action works on the injected AppDbContext and turns entities into DTOs through the static ToDto
 * overloads. Enum fields travel as strings: they are parsed case-insensitively on input and
 * written back with ToString. A request that changes data commits with one SaveChangesAsync call.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/ads")]
public class AdsController : ControllerBase
{
    /// <summary>
    /// This one context handles every read and write for the request, so change tracking links a
    /// FindAsync lookup to the SaveChangesAsync call that follows it.
    /// </summary>
    private readonly AppDbContext _db;

    public AdsController(AppDbContext db) => _db = db;

    // ---- mappers ----
    private static AdNetworkDto ToDto(AdNetwork n) => new(n.Id, n.Name, n.IsActive, n.Priority);
    /// <summary>
    /// Type and TargetApp leave as enum names from ToString. The create and update actions parse
    /// names case-insensitively, so a returned DTO's strings can be sent back unchanged.
    /// </summary>
    private static AdUnitDto ToDto(AdUnit u) => new(u.Id, u.AdNetworkId, u.Type.ToString(), u.AdUnitIdOrCode, u.Placement, u.TargetApp.ToString(), u.IsActive);
    /// <summary>
    /// StartDate and EndDate pass through unchanged. GetActive compares them with DateTime.UtcNow,
    /// so stored values are read as UTC.
    /// </summary>
    private static DirectAdDto ToDto(DirectAd d) => new(d.Id, d.ImageUrl, d.TargetUrl, d.StartDate, d.EndDate, d.Placement, d.TargetApp.ToString(), d.IsActive);
    /// <summary>
    /// TriggerType is copied as is; only TargetApp goes through an enum conversion.
    /// </summary>
    private static AdTriggerRuleDto ToDto(AdTriggerRule r) => new(r.Id, r.TriggerType, r.ClickThreshold, r.AdUnitId, r.TargetApp.ToString(), r.IsActive);

    // ---- active ----
    [HttpGet("active")]
    public async Task<ActionResult<ActiveAdsDto>> GetActive([FromQuery] string context)
    {
        // Matching ignores case, so "Player" and "player" both parse. A missing or empty context
        // fails the parse and returns 400 before any query runs.
        if (!Enum.TryParse<AdTargetApp>(context, ignoreCase: true, out var targetApp))
            return BadRequest("context must be 'catalog' or 'player'");

        // The four queries are awaited one after another because one DbContext cannot run queries
        // in parallel. Networks have no target app, so every active one is returned, the lowest
        // Priority value first.
        var networks = await _db.AdNetworks.Where(n => n.IsActive).OrderBy(n => n.Priority).ToListAsync();
        // A unit matches its own context or Both. For context "player", Player and Both units are
        // returned and Catalog units are not.
        var units = await _db.AdUnits.Where(u => u.IsActive && (u.TargetApp == targetApp || u.TargetApp == AdTargetApp.Both)).ToListAsync();
        // Both date bounds below use this single instant, so one call applies one consistent
        // window.
        var now = DateTime.UtcNow;
        // Both bounds are inclusive: an ad whose EndDate equals now is still returned. An ad whose
        // EndDate is earlier than its StartDate can never meet both bounds.
        var directAds = await _db.DirectAds.Where(d => d.IsActive && d.StartDate <= now && d.EndDate >= now && (d.TargetApp == targetApp || d.TargetApp == AdTargetApp.Both)).ToListAsync();
        var triggers = await _db.AdTriggerRules.Where(r => r.IsActive && (r.TargetApp == targetApp || r.TargetApp == AdTargetApp.Both)).ToListAsync();

        return new ActiveAdsDto(
            networks.Select(ToDto).ToList(),
            units.Select(ToDto).ToList(),
            directAds.Select(ToDto).ToList(),
            triggers.Select(ToDto).ToList());
    }

    // ---- networks ----
    [HttpGet("networks")]
    [Authorize]
    public async Task<ActionResult<List<AdNetworkDto>>> GetNetworks()
        => (await _db.AdNetworks.OrderBy(n => n.Priority).ToListAsync()).Select(ToDto).ToList();

    /// <summary>
    /// CreatedAtAction points the Location header at the list route. No id route value is given.
    /// </summary>
    [HttpPost("networks")]
    [Authorize]
    public async Task<ActionResult<AdNetworkDto>> CreateNetwork(AdNetworkUpsertDto dto)
    {
        // Id is left unset and is filled during SaveChangesAsync, so ToDto runs only after the
        // save.
        var entity = new AdNetwork { Name = dto.Name, IsActive = dto.IsActive, Priority = dto.Priority };
        _db.AdNetworks.Add(entity);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetNetworks), ToDto(entity));
    }

    /// <summary>
    /// The :int constraint means a non-numeric id does not match this route and never reaches the
    /// action.
    /// </summary>
    [HttpPut("networks/{id:int}")]
    [Authorize]
    public async Task<IActionResult> UpdateNetwork(int id, AdNetworkUpsertDto dto)
    {
        // FindAsync looks up the primary key, checking tracked entities first. The returned entity
        // is tracked, so the assignments below are picked up as changes on save.
        var entity = await _db.AdNetworks.FindAsync(id);
        if (entity is null) return NotFound();
        // This is a full replacement: every field takes the DTO's value, including defaults for
        // fields the client left out.
        entity.Name = dto.Name; entity.IsActive = dto.IsActive; entity.Priority = dto.Priority;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("networks/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteNetwork(int id)
    {
        var entity = await _db.AdNetworks.FindAsync(id);
        if (entity is null) return NotFound();
        _db.AdNetworks.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ---- units ----
    [HttpGet("units")]
    [Authorize]
    public async Task<ActionResult<List<AdUnitDto>>> GetUnits()
        => (await _db.AdUnits.ToListAsync()).Select(ToDto).ToList();

    /// <summary>
    /// CreateUnit follows the same create pattern as networks, with the two enum strings parsed
    /// first.
    /// </summary>
    [HttpPost("units")]
    [Authorize]
    public async Task<ActionResult<AdUnitDto>> CreateUnit(AdUnitUpsertDto dto)
    {
        // Both strings are parsed before the database is touched. Type is checked first, so a body
        // with both values wrong reports only "Invalid Type".
        if (!Enum.TryParse<AdUnitType>(dto.Type, ignoreCase: true, out var type)) return BadRequest("Invalid Type");
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        var entity = new AdUnit
        {
            AdNetworkId = dto.AdNetworkId,
            Type = type,
            AdUnitIdOrCode = dto.AdUnitIdOrCode,
            Placement = dto.Placement,
            TargetApp = targetApp,
            IsActive = dto.IsActive
        };
        _db.AdUnits.Add(entity);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetUnits), ToDto(entity));
    }

    [HttpPut("units/{id:int}")]
    [Authorize]
    public async Task<IActionResult> UpdateUnit(int id, AdUnitUpsertDto dto)
    {
        // Validation comes before the lookup. An invalid body sent for an id that does not exist
        // gets 400, not 404.
        if (!Enum.TryParse<AdUnitType>(dto.Type, ignoreCase: true, out var type)) return BadRequest("Invalid Type");
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        var entity = await _db.AdUnits.FindAsync(id);
        if (entity is null) return NotFound();
        entity.AdNetworkId = dto.AdNetworkId;
        entity.Type = type;
        entity.AdUnitIdOrCode = dto.AdUnitIdOrCode;
        entity.Placement = dto.Placement;
        entity.TargetApp = targetApp;
        entity.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("units/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteUnit(int id)
    {
        // A missing id returns 404. Repeating a delete that already succeeded therefore gives 404
        // instead of 204.
        var entity = await _db.AdUnits.FindAsync(id);
        if (entity is null) return NotFound();
        _db.AdUnits.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ---- direct ads ----
    [HttpGet("direct")]
    [Authorize]
    public async Task<ActionResult<List<DirectAdDto>>> GetDirectAds()
        => (await _db.DirectAds.ToListAsync()).Select(ToDto).ToList();

    [HttpPost("direct")]
    [Authorize]
    public async Task<ActionResult<DirectAdDto>> CreateDirectAd(DirectAdUpsertDto dto)
    {
        // TargetApp is the only enum on a direct ad, so it is the only value parsed.
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        var entity = new DirectAd
        {
            ImageUrl = dto.ImageUrl,
            TargetUrl = dto.TargetUrl,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            Placement = dto.Placement,
            TargetApp = targetApp,
            IsActive = dto.IsActive
        };
        _db.DirectAds.Add(entity);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetDirectAds), ToDto(entity));
    }

    [HttpPut("direct/{id:int}")]
    [Authorize]
    public async Task<IActionResult> UpdateDirectAd(int id, DirectAdUpsertDto dto)
    {
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        // As in UpdateUnit, a bad TargetApp returns 400 before the id is looked up.
        var entity = await _db.DirectAds.FindAsync(id);
        if (entity is null) return NotFound();
        entity.ImageUrl = dto.ImageUrl;
        entity.TargetUrl = dto.TargetUrl;
        entity.StartDate = dto.StartDate;
        entity.EndDate = dto.EndDate;
        entity.Placement = dto.Placement;
        entity.TargetApp = targetApp;
        entity.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("direct/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteDirectAd(int id)
    {
        var entity = await _db.DirectAds.FindAsync(id);
        if (entity is null) return NotFound();
        _db.DirectAds.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }

    // ---- trigger rules ----
    [HttpGet("trigger-rules")]
    [Authorize]
    public async Task<ActionResult<List<AdTriggerRuleDto>>> GetTriggerRules()
        => (await _db.AdTriggerRules.ToListAsync()).Select(ToDto).ToList();

    /// <summary>
    /// TriggerType is stored exactly as sent. Only TargetApp is validated.
    /// </summary>
    [HttpPost("trigger-rules")]
    [Authorize]
    public async Task<ActionResult<AdTriggerRuleDto>> CreateTriggerRule(AdTriggerRuleUpsertDto dto)
    {
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        var entity = new AdTriggerRule
        {
            TriggerType = dto.TriggerType,
            ClickThreshold = dto.ClickThreshold,
            AdUnitId = dto.AdUnitId,
            TargetApp = targetApp,
            IsActive = dto.IsActive
        };
        _db.AdTriggerRules.Add(entity);
        await _db.SaveChangesAsync();
        return CreatedAtAction(nameof(GetTriggerRules), ToDto(entity));
    }

    [HttpPut("trigger-rules/{id:int}")]
    [Authorize]
    public async Task<IActionResult> UpdateTriggerRule(int id, AdTriggerRuleUpsertDto dto)
    {
        // Validation comes before the lookup, in the same order as the other update actions.
        if (!Enum.TryParse<AdTargetApp>(dto.TargetApp, ignoreCase: true, out var targetApp)) return BadRequest("Invalid TargetApp");
        var entity = await _db.AdTriggerRules.FindAsync(id);
        if (entity is null) return NotFound();
        entity.TriggerType = dto.TriggerType;
        entity.ClickThreshold = dto.ClickThreshold;
        entity.AdUnitId = dto.AdUnitId;
        entity.TargetApp = targetApp;
        entity.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("trigger-rules/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteTriggerRule(int id)
    {
        var entity = await _db.AdTriggerRules.FindAsync(id);
        if (entity is null) return NotFound();
        _db.AdTriggerRules.Remove(entity);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
