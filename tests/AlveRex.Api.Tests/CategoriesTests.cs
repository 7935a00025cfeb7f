/*
 * Checks that an active category appears in the payload of a screen's CategoryList section and
 * that it filters the movie list by categoryId. Deactivating the category drops it from that
 * payload.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AlveRex.Shared.Dtos;

namespace AlveRex.Api.Tests;

public class CategoriesTests(ApiFactory api) : IClassFixture<ApiFactory>
{
    [Fact]
    public async Task Categories_feed_the_CategoryList_section_and_the_category_filter()
    {
        var admin = await api.AdminClientAsync();
        var sports = await (await admin.PostAsJsonAsync("api/v1/categories", new CategoryUpsertDto("Sports", null, 1, true)))
            .Content.ReadFromJsonAsync<CategoryDto>();
        await admin.PostAsJsonAsync("api/v1/movies", new MovieUpsertDto("In", null, null, null, null, sports!.Id, 0, true));
        await admin.PostAsJsonAsync("api/v1/movies", new MovieUpsertDto("Out", null, null, null, null, null, 0, true));
        // The screen is created from an anonymous object with a key and a title.
        await admin.PostAsJsonAsync("api/v1/screens-admin", new { Key = "cats", Title = "Categories" });
        await admin.PostAsJsonAsync("api/v1/screens/cats/sections", new SectionUpsertDto("CategoryList", 0, "", true));

        // Joins the names in the first section's payload with commas, so both the contents and the
        // order are compared as one string.
        async Task<string> Names() => string.Join(",", (await admin.GetFromJsonAsync<JsonElement>("api/v1/screens/cats"))
            .GetProperty("sections")[0].GetProperty("payload").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
        Assert.Equal("Sports", await Names());
        // Only the movie in this category comes back. The movie with no category is left out.
        Assert.Equal(["In"], (await admin.GetFromJsonAsync<List<MovieDto>>($"api/v1/movies?categoryId={sports.Id}"))!.Select(m => m.Title));

        await admin.PutAsJsonAsync($"api/v1/categories/{sports.Id}", new CategoryUpsertDto("Sports", null, 1, false));
        // Once the category is inactive, the payload is empty and the joined string is "".
        Assert.Equal("", await Names());
    }
}
