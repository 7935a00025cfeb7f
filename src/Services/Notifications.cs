namespace AlveRex.Api.Services;

public interface INotificationSender
{
    Task<bool> SendAsync(string title, string body, string topic);
}
