using System.Text.Json;

namespace LocalSound.Stubs;

/// <summary>
/// Stand-in for the LocalSound news feed at /localsound/news: the newest notice of Data/news.json
/// in the asked language (else English) as {"id", "markdown"}, 204 when there is none. Like the
/// feed, it wants the install identity header.
/// </summary>
public static class News
{
    public const string InstallHeader = "X-LocalSound-Install";

    private record Notice(string Id, string Language, string Markdown);

    public static void Map(WebApplication app)
    {
        app.MapGet("/localsound/news", (HttpRequest request, string? language) =>
        {
            if (string.IsNullOrWhiteSpace(request.Headers[InstallHeader]))
            {
                return Results.BadRequest();
            }

            var notices = JsonSerializer.Deserialize<List<Notice>>(File.ReadAllText(StubServer.DataFile("news.json")), JsonSerializerOptions.Web) ?? [];
            Notice? notice = notices.LastOrDefault(notice => notice.Language == language) ?? notices.LastOrDefault(notice => notice.Language == "en");
            return notice == null ? Results.NoContent() : Results.Json(new { notice.Id, notice.Markdown });
        });
    }
}
