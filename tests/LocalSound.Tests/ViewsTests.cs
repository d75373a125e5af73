/*
 * Builds a small tagged library through the app's own library settings form and uses it to drive
 * the track views: the rail's views, sorting, filters and search, filter input errors, the column
 * chooser, cards and focused tables, and kept selections. Library, Post and Titles are public
 * statics that other test classes import. Several tests dispose the host and start another on the
 * same config home to check that view state is saved and read back.
 */
using System.Net;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Tests;

public class ViewsTests
{
    /// <summary>
    /// A library of five tracks over two artists, three albums and two genres.
    /// </summary>
    public static ILibraryService Library(AppHost app)
    {
        string music = Path.Combine(app.ConfigHome, "Music");
        // Alpha has Morning (Anthem, Breeze, both Rock) and Evening (Canyon, Jazz); Beta has Night
        // (Delta, Jazz; Echo, Rock). Only Anthem carries a picture, and Delta is made two seconds
        // long.
        Media.Make(Path.Combine(music, "a1.mp3"), "Anthem", "Alpha", "Morning", 1, "Rock", picture: Media.Png());
        Media.Make(Path.Combine(music, "a2.mp3"), "Breeze", "Alpha", "Morning", 2, "Rock");
        Media.Make(Path.Combine(music, "a3.flac"), "Canyon", "Alpha", "Evening", 1, "Jazz");
        Media.Make(Path.Combine(music, "b1.wav"), "Delta", "Beta", "Night", 1, "Jazz", seconds: 2);
        Media.Make(Path.Combine(music, "b2.flac"), "Echo", "Beta", "Night", 2, "Rock");
        // Posts the create form for a recursive folder with three extensions;
        // EnsureSuccessStatusCode throws if the form is rejected.
        app.Client.PostAsync("/library/settings", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Intent"] = "create", ["Button"] = "save",
            ["Folders[0].AbsoluteFolderPath"] = music, ["Folders[0].Recursive"] = "true",
            ["Folders[0].IncludeExtensionWildCardList"] = "*.mp3, *.flac, *.wav",
        })).Result.EnsureSuccessStatusCode();
        var library = app.Get<ILibraryService>();
        // Blocks until the library holds all five tracks, so callers can use it at once.
        Media.WaitFor(() => library.Library?.Tracks.Count == 5);
        return library;
    }

    public static string Post(AppHost app, string url, params (string, string)[] fields)
    {
        // Blocks on the async calls; on failure the assertion message is the response body.
        HttpResponseMessage answer = app.Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => KeyValuePair.Create(field.Item1, field.Item2)))).Result;
        string body = answer.Content.ReadAsStringAsync().Result;
        Assert.True(answer.IsSuccessStatusCode, body);
        return body;
    }

    public static List<string> Titles(string table) =>
        System.Text.RegularExpressions.Regex.Matches(table, "trackTable__cell--Title\">\\s*([^<\\s][^<]*?)\\s*</td>").Select(match => match.Groups[1].Value).ToList();

    [Fact]
    public void EachRailLinkShowsItsView()
    {
        using var app = AppHost.Start();
        Library(app);
        Assert.Contains("/sources/library", app.GetString("/sources"));
        Assert.Equal(5, Titles(app.GetString("/sources/library")).Count);
        Assert.Contains("Nothing to show", app.GetString("/sources/playqueue"));
        Assert.Contains("Jazz", app.GetString("/sources/genres"));
        Assert.Contains("Beta", app.GetString("/sources/artists"));
        Assert.Contains("Evening", app.GetString("/sources/albums"));
        // Opening the albums view makes Albums the current view source.
        Assert.Equal(ViewSourceType.Albums, app.Get<ILibraryService>().CurrentViewSource!.Type);
        JsonElement counts = JsonDocument.Parse(Post(app, "/sources/search", ("Search", "Morning"))).RootElement.GetProperty("library");
        Assert.Equal("cards", counts.GetProperty("countKind").GetString());
        Assert.Equal(3, counts.GetProperty("libraryCount").GetInt32());
        app.GetString("/sources/albums");
        // Back on albums, the earlier search still narrows the view to one album card.
        Assert.Equal(1, JsonDocument.Parse(app.GetString("/status/events")).RootElement.GetProperty("library").GetProperty("viewCount").GetInt32());
    }

    [Fact]
    public void SortFiltersAndSearchNarrowTheTableAndSurviveARestart()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            Library(app);
            app.GetString("/sources/library");
            Post(app, "/sources/sort?field=" + (int)FieldType.Title);
            // A second sort on the same field reverses the order, giving descending titles.
            Post(app, "/sources/sort?field=" + (int)FieldType.Title);
            Assert.Equal(["Echo", "Delta", "Canyon", "Breeze", "Anthem"], Titles(app.GetString("/sources/library")));

            // The Album text filter matches "IGH" regardless of case, so only Night (Echo, Delta)
            // remains.
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.Album).ToString()), ("Text", "IGH"), ("Button", "apply"));
            Assert.Equal(["Echo", "Delta"], Titles(app.GetString("/sources/library")));
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.Album).ToString()), ("Button", "clear"));

            string genreFilter = app.GetString("/sources/filter?field=" + (int)FieldType.Genre);
            Assert.Contains("value=\"Jazz\"", genreFilter);
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.Genre).ToString()), ("Selected", "Jazz"), ("Button", "apply"));
            Assert.Equal(["Delta", "Canyon"], Titles(app.GetString("/sources/library")));

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.AddedToLibraryDateTime).ToString()), ("From", today), ("To", today), ("Button", "apply"));
            // The Genre filter is still active, so today's date range leaves just the two Jazz
            // tracks.
            Assert.Equal(2, Titles(app.GetString("/sources/library")).Count);
            string tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.AddedToLibraryDateTime).ToString()), ("From", tomorrow), ("Button", "apply"));
            Assert.Empty(Titles(app.GetString("/sources/library")));
            Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.AddedToLibraryDateTime).ToString()), ("Button", "clear"));

            // The lower-case search matches Delta and combines with the still-active Jazz filter.
            Post(app, "/sources/search", ("Search", "delta"));
            Assert.Equal(["Delta"], Titles(app.GetString("/sources/library")));
        }

        using (var again = AppHost.Start(configHome))
        {
            Assert.Equal(["Delta"], Titles(again.GetString("/sources/library")));
            // After the restart the search box still holds the typed text.
            Assert.Contains("value=\"delta\"", again.GetString("/sources/library"));
        }
    }

    [Fact]
    public void ABadDateOrNumberShowsItsErrorAndKeepsTheFilter()
    {
        using var app = AppHost.Start();
        Library(app);
        app.GetString("/sources/library");
        // An impossible date is reported with the error markers and the typed value stays in the
        // input.
        string page = Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.AddedToLibraryDateTime).ToString()), ("From", "31-02-x"), ("Button", "apply"));
        Assert.Contains("contentFilter__error", page);
        Assert.Contains("input--invalid", page);
        Assert.Contains("value=\"31-02-x\"", page);
        page = Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.Length).ToString()), ("To", "3:x0"), ("Button", "apply"));
        Assert.Contains("input--invalid", page);
        // The rejected Length input leaves no Length filter active.
        Assert.False(app.Get<ILibraryService>().IsColumnFilterActive(app.Get<ILibraryService>().LibraryViewSource, FieldType.Length));
        // From 0:02 keeps only Delta, the track made two seconds long.
        Post(app, "/sources/filter", ("FieldTypeNbr", ((int)FieldType.Length).ToString()), ("From", "0:02"), ("Button", "apply"));
        Assert.Equal(["Delta"], Titles(app.GetString("/sources/library")));
    }

    [Fact]
    public void TheColumnChooserChangesAndKeepsTheColumns()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            Library(app);
            app.GetString("/sources/library");
            Assert.Contains("name=\"FieldTypeNbrs\"", app.GetString("/sources/columns"));
            // The posted order Title then Composer becomes the column order, and columns not
            // posted, such as Album, are dropped.
            Post(app, "/sources/columns", ("ViewSourceTypeNbr", ((int)ViewSourceType.Library).ToString()),
                ("FieldTypeNbrs", ((int)FieldType.Title).ToString()), ("FieldTypeNbrs", ((int)FieldType.Composer).ToString()));
        }
        using (var again = AppHost.Start(configHome))
        {
            string table = again.GetString("/sources/library");
            Assert.Contains("trackTable__head--Composer", table);
            Assert.DoesNotContain("trackTable__head--Album", table);
            Assert.True(table.IndexOf("trackTable__head--Title") < table.IndexOf("trackTable__head--Composer"));
        }
    }

    [Fact]
    public void CardsShowCoversAndCountsAndOpenTheirPagesAndFocusedTables()
    {
        using var app = AppHost.Start();
        ILibraryService library = Library(app);
        Guid anthem = library.Library!.Tracks.Single(track => track.Title == "Anthem").ID;

        string artists = app.GetString("/sources/artists");
        Assert.Contains("2 albums, 3 tracks", artists);
        // Anthem carries a picture, so its cover URL shows on the Alpha artist card.
        Assert.Contains($"/coverimage?id={anthem}", artists);
        string alpha = app.GetString("/sources/artist?name=Alpha&unknown=false");
        Assert.Contains("Morning", alpha);
        Assert.DoesNotContain("Night", alpha);
        string album = app.GetString("/sources/album?artist=Alpha&unknownArtist=false&album=Morning&unknownAlbum=false");
        Assert.Equal(["Anthem", "Breeze"], Titles(album));
        string jazz = app.GetString("/sources/genre?name=Jazz&unknown=false");
        Assert.Contains("Alpha", jazz);
        Assert.Contains("Beta", jazz);
        Assert.Contains("Jazz", app.GetString("/sources/genres"));

        string focused = app.GetString("/sources/tracks?byGenre=true&genre=Rock&unknownGenre=false");
        // The focused Rock table's order is not fixed, so the titles are sorted before comparing.
        Assert.Equal(["Anthem", "Breeze", "Echo"], Titles(focused).Order().ToList());
        // Clearing the focus answers with the full five-track table.
        Assert.Equal(5, Titles(Post(app, "/sources/clearfocus")).Count);
    }

    [Fact]
    public void SelectionsAreKeptAndParsedFromHexIds()
    {
        using var app = AppHost.Start();
        ILibraryService library = Library(app);
        List<Guid> ids = library.Library!.Tracks.Take(2).Select(track => track.ID).ToList();
        TrackSelection kept = library.KeepSelection(ids, [0, 1]);
        Assert.Equal(ids, library.SelectedTrackIDs(kept.Number, null));
        // Selected IDs can also come as concatenated 32-character hex IDs; the trailing "zz"
        // yields no extra ID.
        Assert.Equal(ids, library.SelectedTrackIDs(null, string.Concat(ids.Select(id => id.ToString("N"))) + "zz"));
        // With a kept selection number, its indexes are returned rather than those in the passed
        // string.
        Assert.Equal([0, 1], library.SelectedIndexes(kept.Number, "7"));
        // An unknown selection number gives an empty selection.
        Assert.Empty(library.GetSelection(kept.Number + 1).TrackIDs);
        // Opening the context navigation with IDs keeps a new selection under the next number.
        Assert.Contains($"selection={kept.Number + 1}", app.GetString($"/sources/contextnav?ids={ids[0]:N}&indexes=0"));
    }
}
