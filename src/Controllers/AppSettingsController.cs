/*
 * Stores app settings as flat key-value pairs. Anyone can read them all as one dictionary, and
 * authorized callers can upsert any subset of keys.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/app-settings")]
public class AppSettingsController : ControllerBase
{
    private readonly AppDbContext _db;
    public AppSettingsController(AppDbContext db) => _db = db;

    [HttpGet]
    public async Task<ActionResult<Dictionary<string, string>>> GetAll()
    {
        return await _db.AppSettings.ToDictionaryAsync(s => s.Key, s => s.Value);
    }

    [HttpPut]
    [Authorize]
    public async Task<IActionResult> Upsert(Dictionary<string, string> values)
    {
        // Existing keys are updated in place and missing keys are added. Keys left out of the body
        // stay unchanged, and nothing is written until the single save after the loop.
        foreach (var (key, value) in values)
        {
            var setting = await _db.AppSettings.FirstOrDefaultAsync(s => s.Key == key);
            if (setting is null)
                _db.AppSettings.Add(new AppSetting { Key = key, Value = value });
            else
                setting.Value = value;
        }
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
