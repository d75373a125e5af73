/*
 * Drives the library feature through the app's HTTP endpoints and its ILibraryService. Each test
 * starts an AppHost, writes tagged audio with Media and posts the settings form from CreateForm.
 * It then polls with Media.WaitFor, because the tracks are read in the background after the post
 * returns. Tests that check persistence keep the ConfigHome of the first host and start a second
 * host on it once the first is disposed. The cover, error-page and concurrency tests read the
 * answers of /coverimage, /library/settings and the views directly.
 */
using System.Net;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Tests;

public class LibraryTests
{
    /// <summary>
    /// Field names follow the indexed-collection form binding, so this posts one library folder at
    /// index 0. The pattern is blank by default; ThePopupShowsTheErrorsOfAFolderAndAPattern passes
    /// one with a {Band} placeholder, which the page then flags.
    /// </summary>
    private static FormUrlEncodedContent CreateForm(string folder, string pattern = "") => new(new Dictionary<string, string>
    {
        ["Intent"] = "create",
        ["Button"] = "save",
        ["Folders[0].AbsoluteFolderPath"] = folder,
        ["Folders[0].Recursive"] = "true",
        ["Folders[0].IncludeExtensionWildCardList"] = "*.mp3, *.flac, *.wav",
        ["Folders[0].WatchForNewFiles"] = "true",
        ["Folders[0].FilePathSavePattern"] = pattern,
        ["Folders[0].AlbumCoverFileName"] = "folder.jpg",
    });

    /// <summary>
    /// Three tracks in two subfolders. one.mp3 and two.flac share album First by Alpha; Two is
    /// track 2 and the others are track 1. three.wav is alone in B. Every wait for a count of 3
    /// depends on this layout.
    /// </summary>
    private static string MusicFolder(AppHost app)
    {
        string music = Path.Combine(app.ConfigHome, "Music");
        Media.Make(Path.Combine(music, "A", "one.mp3"), "One", "Alpha", "First");
        Media.Make(Path.Combine(music, "A", "two.flac"), "Two", "Alpha", "First", 2);
        Media.Make(Path.Combine(music, "B", "three.wav"), "Three", "Beta", "Second");
        return music;
    }

    private static ILibraryService CreateLibrary(AppHost app, string music)
    {
        // A saved library answers JSON, while the error test shows a rejected form comes back as
        // an HTML page. This content type therefore shows the form was accepted.
        HttpResponseMessage answer = app.Client.PostAsync("/library/settings", CreateForm(music)).Result;
        Assert.Equal("application/json; charset=utf-8", answer.Content.Headers.ContentType?.ToString());
        var library = app.Get<ILibraryService>();
        // The post returns before the scan ends, so the count is polled; it reaches 3 only once
        // every file from MusicFolder has been read.
        Media.WaitFor(() => library.Library?.Tracks.Count == 3);
        return library;
    }

