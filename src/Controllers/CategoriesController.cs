/*
 * Exposes create, read, update and delete operations over the Categories table. Anyone can list
 * categories, sorted by Order, while creating, updating and deleting require an authenticated
 * caller. Each action works directly on the injected database context and maps entities to
 * CategoryDto through one shared helper.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/categories")]
public class CategoriesController : ControllerBase
{
    private readonly AppDbContext _db;
    public CategoriesController(AppDbContext db) { _db = db; }

    /// <summary>
    /// Fields are passed by position, so their order must match the CategoryDto constructor.
    /// </summary>
    private static CategoryDto ToDto(Category c) => new(c.Id, c.Name, c.IconUrl, c.Order, c.IsActive);

    [HttpGet]
    public async Task<ActionResult<List<CategoryDto>>> GetAll()
    {
        // Inactive categories are returned too, and categories with equal Order values come back
        // in no defined relative order.
        var list = await _db.Categories.OrderBy(c => c.Order).ToListAsync();
        return list.Select(ToDto).ToList();
    }

    [HttpPost, Authorize]
    public async Task<ActionResult<CategoryDto>> Create(CategoryUpsertDto dto)
    {
        var entity = new Category { Name = dto.Name, IconUrl = dto.IconUrl, Order = dto.Order, IsActive = dto.IsActive };
        _db.Categories.Add(entity);
        await _db.SaveChangesAsync();
        // Id is read after SaveChangesAsync has filled in the database-assigned key, and the
        // Location header points at the list endpoint.
        return CreatedAtAction(nameof(GetAll), ToDto(entity));
    }

    [HttpPut("{id:int}"), Authorize]
    public async Task<IActionResult> Update(int id, CategoryUpsertDto dto)
    {
        var c = await _db.Categories.FindAsync(id);
        // An unknown id returns 404 before any field is changed.
        if (c is null) return NotFound();
        c.Name = dto.Name; c.IconUrl = dto.IconUrl; c.Order = dto.Order; c.IsActive = dto.IsActive;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id:int}"), Authorize]
    public async Task<IActionResult> Delete(int id)
    {
        var c = await _db.Categories.FindAsync(id);
        if (c is null) return NotFound();
        _db.Categories.Remove(c);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
