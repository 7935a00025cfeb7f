/*
 * Boots the API without seeding data and checks that an anonymous client gets an empty channel
 * list, NotFound for the home screen and Unauthorized for an admin write.
 */
using System.Net;

namespace AlveRex.Api.Tests;

public class StartupTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Starts_on_an_empty_database_and_guards_admin_actions()
    {
        var client = api.CreateClient();

        Assert.Equal("[]", await client.GetStringAsync("api/v1/channels"));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/v1/screens/home")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("api/v1/channels", null)).StatusCode);
    }
}
