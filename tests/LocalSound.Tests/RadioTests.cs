/*
 * Tests the Internet radio page through AppHost: the shipped station list, directory search with
 * paging, adding stations, filters and sorts, playback and an unreachable stream. Tests that use
 * the directory first start a StubServer on a free port and point LocalSound__RadioBrowserUrl at
 * it, before the AppHost reads its configuration. Post and Titles come from ViewsTests through the
 * static using. Names pulls the Name cells of one table out of the page HTML.
 */
using System.Text.RegularExpressions;
using LocalSound.Stubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using static LorsaLio.LocalSound.Tests.ViewsTests;

namespace LorsaLio.LocalSound.Tests;

public class RadioTests
{
    /// <summary>
    /// Station IDs as the directory answers them, posted to the add and play endpoints for
    /// directory stations.
    /// </summary>
    private const string JazzUuid = "5a7c0e00-0001-4c1a-9d5e-000000000001";
    private const string HarbourUuid = "5a7c0e00-0002-4c1a-9d5e-000000000002";
    private const string OfflineUuid = "5a7c0e00-0007-4c1a-9d5e-000000000007";

    /// <summary>
    /// The directory stand-in on a free port, which the program asks while it runs.
    /// </summary>
    private sealed class DirectoryStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Url reads the bound address once the server
        /// has started.
        /// </summary>
        public WebApplication Server { get; } = StubServer.Build(["--urls", "http://127.0.0.1:0"]);

        public DirectoryStandIn()
        {
            Server.Start();
            // The variable is set only after Start, because Url is known only then. It must be set
            // before AppHost.Start, which is why each test creates this object first. The double
            // underscore maps to the configuration key LocalSound:RadioBrowserUrl.
            Environment.SetEnvironmentVariable("LocalSound__RadioBrowserUrl", Url);
        }

        public string Url => Server.Urls.Single();

