namespace LocalSound.Stubs;

/// <summary>
/// Stand-in for the Cover Art Archive (LocalSoundOptions.CoverArtArchiveUrl): /release/{mbid}/front
/// and /release-group/{mbid}/front redirect (307) to the image, as the archive does to its file
/// host, or answer 404 when Data/coverart/{release|release-group}/{mbid}.png doesn't exist;
/// /images/... serves the file.
/// </summary>
public static class CoverArtArchive
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/{kind:regex(^release(-group)?$)}/{id:guid}/front", (string kind, Guid id) =>
            File.Exists(Image(kind, id)) ? Results.Redirect($"/images/{kind}/{id}.png", false, true) : Results.NotFound());
        app.MapGet("/images/{kind:regex(^release(-group)?$)}/{id:guid}.png", (string kind, Guid id) =>
            File.Exists(Image(kind, id)) ? Results.File(Image(kind, id), "image/png") : Results.NotFound());
    }

    private static string Image(string kind, Guid id) => StubServer.DataFile(Path.Combine("coverart", kind, id + ".png"));
}
