/*
 * Sends push notifications to a topic through an HTTP endpoint and bearer token, both read from
 * configuration, and reports delivery as a boolean.
 */
using System.Net.Http.Json;

namespace AlveRex.Api.Services;

public interface INotificationSender
{
    Task<bool> SendAsync(string title, string body, string topic);
}

public class FcmNotificationSender(HttpClient http, IConfiguration config) : INotificationSender
{
    public async Task<bool> SendAsync(string title, string body, string topic)
    {
        // The JSON body nests the topic and a notification of title and body under a single
        // message object.
        using var request = new HttpRequestMessage(HttpMethod.Post, config["Fcm:SendUrl"])
        {
            Content = JsonContent.Create(new { message = new { topic, notification = new { title, body } } })
        };
        request.Headers.Authorization = new("Bearer", config["Fcm:AccessToken"]);
        try
        {
            using var response = await http.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // Transport failures and timeouts yield false, like a non-2xx reply; any other
            // exception still propagates.
            return false;
        }
    }
}
