/*
 * Tests the Computer branch of the sources view, USB imports into a library, the disc folder and
 * the disc id. Each test runs its own AppHost on a fresh user folder. Source writes three tagged
 * tracks in three formats. Library creates a library with organizing on over a target folder.
 * StartImport posts the import form. Imports run in the background, so the tests poll IsRunning
 * before reading files and counts. The disc test sets CdDriveStandInFolder only for its own host
 * and clears it afterwards.
 */
using System.Net;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UsbImport;

namespace LorsaLio.LocalSound.Tests;

public class ComputerTests
{
    /// <summary>
    /// Places a file by artist, album, two-digit track number and title. For example, One by Alpha
    /// on First, track 1, goes to Alpha/First/01 One.mp3.
    /// </summary>
    private const string Pattern = "{Artist}/{Album}/{NbrOnAlbum} {Title}";

    /// <summary>
    /// Escapes slashes too, as the query strings need, so / becomes %2F.
    /// </summary>
    private static string Escaped(string path) => Uri.EscapeDataString(path);

    /// <summary>
    /// Three tracks of mixed formats in a folder.
    /// </summary>
    private static string Source(AppHost app)
    {
        string source = Path.Combine(app.ConfigHome, "Stick", "Music");
        Media.Make(Path.Combine(source, "a.mp3"), "One", "Alpha", "First");
        // Only b.flac gets track 2. The others default to 1, as the expected names 01 One, 02 Two
        // and 01 Three show.
        Media.Make(Path.Combine(source, "b.flac"), "Two", "Alpha", "First", 2);
        Media.Make(Path.Combine(source, "c.wav"), "Three", "Beta", "Second");
        return source;
    }

    private static ILibraryService Library(AppHost app, string folder, string pattern)
    {
        Directory.CreateDirectory(folder);
        var library = app.Get<ILibraryService>();
        // Each call replaces the app's library with one over this single folder, saved in the user
        // folder. With organizing on, files whose tags fill the pattern can be moved to its paths.
        library.CreateNew(Path.Combine(app.ConfigHome, "test.library.json"),
            [new TracksSourceFolder { AbsoluteFolderPath = folder, IncludeExtensionWildCardList = "*.mp3, *.flac, *.wav", FilePathSavePattern = pattern, OrganizeWhenTrackDataAvailable = true }]);
        return library;
    }

