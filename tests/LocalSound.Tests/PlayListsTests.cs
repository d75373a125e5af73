/*
 * Drives play lists through their controller routes, using Library, Post and Titles brought in
 * from ViewsTests by the static using. Library(app) gives a host whose library holds the tracks
 * titled Anthem, Breeze, Canyon, Delta and Echo. The tests cover a plain list's life cycle and its
 * reload after a restart, and deleting the list that feeds the play queue. They also cover a
 * genre-based dynamic list and M3U import and export through ILibraryService and
 * PlayListController.WriteM3u.
 */
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.Library;
using static LorsaLio.LocalSound.Tests.ViewsTests;

namespace LorsaLio.LocalSound.Tests;

public class PlayListsTests
{
    /// <summary>
    /// Joins the N-format IDs, 32 hex digits each with no separator. Three titles therefore give
    /// one 96-character string, the form the TrackIDs and ids fields take.
    /// </summary>
    private static string Hex(ILibraryService library, params string[] titles) =>
        string.Concat(titles.Select(title => library.Library!.Tracks.Single(track => track.Title == title).ID.ToString("N")));

    [Fact]
    public void APlayListIsMadeRenamedFilledTrimmedAndReorderedAndKept()
    {
        string configHome;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            ILibraryService library = Library(app);
            // No Id field, so this creates the list; the rename below posts the same route with
            // the list's Id.
            Post(app, "/playlist/name", ("Name", "Road"), ("TrackIDs", Hex(library, "Anthem", "Breeze", "Canyon")), ("Button", "saveAndClose"));
            PlayList playList = library.Library!.PlayLists.Single();
            Assert.Contains("Road", app.GetString("/sources"));
            Assert.Contains("Road", app.GetString($"/playlist/rename?id={playList.ID}"));
            app.GetString($"/sources/playlist?id={playList.ID}");
            string renamed = Post(app, "/playlist/name", ("Id", playList.ID), ("Name", "Trip"), ("Button", "saveAndClose"));
            // A rename answers JSON whose status asks for the Content area to be refreshed.
            Assert.Contains((int)Features.Status.Area.Content, System.Text.Json.JsonDocument.Parse(renamed).RootElement.GetProperty("status").GetProperty("areasToRefresh").EnumerateArray().Select(area => area.GetInt32()));
            Assert.Equal(["Anthem", "Breeze", "Canyon"], Titles(Post(app, $"/playlist/play?id={playList.ID}")));
            Post(app, $"/playlist/add?id={playList.ID}&ids={Hex(library, "Delta", "Echo")}");
            Assert.Equal(["Anthem", "Breeze", "Canyon", "Delta", "Echo"], Titles(app.GetString($"/sources/playlist?id={playList.ID}")));
            // Index 1 is Breeze, leaving Anthem, Canyon, Delta, Echo. Moving indexes 2 and 3
            // (Delta, Echo) before index 0 then gives Delta, Echo, Anthem, Canyon. Neither post
            // names the list; they act on the one last opened at /sources/playlist.
            Post(app, "/playlist/remove", ("Indexes", "1"));
            Post(app, "/playlist/order", ("Indexes", "2,3"), ("InsertBefore", "0"));
            Assert.Equal(["Delta", "Echo", "Anthem", "Canyon"], Titles(app.GetString($"/sources/playlist?id={playList.ID}")));
        }
        // After a restart on the same ConfigHome, both the new name and the final order are
        // loaded.
        using (var again = AppHost.Start(configHome))
        {
            PlayList playList = again.Get<ILibraryService>().Library!.PlayLists.Single();
            Assert.Equal("Trip", playList.Name);
            Assert.Equal(["Delta", "Echo", "Anthem", "Canyon"], Titles(again.GetString($"/sources/playlist?id={playList.ID}")));
        }
    }

    [Fact]
    public void DeletingThePlayingPlayListLeavesTheQueuePlaying()
    {
        using var app = AppHost.Start();
        ILibraryService library = Library(app);
        PlayList playList = library.CreatePlayList("Now", library.Library!.Tracks.Take(3).Select(track => track.ID));
        app.GetString($"/sources/playlist?id={playList.ID}");
        // Plays the second track of the opened list, which makes that list the play queue.
        Post(app, "/sources/play?index=1");
        Assert.Equal(playList.ID, library.PlayQueue.ID);
        // Deleting detaches the queue: its ID becomes empty, while its three tracks, the playback
        // and the current track at index 1 all stay.
        Post(app, "/playlist/delete", ("Id", playList.ID), ("Button", "delete"));
        Assert.Empty(library.Library.PlayLists);
        Assert.Equal("", library.PlayQueue.ID);
        Assert.Equal(3, library.PlayQueue.Tracks.Count);
        Assert.True(app.Get<Features.Player.IPlayerService>().IsPlaying);
        Assert.Equal(playList.TrackIDs[1], library.CurrentPlayQueueTrack?.ID);
    }

    [Fact]
    public void ADynamicPlayListPicksItsTracksAndFollowsATagChange()
    {
        using var app = AppHost.Start();
        ILibraryService library = Library(app);
        // One rule on genre Rock, limited to 2 tracks picked at random.
        Post(app, "/playlist/dynamic", ("Name", "Some rock"), ("Rules[0].FieldTypeNbr", ((int)FieldType.Genre).ToString()), ("Rules[0].Selected", "Rock"),
            ("LimitEnabled", "true"), ("LimitQuantity", "2"), ("LimitUnit", nameof(PlayListLimitUnit.Tracks)), ("PickMethod", nameof(PlayListPickMethod.Random)), ("Button", "saveAndClose"));
        PlayList playList = library.Library!.PlayLists.Single();
        Assert.True(playList.IsDynamic);
        Assert.Equal(2, playList.TrackIDs.Count);
        Assert.All(playList.TrackIDs, id => Assert.Contains("Rock", library.Library.Tracks.Single(track => track.ID == id).Genres));

        // Retagging every Rock track as Jazz leaves the rule matching nothing. The list is
        // re-evaluated in the background, hence the wait for zero tracks.
        foreach (Track track in library.Library.Tracks.Where(track => track.Genres.Contains("Rock")))
        {
            track.Genres = ["Jazz"];
            track.SaveTags();
        }
        library.Save();
        Media.WaitFor(() => playList.TrackIDs.Count == 0);

        // An empty name and a non-numeric limit come back as the form page with invalid inputs.
        string page = Post(app, "/playlist/dynamic", ("Name", ""), ("LimitEnabled", "true"), ("LimitQuantity", "x"), ("Button", "saveAndClose"));
        Assert.Contains("input--invalid", page);
    }

    [Fact]
    public void M3uImportCountsMissingEntriesAndAnExportImportsBackTheSame()
    {
        using var app = AppHost.Start();
        ILibraryService library = Library(app);
        string music = Path.Combine(app.ConfigHome, "Music");
        string list = Path.Combine(app.ConfigHome, "list.m3u");
        // The list holds a header, an EXTINF line, a path relative to the list's folder, an
        // absolute path and a missing file. Two entries resolve and one is skipped.
        File.WriteAllLines(list, ["#EXTM3U", "#EXTINF:1,Alpha - Anthem", "Music/a1.mp3", Path.Combine(music, "b1.wav"), "Music/gone.mp3"]);
        PlayList imported = library.ImportM3uPlayList(list, out int count, out int skipped);
        Assert.Equal((2, 1), (count, skipped));

        string exported = Path.Combine(app.ConfigHome, "out", "back.m3u");
        Directory.CreateDirectory(Path.GetDirectoryName(exported)!);
        // Written into out/, so the paths become relative to that folder, as the ../Music entry
        // shows.
        Assert.True(PlayListController.WriteM3u(library, imported.ID, exported, out int left));
        Assert.Equal(0, left);
        Assert.Contains("../Music/a1.mp3", File.ReadAllText(exported));
        // Reading the export back finds both tracks in the same order, with nothing skipped.
        PlayList back = library.ImportM3uPlayList(exported, out count, out skipped);
        Assert.Equal((2, 0), (count, skipped));
        Assert.Equal(imported.TrackIDs, back.TrackIDs);
    }
}