    [Fact]
    public void ANewLibraryListsItsTracksAndReopensAtTheNextStart()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            ILibraryService library = CreateLibrary(app, MusicFolder(app));
            // Performers comes from the artist tag that Media.Make writes and NbrOnAlbum from its
            // track number 2. The length comes from the default one-second WAV, hence the 0.5
            // lower bound.
            Track two = library.Library!.Tracks.Single(track => track.Title == "Two");
            Assert.Equal(["Alpha"], two.Performers);
            Assert.Equal(2, two.NbrOnAlbum);
            Assert.True(two.LengthSeconds > 0.5);
            // The status caption is polled until it mentions the track count of 3.
            Media.WaitFor(() => JsonDocument.Parse(app.GetString("/status/events")).RootElement
                .GetProperty("status").GetProperty("caption").GetString()!.Contains('3'));
            Assert.Contains(library.CurrentPath!, app.GetString("/library/mainnav"));
        }

        // A new host on the same ConfigHome. The count is checked without waiting, so the saved
        // library must already be loaded when Start returns.
        using (var again = AppHost.Start(configHome))
        {
            Assert.Equal(3, again.Get<ILibraryService>().Library?.Tracks.Count);
        }
    }

    [Fact]
    public void WatchedFoldersAddNewFilesAndADeltaSyncDropsDeletedOnes()
    {
        string configHome, music;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            music = MusicFolder(app);
            ILibraryService library = CreateLibrary(app, music);
            // The new file is made outside the watched folder and copied in whole. The watcher
            // then sees one finished file rather than the WAV, encoding and tag writes that Make
            // performs.
            Media.Make(Path.Combine(app.ConfigHome, "new.mp3"), "Four");
            File.Copy(Path.Combine(app.ConfigHome, "new.mp3"), Path.Combine(music, "B", "four.mp3"));
            Media.WaitFor(() => library.Library!.Tracks.Any(track => track.Title == "Four"));
        }

        // Deleted while no host runs, so only the sync at the next start can notice. The wait goes
        // from the four stored tracks down to three.
        File.Delete(Path.Combine(music, "A", "one.mp3"));
        using (var again = AppHost.Start(configHome))
        {
            Media.WaitFor(() => again.Get<ILibraryService>().Library!.Tracks.Count == 3);
            Assert.DoesNotContain(again.Get<ILibraryService>().Library!.Tracks, track => track.Title == "One");
        }
    }

    [Fact]
    public void ACoverFilePutInAfterTheTracksWereReadIsServedAfterARestart()
    {
        string configHome, music;
        Guid id;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            music = MusicFolder(app);
            id = CreateLibrary(app, music).Library!.Tracks.Single(track => track.Title == "One").ID;
        }

        // The cover file appears after the tracks were stored and while no host runs. The
        // restarted host must find it by itself, which is polled through the served content type.
        File.WriteAllBytes(Path.Combine(music, "A", "folder.jpg"), [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3]);
        using var again = AppHost.Start(configHome);
        Media.WaitFor(() => again.Client.GetAsync($"/coverimage?id={id}").Result.Content.Headers.ContentType?.MediaType == "image/jpeg");
    }

    [Fact]
    public void TheViewsAnswerWhileASyncAddsTracks()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        string one = Media.Make(Path.Combine(music, "one.mp3"), "One");
        // One tagged file plus 3000 copies gives 3001 tracks, so the scan is still running while
        // the views are requested.
        for (int index = 0; index < 3000; index++)
            File.Copy(one, Path.Combine(music, $"{index}.mp3"));
        app.Client.PostAsync("/library/settings", CreateForm(music)).Result.EnsureSuccessStatusCode();
        var library = app.Get<ILibraryService>();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Eight workers request three views in a loop until the library holds all 3001 tracks or
        // 60 seconds pass. An exception from any request reaches the test through Parallel.For's
        // AggregateException.
        Parallel.For(0, 8, _ =>
        {
            while (library.Library?.Tracks.Count < 3001 && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                app.GetString("/sources/library");
                app.GetString("/sources/genres");
                app.GetString("/playlist/dynamic");
            }
        });
    }

    [Fact]
    public void ThePopupShowsTheErrorsOfAFolderAndAPattern()
    {
        using var app = AppHost.Start();
        string missing = Path.Combine(app.ConfigHome, "nowhere");
        // The folder does not exist, so the form comes back as HTML with a field error. It also
        // carries the localized pathNotFound text, HTML-encoded as the page renders it.
        string page = app.Client.PostAsync("/library/settings", CreateForm(missing)).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("librarySettingsForm__fieldError", page);
        Assert.Contains(WebUtility.HtmlEncode(app.Get<Features.MultiLanguage.IMultiLanguageService>().GetValue("librarySettings/pathNotFound", missing)), page);

        // ConfigHome exists, so only the pattern fails: the page echoes {Band} and marks the input
        // invalid. Since neither post saved anything, no library exists afterwards.
        page = app.Client.PostAsync("/library/settings", CreateForm(app.ConfigHome, "{Artist}/{Band}/{Title}")).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("{Band}", page);
        Assert.Contains("input--invalid", page);
        Assert.False(app.Get<ILibraryService>().HasLibrary);
    }

    [Fact]
    public void CoverImageServesTheFolderCoverOrTheEmbeddedPicture()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        // Three cover sources: a PNG embedded in the MP3 tags, a seven-byte folder.jpg beside the
        // FLAC, and nothing for the WAV.
        byte[] png = Media.Png();
        Media.Make(Path.Combine(music, "Embedded", "a.mp3"), "Embedded", picture: png);
        Media.Make(Path.Combine(music, "Folder", "b.flac"), "Folder");
        File.WriteAllBytes(Path.Combine(music, "Folder", "folder.jpg"), [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3]);
        Media.Make(Path.Combine(music, "None", "c.wav"), "None");
        app.Client.PostAsync("/library/settings", CreateForm(music)).Result.EnsureSuccessStatusCode();
        var library = app.Get<ILibraryService>();
        Media.WaitFor(() => library.Library?.Tracks.Count == 3);
        Guid Id(string title) => library.Library!.Tracks.Single(track => track.Title == title).ID;

        // The embedded picture comes back byte for byte. The folder file keeps its 7 bytes and is
        // served as image/jpeg. A track with neither gets wwwroot/img/empty.png from the output
        // folder.
        Assert.Equal(png, app.Client.GetByteArrayAsync($"/coverimage?id={Id("Embedded")}").Result);
        HttpResponseMessage folderCover = app.Client.GetAsync($"/coverimage?id={Id("Folder")}").Result;
        Assert.Equal("image/jpeg", folderCover.Content.Headers.ContentType?.MediaType);
        Assert.Equal(7, folderCover.Content.ReadAsByteArrayAsync().Result.Length);
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "wwwroot", "img", "empty.png")),
            app.Client.GetByteArrayAsync($"/coverimage?id={Id("None")}").Result);
    }
}
