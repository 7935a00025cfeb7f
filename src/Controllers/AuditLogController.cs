/*
 * Returns the audit trail, newest first, to authorized callers only.
 */
using AlveRex.Api.Data;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/audit-log")]
[Authorize]
public class AuditLogController : ControllerBase
{
    private readonly AppDbContext _db;
    public AuditLogController(AppDbContext db) => _db = db;

    [HttpGet]
    public async Task<ActionResult<List<AuditLogDto>>> GetAll()
    {
        // Only the 200 newest entries are returned. Older entries cannot be reached through this
        // endpoint.
        var logs = await _db.AuditLogs.OrderByDescending(a => a.CreatedAt).Take(200)
            .ToListAsync();
        return logs.Select(a => new AuditLogDto(a.Id, a.AdminEmail, a.Action, a.IpAddress, a.CreatedAt)).ToList();
    }
}