    /// <summary>
    /// A new ImportKey is generated on every call, so a repeated import is posted as a separate
    /// run.
    /// </summary>
    private static HttpResponseMessage StartImport(AppHost app, string source, string libraryFolder, string pattern) =>
        app.Client.PostAsync("/usbimport/start", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["ImportKey"] = Guid.NewGuid().ToString("N"),
            ["SourcePath"] = source,
            ["LibraryFolder"] = libraryFolder,
            ["FilePathSavePattern"] = pattern,
            ["Recursive"] = "true",
        })).Result;

    [Fact]
    public void TheDevicesTreeListsFoldersAndMountsAndAFolderPlaysAsATable()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "My Music");
        Media.Make(Path.Combine(music, "Album", "a.mp3"), "One", "Alpha", "First");
        Media.Make(Path.Combine(music, "Album", "b.flac"), "Two", "Alpha", "First", 2);
        // AppHost points XDG_CONFIG_HOME at the user folder, so this user-dirs.dirs names My Music
        // as the music folder that the top list shows.
        File.WriteAllText(Path.Combine(app.ConfigHome, "user-dirs.dirs"), $"XDG_MUSIC_DIR=\"{music}\"\n");

        string top = app.GetString("/sources/computerfolders?path=");
        Assert.Contains($"data-path=\"{music}\"", top);
        // The root folder is listed as well, with its path escaped as %2F in the link.
        Assert.Contains("<a href=\"/sources/computer?path=%2F\" data-path=\"/\"", top);
        string folders = app.GetString("/sources/computerfolders?path=" + Escaped(music));
        Assert.Contains($"data-path=\"{Path.Combine(music, "Album")}\"", folders);

        string table = app.GetString("/sources/computer?path=" + Escaped(Path.Combine(music, "Album")));
        Assert.Contains("One", table);
        Assert.Contains("Two", table);
        // Once a folder table has loaded, the sources page marks an entry as current.
        Assert.Contains("data-current=\"true\"", app.GetString("/sources"));

        // index=1 plays the second row of the table, which the assertion expects to be Two.
        HttpResponseMessage play = app.Client.PostAsync("/sources/play?index=1", null).Result;
        Assert.Equal(HttpStatusCode.OK, play.StatusCode);
        Assert.Equal("Two", app.Get<ILibraryService>().CurrentPlayQueueTrack?.Title);
    }

    [Fact]
    public void AddToLibraryOpensTheLibraryPopupWithTheFolder()
    {
        using var app = AppHost.Start();
        string folder = Path.Combine(app.ConfigHome, "New music");
        Directory.CreateDirectory(folder);

        string nav = app.GetString("/sources/computercontextnav?path=" + Escaped(folder));
        string url = $"/library/settings?addFolder={Escaped(folder)}";
        // While no library holds the folder, its context menu links to the library settings popup
        // with addFolder set, and that popup shows the folder as a value.
        Assert.Contains($"data-href=\"{url}\"", nav);
        Assert.Contains($"value=\"{folder}\"", app.GetString(url));

        Library(app, folder, Pattern);
        // Once a library covers the folder, the add link is gone.
        Assert.DoesNotContain("addFolder", app.GetString("/sources/computercontextnav?path=" + Escaped(folder)));
    }

    [Fact]
    public void AnImportCopiesByThePatternCountsFormatsAndSkipsWhatIsThere()
    {
        using var app = AppHost.Start();
        string source = Source(app), target = Path.Combine(app.ConfigHome, "Library");
        // The import's own pattern, not the folder's, places the copies.
        ILibraryService library = Library(app, target, "{Title}");
        var import = app.Get<IUsbImportService>();

        string popup = app.GetString($"/usbimport?path={Escaped(source)}&popupId=usbImport");
        // The popup counts the three files and tags each format found.
        Assert.Contains("data-files=\"3\"", popup);
        foreach (string format in new[] { "MP3", "FLAC", "WAV" })
            Assert.Contains($"data-format=\"{format}\"", popup);

        Assert.Equal(HttpStatusCode.OK, StartImport(app, source, target, Pattern).StatusCode);
        Media.WaitFor(() => !import.IsRunning);
        Assert.True(File.Exists(Path.Combine(target, "Alpha", "First", "01 One.mp3")));
        Assert.True(File.Exists(Path.Combine(target, "Alpha", "First", "02 Two.flac")));
        Assert.True(File.Exists(Path.Combine(target, "Beta", "Second", "01 Three.wav")));
        // On the first run, each format has one file, imported and none skipped.
        Assert.All(import.GetStatus().Formats, format => Assert.Equal((1, 1, 0), (format.Files, format.Imported, format.Skipped)));
        Assert.Equal(3, library.Library!.Tracks.Count);
        // The target folder of the last import is remembered in the user settings.
        Assert.Equal(target, app.Get<Features.UserSettings.IUserSettingsService>().UserSettings.UsbImportLibraryFolder);

        // A second import of the same source finds every copy in place. It skips all three and
        // adds no duplicate tracks.
        Assert.Equal(HttpStatusCode.OK, StartImport(app, source, target, Pattern).StatusCode);
        Media.WaitFor(() => !import.IsRunning);
        Assert.All(import.GetStatus().Formats, format => Assert.Equal((1, 0, 1), (format.Files, format.Imported, format.Skipped)));
        Assert.Equal(3, library.Library!.Tracks.Count);
    }

    [Fact]
    public void ALibraryFolderWithABadPatternShowsItsError()
    {
        using var app = AppHost.Start();
        string source = Source(app), target = Path.Combine(app.ConfigHome, "Library");
        // {Nope} is no known placeholder. The popup reports it, and starting an import with it is
        // refused with 400 and a message naming it.
        Library(app, target, "{Artist}/{Nope}");

        string popup = app.GetString($"/usbimport?path={Escaped(source)}&popupId=usbImport");
        Assert.Contains("{Nope} is not a known placeholder.", popup);
        HttpResponseMessage start = StartImport(app, source, target, "{Artist}/{Nope}");
        Assert.Equal(HttpStatusCode.BadRequest, start.StatusCode);
        Assert.Contains("{Nope}", start.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ACdStandInDiscIsListedAndItsTracksShown()
    {
        string drive = Directory.CreateTempSubdirectory("localsound-cd-").FullName;
        foreach ((string name, double seconds) in new[] { ("01.wav", 2.0), ("02.wav", 3.0), ("03.wav", 1.0) })
        {
            Directory.CreateDirectory(Path.Combine(drive, "Disc"));
            Media.WriteWav(Path.Combine(drive, "Disc", name), seconds);
        }
        // The variable is set before the host starts and cleared in finally, so later hosts see no
        // disc.
        Environment.SetEnvironmentVariable("LocalSound__CdDriveStandInFolder", drive);
        try
        {
            using var app = AppHost.Start();
            Assert.Contains($"data-path=\"{drive}\" data-kind=\"optical\"", app.GetString("/sources/computerfolders?path="));
            Assert.Contains($"/cdrip?path={Escaped(drive)}", app.GetString("/sources/computercontextnav?path=" + Escaped(drive)));

            Assert.Contains("trackTable__head--NbrOnAlbum", app.GetString("/sources/computer?path=" + Escaped(drive)));
            // The disc's rows fill in after the table loads, so the test polls until the last
            // default title, Track 3, appears. The 2, 3 and 1 second tracks then show as 0:02,
            // 0:03 and 0:01.
            Media.WaitFor(() => app.GetString("/sources/rows").Contains("Track 3"));
            string rows = app.GetString("/sources/rows");
            Assert.Contains("0:02", rows);
            Assert.Contains("0:03", rows);
            Assert.Contains("0:01", rows);
        }
        finally
        {
            Environment.SetEnvironmentVariable("LocalSound__CdDriveStandInFolder", null);
        }
    }

    [Fact]
    public void TheDiscIdIsMusicBrainzs()
    {
        // The example of MusicBrainz's disc id documentation.
        var toc = new CdToc(1, [150, 15363, 32314, 46592, 63414, 80489], 95462);
        // The id is computed by CdToc alone, with no lookup server involved.
        Assert.Equal("49HHV7Eb8UKF3aQiNmu1GR8vKTY-", toc.MusicBrainzDiscId);
    }
}
