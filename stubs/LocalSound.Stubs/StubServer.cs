namespace LocalSound.Stubs;

/// <summary>
/// Stand-in servers: the one web app, bound to the loopback address --urls gives, with the routes
/// of each service it stands in for. Each service answers from its own file in Data/.
/// </summary>
public static class StubServer
{
    public const string DefaultUrl = "http://127.0.0.1:5180";

    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? DefaultUrl);
        WebApplication app = builder.Build();
        News.Map(app);
        RadioBrowser.Map(app);
        MusicBrainz.Map(app);
        CoverArtArchive.Map(app);
        return app;
    }

    public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);
}