        public void Dispose()
        {
            // The variable is cleared before the server stops, so hosts started later in the
            // process do not ask a closed server.
            Environment.SetEnvironmentVariable("LocalSound__RadioBrowserUrl", null);
            Server.StopAsync().Wait();
        }
    }

    private static string Page(AppHost app) => app.GetString("/sources/internetradio");

    private static List<string> Names(string page, string table)
    {
        // The page is cut from the table's class marker to its first closing table tag, so the
        // Name cells of the other table are not counted.
        string rows = page[page.IndexOf("radioTable--" + table)..];
        // Group 1 is the cell text as it stands in the HTML, still encoded.
        return Regex.Matches(rows[..rows.IndexOf("</table>")], "trackTable__cell--Name\">([^<]*)</td>").Select(match => match.Groups[1].Value).ToList();
    }

    private static IPlayerService Player(AppHost app) => app.Get<IPlayerService>();

    [Fact]
    public void ThePageListsTheShippedStationsAndIsTheViewAtTheNextStart()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            // The shipped stations appear in the "mine" table in this order on a fresh config
            // home.
            Assert.Equal(["SomaFM Groove Salad", "SomaFM Drone Zone", "Radio Paradise", "KEXP", "FIP"], Names(Page(app), "mine"));
        }
        using var again = AppHost.Start(configHome);
        // At the next start the main page loads the radio source, because it was the last view
        // shown.
        Assert.Contains("data-url=\"/sources/internetradio\"", again.GetString("/"));
    }

    [Fact]
    public void ASearchFindsStationsByNameWithMorePages()
    {
        using var directory = new DirectoryStandIn();
        using var app = AppHost.Start();
        Post(app, "/sources/radiosearch", ("Search", "radio"));
        string page = Page(app);
        // The first page of results holds DirectoryPageSize rows, while the count line reports all
        // 24 matches.
        Assert.Equal(Features.Radio.RadioService.DirectoryPageSize, Names(page, "directory").Count);
        Assert.Equal("Lorsalio Jazz Radio", Names(page, "directory")[0]);
        Assert.Contains("24 MP3 stations", page);
        // Asking for more appends the next page; with all 24 shown, the link for more is gone.
        Post(app, "/sources/radiomore");
        page = Page(app);
        Assert.Equal(24, Names(page, "directory").Count);
        Assert.DoesNotContain("/sources/radiomore", page);

        // Search matches names regardless of case.
        Post(app, "/sources/radiosearch", ("Search", "HARBOUR"));
        Assert.Equal(["Harbour Lights Radio"], Names(Page(app), "directory"));
        Post(app, "/sources/radiosearch", ("Search", "no such station"));
        Assert.Contains("No station has this in its name.", Page(app));
    }

    [Fact]
    public void StationsAddedFromTheDirectoryAndByAddressAreKeptAfterARestart()
    {
        using var directory = new DirectoryStandIn();
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            Post(app, "/sources/radiosearch", ("Search", "harbour"));
            Post(app, $"/sources/radioaddfromdirectory?uuid={HarbourUuid}");
            // A station added by its address on the server's stream path, saved with saveAndClose.
            Post(app, "/sources/radioadd", ("Name", "Night stream"), ("Url", directory.Url + "/radio/stream/night-owl-radio"), ("Button", "saveAndClose"));
            Assert.Contains("radioTable__saved", Page(app));
        }
        using var again = AppHost.Start(configHome);
        // Added stations follow the shipped ones in the order they were added.
        Assert.Equal(["SomaFM Groove Salad", "SomaFM Drone Zone", "Radio Paradise", "KEXP", "FIP", "Harbour Lights Radio", "Night stream"], Names(Page(again), "mine"));
    }

    [Fact]
    public void ABadAddressShowsItsError()
    {
        using var app = AppHost.Start();
        // An address with spaces is refused: the popup comes back with the error and the typed
        // value kept, and no station is added.
        string popup = Post(app, "/sources/radioadd", ("Name", "Broken"), ("Url", "radio at home"), ("Button", "saveAndClose"));
        // The apostrophe in the message is HTML-encoded as &#x27;.
        Assert.Contains("Enter the stream&#x27;s address", popup);
        Assert.Contains("name=\"Url\" value=\"radio at home\"", popup);
        Assert.DoesNotContain("Broken", Page(app));
    }

    [Fact]
    public void AFilterAndASortNarrowAndOrderTheTable()
    {
        using var app = AppHost.Start();
        // The Tags filter "ambient" leaves two stations; sorting by Name twice flips the order.
        Post(app, "/sources/radiofilter", ("Table", "mine"), ("Column", "Tags"), ("Text", "ambient"), ("Button", "apply"));
        Post(app, "/sources/radiosort?table=mine&column=Name");
        Assert.Equal(["SomaFM Drone Zone", "SomaFM Groove Salad"], Names(Page(app), "mine"));
        Post(app, "/sources/radiosort?table=mine&column=Name");
        Assert.Equal(["SomaFM Groove Salad", "SomaFM Drone Zone"], Names(Page(app), "mine"));

        // Clearing the Tags filter first lets the Bitrate filter apply to the whole list.
        Post(app, "/sources/radiofilter", ("Table", "mine"), ("Column", "Tags"), ("Button", "clear"));
        // A non-numeric From value is refused and the input is marked invalid; with 150 it leaves
        // one station.
        Assert.Contains("input--invalid", Post(app, "/sources/radiofilter", ("Table", "mine"), ("Column", "Bitrate"), ("From", "fast"), ("Button", "apply")));
        Post(app, "/sources/radiofilter", ("Table", "mine"), ("Column", "Bitrate"), ("From", "150"), ("Button", "apply"));
        Assert.Equal(["Radio Paradise"], Names(Page(app), "mine"));
    }

    [Fact]
    public void PlayingAStationPutsThePlayerInRadioModeWithItsNameAndNowPlayingTitle()
    {
        using var directory = new DirectoryStandIn();
        using var app = AppHost.Start();
        Post(app, "/sources/radiosearch", ("Search", "jazz"));
        Post(app, $"/sources/radioplay/directory?id={JazzUuid}");
        // Waits for playback, the now-playing title read from the stream, and a non-empty
        // background style.
        Media.WaitFor(() => Player(app).IsPlaying && Player(app).RadioNowPlaying == "Ella Stone - Autumn in Lisbon" && Player(app).RadioBackground.Style.Length > 0);
        string bar = app.GetString("/player");
        Assert.Contains("isRadio", bar);
        Assert.Contains(">Lorsalio Jazz Radio</a>", bar);
        Assert.Contains(">Ella Stone - Autumn in Lisbon</a>", bar);
        // The website endpoint answers BadRequest for a URL that does not belong to the station.
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, app.Client.PostAsync("/sources/radiowebsite?url=https%3A%2F%2Felsewhere.example%2F", null).Result.StatusCode);

        // A station behind an M3U playlist, added by its address, takes over.
        Post(app, "/sources/radioadd", ("Name", "North"), ("Url", directory.Url + "/radio/playlist/radio-nordlicht.m3u"), ("Button", "saveAndClose"));
        // With five shipped stations at rows 0..4, the new one is row 5; its ID comes from that
        // row's data-trackid.
        string id = Regex.Match(Page(app), "data-trackid=\"(\\w+)\" data-index=\"5\"").Groups[1].Value;
        Post(app, $"/sources/radioplay/mine?id={id}");
        Media.WaitFor(() => Player(app).IsPlaying && Player(app).RadioNowPlaying == "Radio Nordlicht - Live");
        Assert.Equal("North", Player(app).RadioCaption);
        // The sound page of the main nav builds a search link from the now-playing title, encoded
        // with %20 for spaces.
        Assert.Contains("search_query=Radio%20Nordlicht%20-%20Live", app.GetString("/player/mainnavsound"));
    }

    [Fact]
    public void AStreamThatCannotBeOpenedShowsItsMessage()
    {
        using var directory = new DirectoryStandIn();
        using var app = AppHost.Start();
        Post(app, "/sources/radiosearch", ("Search", "offline"));
        Post(app, $"/sources/radioplay/directory?id={OfflineUuid}");
        // The status caption names the station as unreachable, and the player does not stay in
        // radio mode.
        Media.WaitFor(() => app.Get<IStatusService>().GetStatusViewModel().Status.Caption.Contains("Radio Offline Test can't be reached"));
        Assert.False(Player(app).IsRadio);
    }
}
