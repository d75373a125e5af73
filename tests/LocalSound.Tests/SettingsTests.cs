/*
 * Tests the settings forms through AppHost: every setting saved and applied, folder watching
 * turned on and off, theme and layout changes, the mini player, the news notice fetched from a
 * StubServer, and the links of the About dialog. SaveSettings posts the whole settings form with
 * fixed values, except for the button, the recent library limit, the regional format and the watch
 * flag. Post returns the body as a string and always sends a form, empty when none is given.
 * Restart checks start a second host on the first one's config home.
 */
using System.Net;
using System.Text.RegularExpressions;
using LocalSound.Stubs;
using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Tests;

public class SettingsTests
{
    private static string Post(AppHost app, string url, Dictionary<string, string>? form = null)
    {
        // form ?? [] sends an empty form rather than no body.
        HttpResponseMessage answer = app.Client.PostAsync(url, new FormUrlEncodedContent(form ?? [])).Result;
        string body = answer.Content.ReadAsStringAsync().Result;
        Assert.True(answer.IsSuccessStatusCode, $"{url}: {(int)answer.StatusCode} {body}");
        return body;
    }

    /// <summary>
    /// Every other field is fixed: a Full sync at startup, no automatic cover fetching, and browser
    /// access allowed.
    /// </summary>
    private static string SaveSettings(AppHost app, string button, string limit, string regionalFormat = "Automatic", bool watch = true) =>
        Post(app, "/settings", new()
        {
            ["Button"] = button,
            ["LibrarySyncModeAtStartup"] = ((int)LibrarySyncMode.Full).ToString(),
            ["RecentLibraryLimit"] = limit,
            ["RegionalFormat"] = regionalFormat,
            ["WatchMediaFolders"] = watch ? "true" : "false",
            ["AutoFetchAlbumCoversByID"] = "false",
            ["AllowBrowserAccess"] = "true",
        });

    private static bool PendingNotice(AppHost app) => app.Get<IStatusService>().GetStatusViewModel().PendingNotice;

    [Fact]
    public void EachSettingIsKeptAfterARestartAndActs()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            // Before the German format is set, the calendar shows no German day abbreviation.
            Assert.DoesNotContain("abbr=\"Montag\"", app.GetString("/calendar"));
            // A limit of 0 is refused: the form comes back with its errors, and the regional
            // format posted with it is not saved either.
            string refused = SaveSettings(app, "save", "0", "de-DE");
            Assert.Contains("settingsForm__error", refused);
            Assert.Contains("input--invalid", refused);
            Assert.Null(app.Get<IUserSettingsService>().UserSettings.RegionalFormat);

