/*
 * Starts the push stub as a separate dotnet process on a free loopback port and points the API's
 * push URL at it. A send made while the stub is running must be logged as sent and must reach the
 * stub. A send made after the stub is killed must be logged as not sent. The log lists the newest
 * entry first.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Net.Sockets;
using AlveRex.Shared.Dtos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AlveRex.Api.Tests;

public class NotificationsTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Sends_are_logged_with_whether_the_push_service_took_them()
    {
        // Port 0 lets the OS pick a free port. The listener is stopped at once so the stub can
        // bind that port.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var baseUrl = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // Set on the running host's configuration, before any notification is sent.
        api.Services.GetRequiredService<IConfiguration>()["Fcm:SendUrl"] = baseUrl + "v1/projects/alverex/messages:send";
        var admin = await api.AdminClientAsync();
        var pushServer = new HttpClient { BaseAddress = new Uri(baseUrl) };
        // Walks five levels up from the test output folder to reach the stubs directory.
        var stubProject = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/PushServer"));

        NotificationLogDto? sent;
        using (var stub = Process.Start("dotnet", $"run --project {stubProject} --urls {baseUrl}"))
        {
            try
            {
                // Polls up to 241 times, 500 ms apart (about two minutes), because dotnet run
                // builds before it listens. After the last try the exception is let through.
                for (var i = 0; ; i++)
                    try { await pushServer.GetStringAsync("messages"); break; }
                    catch (HttpRequestException) when (i < 240) { await Task.Delay(500); }

                sent = await (await admin.PostAsJsonAsync("api/v1/notifications/send", new SendNotificationDto("Goal", "1-0", "live")))
                    .Content.ReadFromJsonAsync<NotificationLogDto>();
                Assert.True(sent!.WasSent);
                Assert.Contains("\"Goal\"", await pushServer.GetStringAsync("messages"));
            }
            finally
            {
                // Kills the whole process tree, because the process that serves requests runs
                // under dotnet run.
                stub.Kill(entireProcessTree: true);
                stub.WaitForExit();
            }
        }

        var unsent = await (await admin.PostAsJsonAsync("api/v1/notifications/send", new SendNotificationDto("Kickoff", "soon", "live")))
            .Content.ReadFromJsonAsync<NotificationLogDto>();
        Assert.False(unsent!.WasSent);
        var log = await admin.GetFromJsonAsync<List<NotificationLogDto>>("api/v1/notifications/log");
        // Newest first: the unsent notification comes before the sent one.
        Assert.Equal([unsent.Id, sent.Id], log!.Select(n => n.Id));
    }
}
