/*
 * Runs the app against a local StubServer that answers the MusicBrainz and Cover Art Archive calls
 * from fixed data. It drives release lookup, cover saving and the missing-covers job over HTTP.
 * Run starts the stub, points the app at it through environment variables and starts the AppHost;
 * Dispose undoes all three. Run's Library method posts the library form and waits for the tracks.
 * Inputs pulls name/value pairs out of a returned popup so a test can post the form back with a
 * field added, as a browser would.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using LocalSound.Stubs;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Tests;

public class MusicBrainzTests
{
    // Releases of the stand-in's Data/musicbrainz.json.
    private const string NorthernLights2001 = "4a6d231c-0d01-5f31-98ad-ac66a4071609";
    private const string NorthernLights2005 = "ab3c8aad-ea6f-5ca8-a451-f9465e68db31";
    private const string PaperBoats = "e3989705-e868-5261-a5e6-cea6a4a65a2d";

    /// <summary>
    /// The program pointed at the stand-in (or at url), its automatic cover fetching off, with a
    /// library over Music whose cover file is folder.jpg once Library is called.
    /// </summary>
    private sealed class Run : IDisposable
    {
        private static readonly string[] _names = ["MusicBrainzUrl", "CoverArtArchiveUrl"];
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the real address is read from Urls
        /// after Start.
        /// </summary>
        private readonly WebApplication _stub = StubServer.Build(["--urls", "http://127.0.0.1:0"]);

        public Run(string? url = null)
        {
            _stub.Start();
            // The double underscore maps to LocalSound:… configuration keys, which must be set
            // before AppHost.Start reads configuration. A url argument sends both services
            // elsewhere instead, as the no-answer test does.
            foreach (string name in _names)
                Environment.SetEnvironmentVariable("LocalSound__" + name, url ?? _stub.Urls.Single());
            App = AppHost.Start();
            // Automatic fetching is off, so covers are only fetched when a test asks, until a test
            // turns a setting back on.
            Settings.AutoFetchAlbumCoversByID = Settings.AutoFetchAlbumCoversByTitleAndArtist = false;
        }

        public AppHost App { get; }

        public string Music => Path.Combine(App.ConfigHome, "Music");

        public UserSettings Settings => App.Get<IUserSettingsService>().UserSettings;

        /// <summary>
        /// Includes only *.mp3. The wait ends once the library holds exactly count tracks, the
        /// number the test made.
        /// </summary>
        public ILibraryService Library(int count)
        {
            Post("/library/settings", ("Intent", "create"), ("Button", "save"), ("Folders[0].AbsoluteFolderPath", Music), ("Folders[0].Recursive", "true"),
                ("Folders[0].IncludeExtensionWildCardList", "*.mp3"), ("Folders[0].WatchForNewFiles", "true"), ("Folders[0].AlbumCoverFileName", "folder.jpg"));
            var library = App.Get<ILibraryService>();
            Media.WaitFor(() => library.Library?.Tracks.Count == count);
            return library;
        }

        public string Post(string url, params (string Name, string Value)[] fields)
        {
            HttpResponseMessage answer = App.Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => KeyValuePair.Create(field.Name, field.Value)))).Result;
            string body = answer.Content.ReadAsStringAsync().Result;
            // Any non-success status fails the test with the body in the message.
            Assert.True(answer.IsSuccessStatusCode, $"{url}: {body}");
            return body;
        }

        public void Dispose()
        {
            // The app is disposed before its stub stops. The variables are cleared because they
            // are process-wide and would reach any later host.
            App.Dispose();
            _stub.StopAsync().Wait();
            foreach (string name in _names)
                Environment.SetEnvironmentVariable("LocalSound__" + name, null);
        }
    }

    /// <summary>
    /// Matches only inputs whose name attribute comes before value. Values are HTML-decoded so they
    /// post back as the page meant them.
    /// </summary>
    private static List<(string Name, string Value)> Inputs(string html) =>
        Regex.Matches(html, "<input[^>]*\\bname=\"([^\"]+)\"[^>]*\\bvalue=\"([^\"]*)\"").Select(input => (input.Groups[1].Value, WebUtility.HtmlDecode(input.Groups[2].Value))).ToList();

    [Fact]
    public void ATracksReleaseLookupListsTheReleasesOfItsArtistAndAlbumAndChoosingOneWritesItsTags()
    {
        using var run = new Run();
        // The lowercase title and track 0 differ from the release data, so the checks below show
        // that the chosen release's tags replaced them.
        string file = Media.Make(Path.Combine(run.Music, "a.mp3"), "polar night", "Aurora Skies", "Northern Lights", 0);
        Track track = run.Library(1).Library!.Tracks.Single();
        Assert.Contains($"/musicbrainz/release?album=false&id={track.ID:N}", run.App.GetString($"/edittracks?ids={track.ID:N}"));

        string popup = run.App.GetString($"/musicbrainz/release?album=false&id={track.ID:N}");
        List<(string Name, string Value)> inputs = Inputs(popup);
        // Both releases matching the artist and album are offered, in this order.
        Assert.Equal([NorthernLights2001, NorthernLights2005], Regex.Matches(popup, "name=\"ReleaseId\" value=\"([^\"]+)\"").Select(match => match.Groups[1].Value));
        // Every popup input goes back, with the chosen release added the way a radio choice would
        // add it.
        run.Post("/manualtag", [.. inputs, ("ReleaseId", NorthernLights2001)]);

        using var tags = TagLib.File.Create(file);
        // Title, track, year, genre and album artist now come from the 2001 release, and the
        // in-memory Track object shows the new title as well.
        Assert.Equal(("Polar Night", 1u, 2001u, "Ambient", "Aurora Skies", NorthernLights2001),
            (tags.Tag.Title, tags.Tag.Track, tags.Tag.Year, tags.Tag.FirstGenre, tags.Tag.FirstAlbumArtist, tags.Tag.MusicBrainzReleaseId));
        Assert.Equal("Polar Night", track.Title);
    }

    [Fact]
    public void TheCoverPopupSavesTheFoundCoverThatCoverImageThenServes()
    {
        using var run = new Run();
        Media.Make(Path.Combine(run.Music, "Paper Boats", "1.mp3"), "Harbour", "Mira Vale", "Paper Boats");
        Track track = run.Library(1).Library!.Tracks.Single();
        // No cover exists yet, so the answer is a PNG.
        Assert.Equal("image/png", run.App.Client.GetAsync($"/coverimage?id={track.ID}").Result.Content.Headers.ContentType?.MediaType);

        string url = $"/musicbrainz/cover?album=true&id={track.ID:N}";
        Assert.Contains(url, run.App.GetString($"/edittracks?ids={track.ID:N}"));
        string popup = run.App.GetString(url);
        // The popup embeds the found cover as a base64 data URL and carries the release ID among
        // its inputs.
        Assert.Contains("src=\"data:image/png;base64,", popup);
        Assert.Contains(("ReleaseId", PaperBoats), Inputs(popup));
        run.Post("/musicbrainz/cover", [.. Inputs(popup), ("Button", "save")]);

        string cover = Path.Combine(run.Music, "Paper Boats", "folder.jpg");
        // Saving writes folder.jpg, the cover name from the library settings, into the album
        // folder and records it on the track. /coverimage then serves that file's bytes.
        Assert.Equal("folder.jpg", track.CoverImageFileName);
        HttpResponseMessage served = run.App.Client.GetAsync($"/coverimage?id={track.ID}").Result;
        Assert.Equal("image/jpeg", served.Content.Headers.ContentType?.MediaType);
        Assert.Equal(File.ReadAllBytes(cover), served.Content.ReadAsByteArrayAsync().Result);
    }

    [Fact]
    public void FindMissingCoversReportsFoundNotFoundAndUnclearAlbumsAndWritesTheFoundOnes()
    {
        using var run = new Run();
        Media.Make(Path.Combine(run.Music, "NL", "1.mp3"), "Polar Night", "Aurora Skies", "Northern Lights");
        Media.Make(Path.Combine(run.Music, "GH", "1.mp3"), "Glow", "The Lanterns", "Greatest Hits");
        Media.Make(Path.Combine(run.Music, "QR", "1.mp3"), "Attic", "Ode Collective", "Quiet Rooms");
        // Only this album has an embedded picture, which is why the popup counts three folders
        // without a cover.
        Media.Make(Path.Combine(run.Music, "Own", "1.mp3"), "Mine", "Someone", "Has One", picture: Media.Png());
        run.Library(4);
        Assert.Contains("/musicbrainz/missingcovers", run.App.GetString("/library/mainnav"));
        Assert.Contains("3 album folders show no cover.", run.App.GetString("/musicbrainz/missingcovers"));

        // The job runs in the background, and IsRunning turning false marks its end.
        run.Post("/musicbrainz/missingcovers", ("PopupID", "missingAlbumCovers"), ("Button", "start"));
        Media.WaitFor(() => !run.App.Get<IMissingCoversService>().IsRunning);

        string popup = run.App.GetString("/musicbrainz/missingcovers");
        foreach (var (album, outcome) in new[] { ("Northern Lights", "found"), ("Greatest Hits", "unclear"), ("Quiet Rooms", "notfound") })
        {
            // ReplaceLineEndings lets . cross the lines of a row, while the tempered (?!</tr>)
            // pattern keeps the outcome class within the same table row as the album name.
            Assert.Matches($"<td>{album}</td>(?:(?!</tr>).)*missingCoversForm__outcome--{outcome}\"", popup.ReplaceLineEndings(" "));
        }
        // Only the found album gets a folder.jpg; the unclear and not-found ones get none.
        Assert.Equal(["NL"], Directory.GetFiles(run.Music, "folder.jpg", SearchOption.AllDirectories).Select(cover => Path.GetFileName(Path.GetDirectoryName(cover))));

        // A new album's cover comes by itself once the settings ask for it.
        run.Settings.AutoFetchAlbumCoversByTitleAndArtist = true;
        // The album is made outside and moved in whole, so the watcher sees a complete folder.
        // With the setting on, its cover is fetched by title and artist without any post.
        string made = Media.Make(Path.Combine(run.App.ConfigHome, "new", "1.mp3"), "Harbour", "Mira Vale", "Paper Boats");
        Directory.Move(Path.GetDirectoryName(made)!, Path.Combine(run.Music, "PB"));
        Media.WaitFor(() => File.Exists(Path.Combine(run.Music, "PB", "folder.jpg")));
    }

    [Fact]
    public void AServerThatNeverAnswersGivesAMessageNotAHang()
    {
        // The listener is started but never read from, so requests sent to it get no answer.
        using var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        using var run = new Run("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
        Media.Make(Path.Combine(run.Music, "a.mp3"), "Polar Night", "Aurora Skies", "Northern Lights");
        Track track = run.Library(1).Library!.Tracks.Single();

        var clock = Stopwatch.StartNew();
        string popup = run.App.GetString($"/musicbrainz/release?album=true&id={track.ID:N}");
        Assert.Contains("MusicBrainz could not be reached: 127.0.0.1", popup);
        // The lookup must give up with a message naming the host, after at least 5 and at most 30
        // seconds.
        Assert.InRange(clock.Elapsed.TotalSeconds, 5, 30);
    }
}