            // A valid saveAndClose answers with JSON rather than the form's HTML.
            Assert.StartsWith("{", SaveSettings(app, "saveAndClose", "3", "de-DE"));
            Assert.Contains("abbr=\"Montag\"", app.GetString("/calendar"));
            Assert.Contains($"value=\"{app.BaseUrl}/\"", app.GetString("/settings"));
            // A separate client with its own cookie jar still gets the pages while
            // AllowBrowserAccess is posted as true.
            using var browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(app.BaseUrl) };
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/").Result.StatusCode);
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/settings").Result.StatusCode);
        }

        using (var again = AppHost.Start(configHome))
        {
            UserSettings settings = again.Get<IUserSettingsService>().UserSettings;
            // Six saved settings are compared in a single tuple; ShowNews is expected false and
            // was not posted.
            Assert.Equal((LibrarySyncMode.Full, 3, false, true, false, true), (settings.LibrarySyncModeAtStartup, settings.RecentLibraryLimit,
                settings.AutoFetchAlbumCoversByID, settings.AllowBrowserAccess, settings.ShowNews, settings.WatchMediaFolders));
            string popup = again.GetString("/settings");
            Assert.Contains("value=\"3\"", popup);
            Assert.Contains("value=\"de-DE\" selected", popup);
            Assert.Contains("settingsForm__loopbackAddress", popup);
            Assert.Contains("abbr=\"Montag\"", again.GetString("/calendar"));
            using var browser = new HttpClient { BaseAddress = new Uri(again.BaseUrl) };
            Assert.Equal(HttpStatusCode.OK, browser.GetAsync("/").Result.StatusCode);
        }
    }

    [Fact]
    public void WatchingOffStopsAddingNewFiles()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        Media.Make(Path.Combine(music, "one.mp3"), "One");
        Post(app, "/library/settings", new()
        {
            ["Intent"] = "create",
            ["Button"] = "save",
            ["Folders[0].AbsoluteFolderPath"] = music,
            ["Folders[0].Recursive"] = "true",
            ["Folders[0].IncludeExtensionWildCardList"] = "*.mp3",
            ["Folders[0].WatchForNewFiles"] = "true",
        });
        var library = app.Get<ILibraryService>();
        Media.WaitFor(() => library.Library?.Tracks.Count == 1);

        // With watching off, a new file is not added within three debounce periods.
        SaveSettings(app, "saveAndClose", "10", watch: false);
        // The file is made outside the music folder and then copied in, so the folder only ever
        // sees a complete file appear.
        Media.Make(Path.Combine(app.ConfigHome, "two.mp3"), "Two");
        File.Copy(Path.Combine(app.ConfigHome, "two.mp3"), Path.Combine(music, "two.mp3"));
        Thread.Sleep(MediaFolderWatcher.DebounceMilliseconds * 3);
        Assert.Single(library.Library!.Tracks);

        // Turning watching back on picks up a file copied after that point.
        SaveSettings(app, "saveAndClose", "10", watch: true);
        File.Copy(Path.Combine(app.ConfigHome, "two.mp3"), Path.Combine(music, "three.mp3"));
        Media.WaitFor(() => library.Library!.Tracks.Any(track => track.FileName == "three.mp3"));
    }

    [Fact]
    public void SwitchingTheThemeChangesThePageCss()
    {
        // GTK_THEME sets the system's dark preference for the hosts in this test and is cleared in
        // finally.
        Environment.SetEnvironmentVariable("GTK_THEME", "Adwaita:dark");
        try
        {
            string configHome;
            using (var app = AppHost.Start())
            {
                configHome = app.ConfigHome;
                // Choosing a theme answers with area 0 to refresh, and the page links only that
                // theme's CSS.
                Assert.Contains("\"areasToRefresh\":[0]", Post(app, "/settings/theme?code=light"));
                Assert.Contains("/css/themes/light.css", app.GetString("/"));
                Assert.DoesNotContain("/css/themes/dark.css", app.GetString("/"));

                // Following the system again: its dark preference wins over the chosen light.
                Post(app, "/settings/followsystemtheme?value=true");
                Assert.Contains("/css/themes/dark.css", app.GetString("/"));
                // A theme chosen after following the system is what the next start shows.
                Post(app, "/settings/theme?code=eighties");
            }

            using var again = AppHost.Start(configHome);
            Assert.Contains("/css/themes/eighties.css", again.GetString("/"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GTK_THEME", null);
        }
    }

    [Fact]
    public void TheMainNavAndThePlayerMove()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            // A fresh config home has the main nav on the left and the player on top.
            Assert.Contains("mainNav--left player--top", app.GetString("/"));
            Assert.Contains("\"areasToRefresh\":[0]", Post(app, "/settings/movemainnav?value=Top"));
            Post(app, "/settings/moveplayer?value=Bottom");
            Assert.Contains("mainNav--top player--bottom", app.GetString("/"));
        }

        using var again = AppHost.Start(configHome);
        Assert.Contains("mainNav--top player--bottom", again.GetString("/"));
        // After the restart, the main nav settings page marks the current choice as selected.
        Assert.Contains("mainNavSubItem--selected", again.GetString("/settings/mainnav"));
    }

    [Fact]
    public void TheMiniPlayerShowsThePlayerAloneAndEndMiniReturns()
    {
        using var app = AppHost.Start();
        Assert.Contains("/settings/miniplayer", app.GetString("/settings/mainnav"));
        // The mini player leaves the Player area alone on the page and adds an endMini button to
        // the bar.
        Assert.Contains("\"areasToRefresh\":[0]", Post(app, "/settings/miniplayer"));
        string page = app.GetString("/");
        Assert.Contains("miniPlayer\"", page);
        Assert.Contains("data-area=\"Player\"", page);
        Assert.DoesNotContain("data-area=\"MainNav\"", page);
        Assert.DoesNotContain("data-area=\"Sources\"", page);
        Assert.DoesNotContain("data-area=\"Content\"", page);
        Assert.Contains("value=\"endMini\"", app.GetString("/player"));

        // Unpinning is saved straight into the user settings.
        Post(app, "/player/pin?value=false");
        Assert.False(app.Get<IUserSettingsService>().UserSettings.MiniPlayerPinned);
        // Ending the mini player brings back the other areas and removes the endMini button.
        Assert.Contains("\"areasToRefresh\":[0]", Post(app, "/player/endmini"));
        page = app.GetString("/");
        Assert.Contains("data-area=\"MainNav\"", page);
        Assert.Contains("data-area=\"Content\"", page);
        Assert.DoesNotContain("value=\"endMini\"", app.GetString("/player"));
    }

    [Fact]
    public void ANewsNoticeFromTheStandInShowsOnceAndHideNewsStopsIt()
    {
        // The server runs on a free port, and LocalSound__NewsUrl points the notice fetch at its
        // news path before any host starts.
        using var stub = StubServer.Build(["--urls", "http://127.0.0.1:0"]);
        stub.Start();
        Environment.SetEnvironmentVariable("LocalSound__NewsUrl", stub.Urls.Single() + "/localsound/news");
        try
        {
            // Waits for the Checking task, so the notice state is settled before the test reads
            // it.
            AppHost StartChecked(string? configHome = null)
            {
                var app = AppHost.Start(configHome);
                app.Get<NoticeService>().Checking.Wait();
                return app;
            }

            string configHome;
            using (var app = StartChecked())
            {
                configHome = app.ConfigHome;
                Assert.True(PendingNotice(app));
                // Reading the notice marks it seen: it is no longer pending, and a second GET
                // answers 204 No Content.
                string notice = app.GetString("/notice");
                Assert.Contains("<strong>Welcome to LocalSound!</strong>", notice);
                Assert.Contains("value=\"https://www.lorsalio.example/localsound/releases\">release history</button>", notice);
                Assert.DoesNotContain("shop.example.com", notice);
                Assert.Contains("name=\"HideNews\"", notice);
                Assert.False(PendingNotice(app));
                Assert.Equal(HttpStatusCode.NoContent, app.Client.GetAsync("/notice").Result.StatusCode);
            }

            string settingsFile;
            using (var again = StartChecked(configHome))
            {
                // At the next start the same notice is already seen and is not pending.
                Assert.False(PendingNotice(again));
                // Closing with HideNews set saves that choice in settings.json.
                Post(again, "/notice", new() { ["HideNews"] = "true", ["Button"] = "close" });
                settingsFile = Path.Combine(configHome, "LocalSound", "settings.json");
            }

            // The same settings without the seen notice: hidden news is not fetched.
            string hidden = Directory.CreateTempSubdirectory("localsound-test-").FullName;
            Directory.CreateDirectory(Path.Combine(hidden, "LocalSound"));
            File.Copy(settingsFile, Path.Combine(hidden, "LocalSound", "settings.json"));
            using (var app = StartChecked(hidden))
            {
                Assert.False(PendingNotice(app));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("LocalSound__NewsUrl", null);
        }
    }

    [Fact]
    public void TheAboutDialogListsTheCreditsAndItsLinksPassFindWebsite()
    {
        using var app = AppHost.Start();
        string about = app.GetString("/about");
        foreach (AboutCredit credit in AboutViewModel.Dependencies)
        {
            Assert.Contains($"value=\"{credit.Url}\">{WebUtility.HtmlEncode(credit.Name)}</button>", about);
        }
        var links = Regex.Matches(about, "name=\"url\" value=\"([^\"]+)\"").Select(match => match.Groups[1].Value)
            .Concat(Regex.Matches(app.GetString("/about/mainnav"), "href=\"/about/website\\?url=([^\"]+)\"").Select(match => Uri.UnescapeDataString(match.Groups[1].Value)))
            .ToList();
        // One link for each dependency plus eight more from the dialog and the About main nav.
        Assert.Equal(AboutViewModel.Dependencies.Length + 8, links.Count);
        // Every link shown must be accepted by FindWebsite, the check the website endpoint
        // applies.
        Assert.All(links, link => Assert.NotNull(AboutViewModel.FindWebsite(link)));

        // A host that only begins with the site's name is refused with BadRequest.
        HttpResponseMessage refused = app.Client.PostAsync("/about/website", new FormUrlEncodedContent(new Dictionary<string, string> { ["url"] = "https://www.lorsalio.example.evil.test/support" })).Result;
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
    }
}
