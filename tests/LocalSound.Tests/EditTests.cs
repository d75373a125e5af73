/*
 * Tests editing tags, deleting from disk, reorganizing folders by their pattern, rolling back an
 * interrupted reorganize and filling folder covers from embedded pictures. Each test starts an
 * AppHost, writes tagged files with Media.Make, creates the library through the settings form as
 * the page does, and waits until the scan finds the expected number of tracks. Edits and deletes
 * answer with JSON whose status object lists rows for the page to refresh or remove. The tests
 * check the files with TagLib and then check the library table. The rollback test starts a second
 * host on the same user folder to see what a restart does with a leftover journal.
 */
using System.Reflection;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Library;
using Entry = LorsaLio.LocalSound.Features.Library.ReorganizeJournalEntryType;

namespace LorsaLio.LocalSound.Tests;

public class EditTests
{
    /// <summary>
    /// Creates a single-folder library through the form, naming folder.jpg as the cover file name.
    /// The scan finishes after the answer, so this polls until the library holds count tracks.
    /// </summary>
    private static ILibraryService Library(AppHost app, string music, string pattern, int count, bool organize = false)
    {
        Post(app, "/library/settings", ("Intent", "create"), ("Button", "save"), ("Folders[0].AbsoluteFolderPath", music),
            ("Folders[0].Recursive", "true"), ("Folders[0].IncludeExtensionWildCardList", "*.mp3, *.flac"),
            ("Folders[0].FilePathSavePattern", pattern), ("Folders[0].AlbumCoverFileName", "folder.jpg"),
            ("Folders[0].OrganizeWhenTrackDataAvailable", organize.ToString()));
        var library = app.Get<ILibraryService>();
        Media.WaitFor(() => library.Library?.Tracks.Count == count);
        return library;
    }

