// Stand-in for the push service (Firebase Cloud Messaging's HTTP v1 send endpoint), for local runs and tests.
// It delivers nothing: it checks each message, keeps and prints the ones it accepts, and lists them on GET /messages.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var received = new ConcurrentQueue<JsonNode>();

app.MapPost("/v1/projects/{project}/messages:send", (string project, JsonObject body) =>
{
    var message = body["message"];
    var notification = message?["notification"];
    if (string.IsNullOrEmpty((string?)message?["topic"]) || string.IsNullOrEmpty((string?)notification?["title"])
        || string.IsNullOrEmpty((string?)notification?["body"]))
        return Results.BadRequest("message.topic, notification.title and notification.body are required");

    received.Enqueue(message!);
    Console.WriteLine($"push to {message!["topic"]}: {notification!["title"]} / {notification["body"]}");
    return Results.Ok(new { name = $"projects/{project}/messages/{received.Count}" });
});
app.MapGet("/messages", () => received);

app.Run();
