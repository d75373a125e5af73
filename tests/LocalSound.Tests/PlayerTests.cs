/*
 * Drives the player, the play queue, MPRIS and launch-time files. It works through an in-process
 * AppHost's HTTP endpoints the way the page does, and through separate `dotnet` processes where
 * D-Bus or a second launch is involved. CreateLibrary writes generated tracks, posts a library
 * settings form and waits for the scan to load them. PlayRow then plays one row of the filtered
 * and sorted library view, and Post returns the JSON status each command answers with. Restart
 * tests keep the first host's config home and start a second host on it to check what was saved.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// The player bar, the play queue, MPRIS and files opened at launch, driven as the page and the
/// desktop drive them.
/// </summary>
public class PlayerTests
{
    /// <summary>
    /// A library of tracks "T1".."Tn", each the given seconds long.
    /// </summary>
    private static ILibraryService CreateLibrary(AppHost app, int count, double seconds)
    {
        // The music folder sits under this host's own config home, so each test's library is
        // separate from every other test's.
        string music = Path.Combine(app.ConfigHome, "Music");
        // The track number and title both come from the loop counter: a count of 3 gives
        // t1.mp3..t3.mp3, tagged T1..T3 as tracks 1..3.
        for (int number = 1; number <= count; number++)
            Media.Make(Path.Combine(music, $"t{number}.mp3"), $"T{number}", track: (uint)number, seconds: seconds);
        // Posts the form the library settings page sends to create a library with one folder and
        // an mp3 wildcard; EnsureSuccessStatusCode throws if the form is refused.
        app.Client.PostAsync("/library/settings", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Intent"] = "create",
            ["Button"] = "save",
            ["Folders[0].AbsoluteFolderPath"] = music,
            ["Folders[0].IncludeExtensionWildCardList"] = "*.mp3",
        })).Result.EnsureSuccessStatusCode();
        var library = app.Get<ILibraryService>();
        // The scan goes on after the post returns, and Library stays null until it is loaded;
        // waiting for the exact count means later calls see every track.
        Media.WaitFor(() => library.Library?.Tracks.Count == count);
        return library;
    }

    private static JsonElement Post(AppHost app, string url, Dictionary<string, string>? form = null)
    {
        // A null form sends a POST with no body; this is used by the commands that carry their
        // argument in the query string.
        HttpResponseMessage answer = app.Client.PostAsync(url, form == null ? null : new FormUrlEncodedContent(form)).Result;
        string body = answer.Content.ReadAsStringAsync().Result;
        // The message carries the URL, status code and body, so a failing request shows the
        // server's own answer.
        Assert.True(answer.IsSuccessStatusCode, $"{url}: {(int)answer.StatusCode} {body}");
        // Every caller expects a JSON status; a body that is not JSON makes JsonDocument.Parse
        // throw here.
        return JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Plays the library table from its row, as a double click does.
    /// </summary>
    private static JsonElement PlayRow(AppHost app, int row)
    {
        var library = app.Get<ILibraryService>();
        // The row is looked up in the same filtered and sorted view the table shows, so the index
        // posted matches the row a user would double click; both the ID and the index are sent.
        Track track = library.GetFilteredAndSortedTracks(library.LibraryViewSource)[row];
        return Post(app, $"/sources/play?id={track.ID}&index={row}");
    }

    /// <summary>
    /// Titles in queue order, used to compare the queue before and after moves, removals and
    /// restarts.
    /// </summary>
    private static string[] QueueTitles(ILibraryService library) => library.PlayQueue.Tracks.Select(track => track.Title).ToArray();

    /// <summary>
    /// Plays row 1 of three three-second tracks and checks that the status, the queue and the
    /// player bar all agree.
    /// </summary>
    [Fact]
    public void PlayingARowPlaysItsTableFromThereAndTheTimeRuns()
    {
        using var app = AppHost.Start();
        ILibraryService library = CreateLibrary(app, 3, 3);
        List<Track> rows = library.GetFilteredAndSortedTracks(library.LibraryViewSource);

        JsonElement player = PlayRow(app, 1).GetProperty("player");

        Assert.True(player.GetProperty("isPlaying").GetBoolean());
        // A three-second track formats as "0:03".
        Assert.Equal("0:03", player.GetProperty("lengthFormated").GetString());
        // Playing a row queues the whole table in view order, not just that row, and the current
        // entry is the row that was played.
        Assert.Equal(rows.Select(track => track.ID), library.PlayQueue.Tracks.Select(track => track.ID));
        Assert.Equal(rows[1].ID, library.CurrentPlayQueueTrack?.ID);
        Assert.Contains($"data-trackid=\"{rows[1].ID}\"", app.GetString("/player"));
        var playerService = app.Get<IPlayerService>();
        // Once the position passes half a second, the formatted position from /status/events is
        // expected to read 0:01.
        Media.WaitFor(() => playerService.PositionSeconds > 0.5);
        Assert.Contains("0:01", JsonDocument.Parse(app.GetString("/status/events")).RootElement.GetProperty("player").GetProperty("positionFormated").GetString());
    }

    [Fact]
    public void TheButtonsActAndTheirStateSurvivesARestart()
    {
        // These values are captured in the first host and compared with what the second host
        // restores from the same config home.
        string configHome;
        string[] queue;
        Guid current;
        float position;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            // Six-second tracks leave room to pause, seek to the middle and skip without a track
            // ending on its own.
            ILibraryService library = CreateLibrary(app, 3, 6);
            var player = app.Get<IPlayerService>();
            PlayRow(app, 0);

            Assert.False(Post(app, "/player/pause").GetProperty("player").GetProperty("isPlaying").GetBoolean());
            float paused = player.PositionSeconds;
            // The position read before and after a 300 ms sleep must be equal, which shows that
            // pause stops the clock.
            Thread.Sleep(300);
            Assert.Equal(paused, player.PositionSeconds);
            Assert.True(Post(app, "/player/startorcontinue").GetProperty("player").GetProperty("isPlaying").GetBoolean());
            // Continue resumes from the paused position rather than from zero.
            Assert.True(player.PositionSeconds >= paused);

            Post(app, "/player/next");
            Assert.Equal(1, library.CurrentPlayQueueIndex);
            Post(app, "/player/previous");
            Assert.Equal(0, library.CurrentPlayQueueIndex);
            Assert.True(player.IsPlaying);

            // The value is a percentage: 50 of a six-second track is about three seconds, and the
            // 49..60 range allows for playback moving on before the read.
            Post(app, "/player/position?value=50");
            Assert.InRange(player.PositionPercent, 49, 60);
            Post(app, "/player/volume?value=30");
            JsonElement status = Post(app, "/player/mute?value=true").GetProperty("player");
            // Muting keeps volumePercent at the 30 set just before it, rather than reporting zero.
            Assert.Equal(30, status.GetProperty("volumePercent").GetSingle());
            Assert.True(status.GetProperty("mute").GetBoolean());
            Post(app, "/player/loop?value=true");
            status = Post(app, "/player/random?value=true").GetProperty("player");
            Assert.True(status.GetProperty("loop").GetBoolean());
            Assert.True(status.GetProperty("random").GetBoolean());

            // Pausing before the capture keeps the position fixed while the host shuts down, so
            // the restarted host can be compared to it within 0.05 s.
            Post(app, "/player/pause");
            position = player.PositionSeconds;
            queue = QueueTitles(library);
            current = library.CurrentPlayQueueTrack!.ID;
        }

        // The second host starts on the same config home, so it reads what the first one saved.
        using (var again = AppHost.Start(configHome))
        {
            var player = again.Get<IPlayerService>();
            var library = again.Get<ILibraryService>();
            UserSettings settings = again.Get<IUserSettingsService>().UserSettings;
            Assert.True(player.Mute);
            Assert.Equal(30, player.VolumePercent);
            Assert.True(settings.PlayerLoop && settings.PlayerRandom);
            Assert.Equal(queue, QueueTitles(library));
            Assert.Equal(current, library.CurrentPlayQueueTrack?.ID);
            Assert.Equal(position, player.PositionSeconds, 0.05f);

            Assert.True(Post(again, "/player/startorcontinue").GetProperty("player").GetProperty("isPlaying").GetBoolean());
            // After restoring, playback resumes at or after the saved position.
            Assert.True(player.PositionSeconds >= position);
        }
    }

    [Fact]
    public void ATracksEndMovesToTheNextLoopWrapsAndRandomFollowsItsOrder()
    {
        using var app = AppHost.Start();
        // One-second tracks let the end-of-track behaviour happen within the wait limits.
        ILibraryService library = CreateLibrary(app, 3, 1);
        var player = app.Get<IPlayerService>();
        PlayRow(app, 1);

        // Starting at index 1, the end of that track moves playback on to index 2.
        Media.WaitFor(() => library.CurrentPlayQueueIndex == 2 && player.IsPlaying, 5);
        // Without loop, the end of the last track stops playback and leaves the index on that last
        // track.
        Media.WaitFor(() => !player.IsPlaying, 5);
        Assert.Equal(2, library.CurrentPlayQueueIndex);

        Post(app, "/player/loop?value=true");
        Post(app, "/player/next");
        // With loop on, Next from the last index wraps to 0, and Previous from 0 wraps back to 2.
        Assert.Equal(0, library.CurrentPlayQueueIndex);
        Post(app, "/player/previous");
        Assert.Equal(2, library.CurrentPlayQueueIndex);

        // Random play takes every track once before it comes round again.
        Post(app, "/player/random?value=true");
        // The list starts with the current index, so three Next calls give four entries, for
        // example 2, 0, 1, 2.
        var seen = new List<int> { library.CurrentPlayQueueIndex };
        for (int step = 0; step < 3; step++)
        {
            Post(app, "/player/next");
            seen.Add(library.CurrentPlayQueueIndex);
        }
        // The first three entries, sorted, must be exactly 0, 1, 2, so each track plays once; the
        // fourth must repeat the first, showing the round starts again.
        Assert.Equal([0, 1, 2], seen.Take(3).Order());
        Assert.Equal(seen[0], seen[3]);
    }

    [Fact]
    public void RatingThePlayingTrackWritesItsTag()
    {
        using var app = AppHost.Start();
        ILibraryService library = CreateLibrary(app, 2, 3);
        PlayRow(app, 1);

        // Rates the current queue entry, which is row 1.
        Post(app, "/player/rating?value=4");

        Track playing = library.CurrentPlayQueueTrack!;
        Assert.Equal(4, playing.Rating);
        // Reading the file again with Track.FromFile shows that the rating was written to the tag
        // on disk, not only kept in memory.
        Assert.Equal(4, Track.FromFile(new FileInfo(playing.FullFilePath), null).Rating);
    }

    [Fact]
    public void ThePlayQueueCanBeReorderedAndTrimmed()
    {
        string configHome;
        string[] rows;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            // Four tracks; the queue is [r0, r1, r2, r3] and r0 is playing.
            ILibraryService library = CreateLibrary(app, 4, 6);
            PlayRow(app, 0);
            rows = QueueTitles(library);

            // The last two rows dragged before the first, as the page posts a drag.
            Assert.Contains("data-reorder-url=\"/playqueue/move\"", app.GetString("/sources/playqueue"));
            // Moving indexes 2 and 3 before index 0 turns [r0, r1, r2, r3] into [r2, r3, r0, r1];
            // the current track stays r0 even though its index becomes 2.
            Post(app, "/playqueue/move", new() { ["Indexes"] = "2,3", ["InsertBefore"] = "0" });
            Assert.Equal([rows[2], rows[3], rows[0], rows[1]], QueueTitles(library));
            Assert.Equal(rows[0], library.CurrentPlayQueueTrack?.Title);

            // Two rows removed through their context menu.
            string menu = app.GetString("/sources/contextnav?Indexes=0,3");
            // The context menu for rows 0 and 3 holds a remove URL with a selection number.
            // Posting it removes r2 and r1, which sit at those positions in [r2, r3, r0, r1], and
            // leaves [r3, r0]; r0 is then at index 1 and keeps playing.
            Post(app, Regex.Match(menu, @"/playqueue/remove\?selection=\d+").Value);
            Assert.Equal([rows[3], rows[0]], QueueTitles(library));
            Assert.Equal(1, library.CurrentPlayQueueIndex);
            Assert.True(app.Get<IPlayerService>().IsPlaying);

            // Never all of it; a track deleted from the library leaves the queue too.
            Post(app, "/playqueue/remove?indexes=0,1");
            Assert.Equal(2, library.PlayQueue.Tracks.Count);
            // Deleting r3 through the library service drops it from the queue as well, leaving
            // only r0.
            library.DeleteTracks([library.PlayQueue.Tracks[0]], false);
            Assert.Equal([rows[0]], QueueTitles(library));
        }

        using var again = AppHost.Start(configHome);
        // The restarted host restores the trimmed queue.
        Assert.Equal([rows[0]], QueueTitles(again.Get<ILibraryService>()));
    }

    /// <summary>
    /// Run as its own process: the D-Bus library keeps the first session address a process reads.
    /// </summary>
    [Fact]
    public void MprisActsOnThePlayerAndReportsTheTrack()
    {
        // Starts a private session bus; --print-address writes the bus address as its first output
        // line, which is read next.
        using var bus = Process.Start(new ProcessStartInfo("dbus-daemon", ["--session", "--nofork", "--print-address"]) { RedirectStandardOutput = true })!;
        string address = bus.StandardOutput.ReadLine()!;
        string folder = Directory.CreateTempSubdirectory("localsound-test-").FullName;
        string first = Media.Make(Path.Combine(folder, "first.mp3"), "First", seconds: 20);
        string second = Media.Make(Path.Combine(folder, "second.flac"), "Second", seconds: 20);
        // Runs dbus-send on that private bus against the program's MPRIS name and object path. It
        // returns stdout and stderr together, so an error reply also shows up in the text the
        // waits check.
        string DBus(params string[] call)
        {
            var start = new ProcessStartInfo("dbus-send", ["--session", "--print-reply", "--dest=org.mpris.MediaPlayer2.LocalSound", "/org/mpris/MediaPlayer2", .. call])
            { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["DBUS_SESSION_BUS_ADDRESS"] = address;
            using Process send = Process.Start(start)!;
            string output = send.StandardOutput.ReadToEnd() + send.StandardError.ReadToEnd();
            send.WaitForExit();
            return output;
        }

        try
        {
            using var program = RunningProgram.Start(folder, address, first, second);
            // The program plays the files given on its command line, so the test waits until
            // GetAll reports the first title and the Playing status.
            Media.WaitFor(() => DBus("org.freedesktop.DBus.Properties.GetAll", "string:org.mpris.MediaPlayer2.Player") is var all
                && all.Contains("\"First\"") && all.Contains("\"Playing\""));

            DBus("org.mpris.MediaPlayer2.Player.PlayPause");
            Media.WaitFor(() => !program.Player().GetProperty("isPlaying").GetBoolean(), 5);
            DBus("org.mpris.MediaPlayer2.Player.PlayPause");
            Media.WaitFor(() => program.Player().GetProperty("isPlaying").GetBoolean(), 5);

            // MPRIS seek offsets are in microseconds: 5000000 moves playback five seconds forward.
            DBus("org.mpris.MediaPlayer2.Player.Seek", "int64:5000000");
            Media.WaitFor(() => program.Player().GetProperty("positionSeconds").GetSingle() >= 5, 5);
            // MPRIS volume runs from 0 to 1, so 0.5 is expected to show as 50 percent.
            DBus("org.freedesktop.DBus.Properties.Set", "string:org.mpris.MediaPlayer2.Player", "string:Volume", "variant:double:0.5");
            Media.WaitFor(() => program.Player().GetProperty("volumePercent").GetSingle() == 50, 5);

            // After Next, both the program's own status and the MPRIS metadata must report the
            // second track.
            DBus("org.mpris.MediaPlayer2.Player.Next");
            Media.WaitFor(() => program.Playing() == "Second", 5);
            Media.WaitFor(() => DBus("org.freedesktop.DBus.Properties.GetAll", "string:org.mpris.MediaPlayer2.Player").Contains("\"Second\""), 5);
        }
        finally
        {
            // The program is disposed inside try, and the bus is then killed in finally, so a
            // failing assertion does not leave the daemon running.
            bus.Kill();
        }
    }

    [Fact]
    public void ASecondLaunchPlaysItsFilesInTheRunningInstance()
    {
        string folder = Directory.CreateTempSubdirectory("localsound-test-").FullName;
        string first = Media.Make(Path.Combine(folder, "first.mp3"), "First", seconds: 20);
        string second = Media.Make(Path.Combine(folder, "second.mp3"), "Second", seconds: 20);
        string third = Media.Make(Path.Combine(folder, "third.wav"), "Third", seconds: 20);

        // The first launch has no bus address and only one file.
        using var program = RunningProgram.Start(folder, null, first);
        Media.WaitFor(() => program.Playing() == "First");
        // Opens the Play queue page in the running instance, so it is the page shown; the later
        // refresh check depends on this.
        program.Get("/sources/playqueue");
        // From the files' folder, naming one by a path relative to it.
        ProcessStartInfo launch = RunningProgram.Launch(folder, null, Path.GetFileName(second), third);
        launch.WorkingDirectory = folder;
        using (Process secondLaunch = Process.Start(launch)!)
        {
            // The second launch must exit within 30 s with code 0, after passing its files to the
            // running instance.
            Assert.True(secondLaunch.WaitForExit(30_000));
            Assert.Equal(0, secondLaunch.ExitCode);
        }

        // The Play queue page shown is asked to redraw its rows, which now end with the files.
        Media.WaitFor(() => program.Status().GetProperty("status").GetProperty("areasToRefresh").EnumerateArray().Any(area => area.GetInt32() == (int)Features.Status.Area.TrackRows));
        // The redrawn rows are the first file followed by the two handed over, in the order they
        // were given.
        Assert.Equal(["First", "Second", "Third"], ViewsTests.Titles(program.Get("/sources/rows")));
        Media.WaitFor(() => program.Playing() == "Second");
        // With XDG_CONFIG_HOME set to folder, the saved queue is under folder/LocalSound; its IDs,
        // mapped through Paths, must give the absolute file paths in queue order.
        var saved = JsonSerializer.Deserialize<SavedPlayQueue>(File.ReadAllText(Path.Combine(folder, "LocalSound", "playqueue.json")))!;
        Assert.Equal([first, second, third], saved.TrackIDs.Select(id => saved.Paths[id]));
    }

    /// <summary>
    /// The built program started windowless with files to play, its user and runtime folders in
    /// folder, and a client admitted through the address it logs.
    /// </summary>
    private sealed class RunningProgram : IDisposable
    {
        private readonly Process _process;
        private readonly HttpClient _client;

        private RunningProgram(Process process, HttpClient client)
        {
            _process = process;
            _client = client;
        }

        /// <summary>
        /// The "nophotino" first argument starts the program without its window; the XDG folders
        /// point at the given folder, so its settings and runtime files stay inside it.
        /// </summary>
        public static ProcessStartInfo Launch(string folder, string? bus, params string[] files)
        {
            var start = new ProcessStartInfo("dotnet", [ProgramDll(), "nophotino", .. files]) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["XDG_CONFIG_HOME"] = folder;
            start.Environment["XDG_RUNTIME_DIR"] = folder;
            start.Environment["DBUS_SESSION_BUS_ADDRESS"] = bus;
            return start;
        }

        public static RunningProgram Start(string folder, string? bus, params string[] files)
        {
            Process process = Process.Start(Launch(folder, bus, files))!;
            // Standard error is drained in the background so its pipe cannot block the program,
            // and its text is available for the exception if standard output ends first.
            Task<string> errors = process.StandardError.ReadToEndAsync();
            string splash = "";
            // Reads log lines until one holds a loopback /status/ URL; if output ends before that,
            // ReadLine returns null and the collected error output becomes the exception message.
            while (splash.Length == 0)
                splash = Regex.Match(process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(errors.Result),
                    @"http://127\.0\.0\.1:\d+/status/\S+").Value;
            // The log goes on; it must not fill the pipe.
            _ = process.StandardOutput.ReadToEndAsync();
            // BaseAddress is the full status URL, and later paths that begin with "/" resolve
            // against the host root: "/status/wake" replaces the whole status path.
            var client = new HttpClient { BaseAddress = new Uri(splash) };
            // This first GET of the logged URL must succeed before the other requests are made.
            client.GetAsync(splash).Result.EnsureSuccessStatusCode();
            return new RunningProgram(process, client);
        }

        public string Get(string url) => _client.GetStringAsync(url).Result;

        public JsonElement Status() => JsonDocument.Parse(Get("/status/wake")).RootElement;

        public JsonElement Player() => Status().GetProperty("player");

        /// <summary>
        /// The title of the track playing, else "".
        /// </summary>
        public string Playing()
        {
            // One status read serves both fields, so isPlaying and the title come from the same
            // moment.
            JsonElement status = Status();
            return status.GetProperty("player").GetProperty("isPlaying").GetBoolean()
                ? status.GetProperty("library").GetProperty("currentPlayQueueTrack").GetProperty("title").GetString()! : "";
        }

        public void Dispose()
        {
            _client.Dispose();
            // SIGTERM lets the program shut down on its own; if it has not exited after 10 s, the
            // whole process tree is killed.
            Process.Start("kill", ["-TERM", _process.Id.ToString()])!.WaitForExit();
            if (!_process.WaitForExit(10_000))
                _process.Kill(true);
            _process.Dispose();
        }
    }

    /// <summary>The program as built beside this test build (same configuration).</summary>
    private static string ProgramDll()
    {
        // Trimming the trailing separator makes the directory's Name its last segment rather than
        // an empty one.
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        DirectoryInfo root = testBin;
        // Walks up from the test output until it reaches the folder that holds LocalSound.slnx.
        while (!File.Exists(Path.Combine(root.FullName, "LocalSound.slnx")))
            root = root.Parent!;
        // Reuses the test output's configuration and framework folder names under src/bin:
        // .../bin/Debug/X becomes src/bin/Debug/X/LocalSound.dll.
        return Path.Combine(root.FullName, "src", "bin", testBin.Parent!.Name, testBin.Name, "LocalSound.dll");
    }
}