    /// <summary>
    /// Fields are pairs rather than a dictionary, so one name, such as Fields in the edit form, can
    /// be sent several times.
    /// </summary>
    private static string Post(AppHost app, string url, params (string, string)[] fields)
    {
        HttpResponseMessage answer = app.Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => KeyValuePair.Create(field.Item1, field.Item2)))).Result;
        string body = answer.Content.ReadAsStringAsync().Result;
        Assert.True(answer.IsSuccessStatusCode, body);
        return body;
    }

    private static JsonElement Status(string answer) => JsonDocument.Parse(answer).RootElement.GetProperty("status");

    /// <summary>
    /// Single throws when no track or several tracks carry the title, so titles must be unique
    /// within a test.
    /// </summary>
    private static Track Titled(ILibraryService library, string title) => library.Library!.Tracks.Single(track => track.Title == title);

    [Fact]
    public void EditingTheTitleAndGenreOfTwoTracksWritesBothFilesAndTheTableShowsThem()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        string one = Media.Make(Path.Combine(music, "one.mp3"), "One", "Alpha", "First", 1, "Rock");
        string two = Media.Make(Path.Combine(music, "two.flac"), "Two", "Beta", "First", 2, "Pop");
        ILibraryService library = Library(app, music, "", 2);
        // Each ID is written as 32 hex digits in N format, and the IDs are joined with no
        // separator.
        string ids = string.Concat(library.Library!.Tracks.Select(track => track.ID.ToString("N")));

        string popup = app.GetString("/edittracks?ids=" + ids);
        // Differing titles show as (various), while the shared album First shows as itself.
        Assert.Contains("name=\"Title\" value=\"(various)\"", popup);
        Assert.Contains("name=\"Album\" value=\"First\"", popup);
        // Only the fields listed in Fields are written. Album Changed is posted but not listed, so
        // both files keep First and their own performers.
        string answer = Post(app, "/edittracks", ("IDs", ids), ("Title", "Together"), ("Genres", "Jazz"), ("Album", "Changed"),
            ("Fields", "Title"), ("Fields", "Genres"), ("Button", "selected"));

        Assert.Equal(2, Status(answer).GetProperty("tracksToRefresh").GetArrayLength());
        foreach (var (path, artist) in new[] { (one, "Alpha"), (two, "Beta") })
        {
            using var file = TagLib.File.Create(path);
            Assert.Equal("Together", file.Tag.Title);
            Assert.Equal(["Jazz"], file.Tag.Genres);
            Assert.Equal("First", file.Tag.Album);
            Assert.Equal([artist], file.Tag.Performers);
        }
        string table = app.GetString("/sources/library");
        // The number of split pieces minus one counts the occurrences, so each new value appears
        // once per row.
        Assert.Equal(2, table.Split("Together").Length - 1);
        Assert.Equal(2, table.Split("Jazz").Length - 1);
    }

    [Fact]
    public void TracksMoveWhereThePatternPutsThemOnceTheirDataFillsIt()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        // With track 0, loose.mp3 cannot fill the pattern and stays where it is. full.mp3, track
        // 1, is moved at the scan to Alpha/First/01 Full.mp3.
        string loose = Media.Make(Path.Combine(music, "loose.mp3"), "Song", "Alpha", "First", 0);
        Media.Make(Path.Combine(music, "full.mp3"), "Full", "Alpha", "First", 1);
        ILibraryService library = Library(app, music, "{Artist}/{Album}/{NbrOnAlbum} {Title}", 2, organize: true);
        Track track = Titled(library, "Song");
        Assert.Equal(Path.Combine(music, "Alpha", "First", "01 Full.mp3"), Titled(library, "Full").FullFilePath);
        Assert.Equal(loose, track.FullFilePath);

        // Setting track 3 fills the pattern. The slash in the title becomes _ in the file name, so
        // Song/Live goes to 03 Song_Live.mp3, while the tag keeps the slash.
        Post(app, "/edittracks", ("IDs", track.ID.ToString("N")), ("Title", "Song/Live"), ("NbrOnAlbum", "3"),
            ("Fields", "Title"), ("Fields", "NbrOnAlbum"), ("Button", "selected"));

        string expected = Path.Combine(music, "Alpha", "First", "03 Song_Live.mp3");
        Assert.True(File.Exists(expected));
        Assert.False(File.Exists(loose));
        // The path is updated on the same Track object fetched before the edit.
        Assert.Equal(expected, track.FullFilePath);
        using var file = TagLib.File.Create(expected);
        Assert.Equal("Song/Live", file.Tag.Title);
    }

    [Fact]
    public void DeletingATrackFromDiskRemovesTheFileAndItsRow()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        string keep = Media.Make(Path.Combine(music, "keep.mp3"), "Keep");
        string gone = Media.Make(Path.Combine(music, "gone.mp3"), "Gone");
        ILibraryService library = Library(app, music, "", 2);
        Guid id = Titled(library, "Gone").ID;

        // Media.Make's default artist appears as Artist, so the confirmation reads Artist - Gone.
        Assert.Contains("Artist - Gone", app.GetString($"/edittracks/delete?ids={id:N}"));
        // This time the ID is posted in its dashed form, not the N form used in the query string.
        string answer = Post(app, "/edittracks/delete", ("IDs", id.ToString()), ("Button", "disk"));

        Assert.False(File.Exists(gone));
        Assert.True(File.Exists(keep));
        // The answer names the removed track's id so the page can drop its row.
        Assert.Equal(id, Status(answer).GetProperty("tracksToRemove")[0].GetProperty("id").GetGuid());
        string table = app.GetString("/sources/library");
        Assert.Contains("Keep", table);
        Assert.DoesNotContain("Gone", table);
    }

    [Fact]
    public void AReorganizePreviewListsMovesAndConflictsAndARunMovesTheFiles()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        string one = Media.Make(Path.Combine(music, "a.mp3"), "One", "Alpha");
        string clash = Media.Make(Path.Combine(music, "b.mp3"), "Two", "Alpha");
        Media.Make(Path.Combine(music, "Alpha", "Two.mp3"), "Two", "Alpha");
        // Under {Artist}/{Title}, a.mp3 goes to Alpha/One.mp3. b.mp3's target, Alpha/Two.mp3, is
        // already taken by the third file, so the preview counts one move and lists b.mp3 as the
        // conflict.
        ILibraryService library = Library(app, music, "{Artist}/{Title}", 3);

        string preview = app.GetString("/library/reorganize");
        Assert.Contains("1 file will be moved.", preview);
        Assert.Contains("b.mp3 → Alpha/Two.mp3", preview);
        // The run answers with JSON right away and moves files in the background, so the test
        // waits on IsReorganizing.
        string answer = Post(app, "/library/reorganize", ("PopupID", "reorganize"), ("Folders[0].Path", music), ("Folders[0].Selected", "true"), ("Button", "run"));
        Assert.StartsWith("{", answer);

        Media.WaitFor(() => !library.IsReorganizing);
        string moved = Path.Combine(music, "Alpha", "One.mp3");
        Assert.True(File.Exists(moved));
        Assert.False(File.Exists(one));
        // The conflicting file stays where it was.
        Assert.True(File.Exists(clash));
        Assert.Equal(moved, Titled(library, "One").FullFilePath);
        // A finished run leaves no journal behind.
        Assert.False(File.Exists(LibraryService.ReorganizeJournalPath));
    }

    [Fact]
    public void ARunCutOffHalfWayIsRolledBackAtTheNextStart()
    {
        string configHome, music, one, three, journal;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            music = Path.Combine(app.ConfigHome, "Music");
            one = Media.Make(Path.Combine(music, "a.mp3"), "One", "Alpha");
            three = Media.Make(Path.Combine(music, "c.mp3"), "Three", "Alpha");
            ILibraryService library = Library(app, music, "{Artist}/{Title}", 2);

            // What the service leaves when cut off after its first move: the library saved with the
            // new path, and the second move journaled but not made.
            journal = LibraryService.ReorganizeJournalPath;
            string moved = Path.Combine(music, "Alpha", "One.mp3");
            ReorganizeJournal.Append(journal, new() { Type = Entry.Start, From = library.CurrentPath! });
            ReorganizeJournal.Append(journal, new() { Type = Entry.Folder, From = music });
            ReorganizeJournal.Append(journal, new() { Type = Entry.Move, TrackID = Titled(library, "One").ID, From = one, To = moved });
            Directory.CreateDirectory(Path.GetDirectoryName(moved)!);
            File.Move(one, moved);
            Titled(library, "One").FullFilePath = moved;
            // SaveNow writes the library file at once, so the next host loads One at its moved
            // path.
            library.SaveNow();
            ReorganizeJournal.Append(journal, new() { Type = Entry.Move, TrackID = Titled(library, "Three").ID, From = three, To = Path.Combine(music, "Alpha", "Three.mp3") });
        }

        // Starts on the same user folder. At start, the journal is rolled back: One returns to
        // a.mp3, the emptied Alpha folder is removed and the journal is deleted.
        using (var again = AppHost.Start(configHome))
        {
            ILibraryService library = again.Get<ILibraryService>();
            // The journal's removal marks the end of the rollback.
            Media.WaitFor(() => !File.Exists(journal));
            Assert.True(File.Exists(one));
            // Three's journaled move was never made, so its file is found where it was.
            Assert.True(File.Exists(three));
            Assert.False(Directory.Exists(Path.Combine(music, "Alpha")));
            // The library record is reset to the original path as well.
            Assert.Equal(one, Titled(library, "One").FullFilePath);
        }
    }

    [Fact]
    public void AFolderOfOneAlbumWithoutACoverGetsOneFromAnEmbeddedPicture()
    {
        using var app = AppHost.Start();
        string music = Path.Combine(app.ConfigHome, "Music");
        Media.Make(Path.Combine(music, "Album", "1.mp3"), "One", "Alpha", "Record", 1, picture: Media.Png());
        Media.Make(Path.Combine(music, "Album", "2.mp3"), "Two", "Alpha", "Record", 2);
        Media.Make(Path.Combine(music, "Mixed", "3.mp3"), "Three", "Alpha", "Record", 1, picture: Media.Png());
        // Album holds two tracks of one album, one with a picture. Mixed holds two albums, so it
        // gets no cover even though one of its tracks has a picture.
        Media.Make(Path.Combine(music, "Mixed", "4.mp3"), "Four", "Beta", "Other", 1);
        ILibraryService library = Library(app, music, "", 4);

        // Filling runs in the background, and the status events caption reports the count when it
        // is done.
        Post(app, "/library/fillfoldercovers");
        Media.WaitFor(() => Status(app.GetString("/status/events")).GetProperty("caption").GetString() == "1 folder covers added.");

        byte[] cover = File.ReadAllBytes(Path.Combine(music, "Album", "folder.jpg"));
        // The file starts with the JPEG start marker FF D8.
        Assert.Equal([0xFF, 0xD8], cover.Take(2));
        Assert.False(File.Exists(Path.Combine(music, "Mixed", "folder.jpg")));
        // Tracks in the covered folder now name folder.jpg, the cover file name set in Library,
        // while the tracks in Mixed keep an empty name.
        Assert.Equal("folder.jpg", Titled(library, "Two").CoverImageFileName);
        Assert.Equal("", Titled(library, "Four").CoverImageFileName);
    }
}
