/*
 * Contract for sending an alert made of a subject and detail text.
 */
namespace AlveRex.Api.Services;

public interface IAlertSender
{
    Task SendAsync(string subject, string details);
}
