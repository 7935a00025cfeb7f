/*
 * Lists screens, creates screens and lists a screen's sections, all behind authorization. Screens
 * are addressed by their Key, which Create keeps unique before inserting. GetSections looks a
 * screen up by that key and returns its sections sorted by Order.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

public record ScreenCreateDto(string Key, string Title);

[ApiController]
[Route("api/v1/screens-admin")]
[Authorize]
public class ScreenAdminController : ControllerBase
{
    private readonly AppDbContext _db;

    public ScreenAdminController(AppDbContext db)
    {
        _db = db;
    }

    [HttpGet]
    public async Task<ActionResult<List<ScreenSummaryDto>>> GetAll()
    {
        var screens = await _db.Screens.ToListAsync();
        return screens.Select(s => new ScreenSummaryDto(s.Id, s.Key, s.Title)).ToList();
    }

    [HttpPost]
    public async Task<ActionResult> Create(ScreenCreateDto dto)
    {
        // A duplicate key returns 409 Conflict and no row is added.
        var exists = await _db.Screens.AnyAsync(s => s.Key == dto.Key);
        if (exists) return Conflict("Screen key already exists");

        var screen = new Screen { Key = dto.Key, Title = dto.Title };
        _db.Screens.Add(screen);
        await _db.SaveChangesAsync();
        // Entity Framework fills screen.Id on SaveChangesAsync, so the response carries the newly
        // generated id.
        return Ok(screen.Id);
    }

    [HttpGet("{key}/sections")]
    public async Task<ActionResult<List<SectionAdminDto>>> GetSections(string key)
    {
        // Include loads the sections together with the screen; an unknown key yields 404.
        var screen = await _db.Screens
            .Include(s => s.Sections)
            .FirstOrDefaultAsync(s => s.Key == key);

        if (screen == null) return NotFound();

        // The sort runs in memory on the loaded sections, and each Type enum value is sent as its
        // name string.
        return screen.Sections
            .OrderBy(s => s.Order)
            .Select(s => new SectionAdminDto(s.Id, s.Type.ToString(), s.Order, s.SettingsJson, s.IsActive))
            .ToList();
    }
}
