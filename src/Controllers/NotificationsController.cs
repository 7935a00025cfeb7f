/*
 * Authenticated endpoints that push a notification through the injected INotificationSender and
 * read back the record of pushes kept in the database. Send calls the sender first and then logs
 * the attempt whether or not it succeeded.
 */
using AlveRex.Api.Data;
using AlveRex.Api.Data.Entities;
using AlveRex.Api.Services;
using AlveRex.Shared.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace AlveRex.Api.Controllers;

[ApiController]
[Route("api/v1/notifications")]
[Authorize]
public class NotificationsController : ControllerBase
{
    private readonly AppDbContext _db;
    private readonly INotificationSender _sender;

    public NotificationsController(AppDbContext db, INotificationSender sender)
    { _db = db; _sender = sender; }

    [HttpPost("send")]
    public async Task<ActionResult<NotificationLogDto>> Send(SendNotificationDto dto)
    {
        // The sender's bool result is stored, so a failed push still produces a log row with
        // WasSent false.
        var sent = await _sender.SendAsync(dto.Title, dto.Body, dto.Topic);

        var log = new NotificationLog
        {
            Title = dto.Title,
            Body = dto.Body,
            Topic = dto.Topic,
            WasSent = sent
        };
        _db.NotificationLogs.Add(log);
        await _db.SaveChangesAsync();

        // Id is read after SaveChangesAsync, so the key the database stored is returned; SentAt is
        // not set in this action.
        return new NotificationLogDto(log.Id, log.Title, log.Body, log.Topic, log.SentAt, log.WasSent);
    }

    [HttpGet("log")]
    public async Task<ActionResult<List<NotificationLogDto>>> GetLog()
    {
        // Only the newest 100 entries by SentAt are returned.
        var logs = await _db.NotificationLogs
            .OrderByDescending(n => n.SentAt)
            .Take(100)
            .ToListAsync();
        return logs.Select(n => new NotificationLogDto(n.Id, n.Title, n.Body, n.Topic, n.SentAt, n.WasSent)).ToList();
    }
}
