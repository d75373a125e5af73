/*
 * Tests ripping a disc read from a temporary folder, with the MusicBrainz and Cover Art Archive
 * lookups served by a StubServer web app on a loopback port. The constructor writes three WAV
 * tracks, starts the stub and sets the environment variables before starting the AppHost, because
 * AppHost fills in a closed-port default only for variables not yet set. Dispose stops both and
 * clears those variables so later tests start without them. Post drives the rip popup's form as
 * the page does, and Rip waits until the service stops ripping, so each assertion sees finished
 * files.
 */
using System.Net;
using System.Text.RegularExpressions;
using LocalSound.Stubs;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// Rips a disc of the CD drive stand-in, three WAV tracks (CD rate) made here, named from the
/// MusicBrainz stand-in.
/// </summary>
public sealed class CdRipTests : IDisposable
{
    /// <summary>
    /// The library folder and every posted form share this pattern. With AlbumArtist Band, Album
    /// Record and the second track titled Two, it gives Band/Record/02 Two, with the track number
    /// padded to two digits.
    /// </summary>
    private const string Pattern = "{Artist}/{Album}/{NbrOnAlbum} {Title}";
    /// <summary>
    /// Dispose resets these variables. If they stayed set, AppHost would keep their values for the
    /// next test's host instead of its closed-port default, and that host would call this disposed
    /// stub.
    /// </summary>
    private static readonly string[] _stubNames = ["CdDriveStandInFolder", "MusicBrainzUrl", "CoverArtArchiveUrl"];
    /// <summary>
    /// Port 0 lets the system choose a free port, and Urls.Single() reads the chosen address back
    /// after StartAsync.
    /// </summary>
    private readonly Microsoft.AspNetCore.Builder.WebApplication _stub = StubServer.Build(["--urls", "http://127.0.0.1:0"]);
    private readonly string _drive = Directory.CreateTempSubdirectory("localsound-cd-").FullName;
    private readonly AppHost _app;
    private readonly string _library;

    public CdRipTests()
    {
        Directory.CreateDirectory(Path.Combine(_drive, "Disc"));
        // At 44100 Hz, 20, 20 and 21 seconds give the 0:20 and 0:21 durations that the popup test
        // looks for.
        foreach ((string name, double seconds) in new[] { ("01.wav", 20.0), ("02.wav", 20.0), ("03.wav", 21.0) })
            Media.WriteWav(Path.Combine(_drive, "Disc", name), seconds, 44100);
        _stub.StartAsync().Wait();
        Environment.SetEnvironmentVariable("LocalSound__CdDriveStandInFolder", _drive);
        Environment.SetEnvironmentVariable("LocalSound__MusicBrainzUrl", _stub.Urls.Single());
        Environment.SetEnvironmentVariable("LocalSound__CoverArtArchiveUrl", _stub.Urls.Single());
        _app = AppHost.Start();
        _library = Path.Combine(_app.ConfigHome, "Library");
        Directory.CreateDirectory(_library);
        // The library is made over the folder the rips target and uses the same pattern, so the
        // ripped mp3 and flac files fall inside it.
        _app.Get<ILibraryService>().CreateNew(Path.Combine(_app.ConfigHome, "test.library.json"),
            [new TracksSourceFolder { AbsoluteFolderPath = _library, IncludeExtensionWildCardList = "*.mp3, *.flac", FilePathSavePattern = Pattern }]);
    }

    public void Dispose()
    {
        // The host stops before the stub it calls.
        _app.Dispose();
        _stub.DisposeAsync().AsTask().Wait();
        foreach (string name in _stubNames)
            Environment.SetEnvironmentVariable("LocalSound__" + name, null);
    }

    private string Popup() => _app.GetString("/cdrip?path=" + Uri.EscapeDataString(_drive));

    /// <summary>
    /// Opens the popup and posts it with a button: the album, the tracks titled One, Two, Three,
    /// and the given choices.
    /// </summary>
    private string Post(string button, Dictionary<string, string> choices)
    {
        // The form's DraftKey is taken from a freshly opened popup. The \w+ match stops at the
        // closing quote.
        string key = Regex.Match(Popup(), "name=\"DraftKey\" value=\"(\\w+)\"").Groups[1].Value;
        var form = new Dictionary<string, string>(choices)
        {
            ["DraftKey"] = key, ["Button"] = button, ["AlbumArtist"] = "Band", ["Album"] = "Record", ["Year"] = "1999", ["Genre"] = "Rock",
            ["LibraryFolder"] = _library, ["FilePathSavePattern"] = Pattern,
        };
        string[] titles = ["One", "Two", "Three"];
        // Fills the indexed names that model binding reads as a list. For example, index 1 gives
        // Tracks[1].TrackIndex=2, Selected=true and Title=Two.
        for (int index = 0; index < titles.Length; index++)
            (form[$"Tracks[{index}].TrackIndex"], form[$"Tracks[{index}].Selected"], form[$"Tracks[{index}].Title"]) = ((index + 1).ToString(), "true", titles[index]);
        HttpResponseMessage answer = _app.Client.PostAsync("/cdrip", new FormUrlEncodedContent(form)).Result;
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        return answer.Content.ReadAsStringAsync().Result;
    }

    private void Rip(string format, string bitrate = "320")
    {
        Post("run", new() { ["Format"] = format, ["Mp3Bitrate"] = bitrate });
        // The post returns while the rip is still going, so this polls until IsRipping is false.
        Media.WaitFor(() => !_app.Get<ICdRipService>().IsRipping);
    }

    [Fact]
    public void TheCdShowsInTheDevicesTreeAndThePopupListsItsTracks()
    {
        // The disc folder is listed among the top folders with the optical kind.
        Assert.Contains($"data-path=\"{_drive}\" data-kind=\"optical\"", _app.GetString("/sources/computerfolders?path="));
        string popup = Popup();
        Assert.Equal(3, Regex.Matches(popup, "TrackIndex\" value=").Count);
        foreach (string cell in new[] { "value=\"Track 1\"", "value=\"Track 3\"", "<td>0:20</td>", "<td>0:21</td>" })
            Assert.Contains(cell, popup);
    }

    [Fact]
    public void TheLookupNamesTheDiscAndItsTracksFromMusicBrainz()
    {
        // The stand-in's "Paper Boats" has the disc id of tracks of 2, 3 and 4 seconds.
        foreach ((string name, double seconds) in new[] { ("01.wav", 2.0), ("02.wav", 3.0), ("03.wav", 4.0) })
            Media.WriteWav(Path.Combine(_drive, "Disc", name), seconds, 44100);
        // Posts with the lookup button and no extra choices. The answer must carry the looked-up
        // album, artist, year, genre and track values.
        string popup = Post("lookup", []);
        foreach (string value in new[] { "Paper Boats", "Mira Vale", "2019", "Folk", "Harbour", "Lantern Light", "Mira Vale feat. Tom Reed" })
            Assert.Contains($"value=\"{value}\"", popup);
        Assert.Contains("/cdrip/cover?key=", popup);
    }

    [Fact]
    public void RippingToMp3AndFlacWritesTaggedFilesAtThePatternsPaths()
    {
        // The disc is ripped once per format, so each extension has its own file at the same
        // pattern path.
        Rip("Mp3");
        Rip("Flac");
        foreach (string extension in new[] { ".mp3", ".flac" })
        {
            string file = Path.Combine(_library, "Band", "Record", "02 Two" + extension);
            using var tags = TagLib.File.Create(file);
            // The expected tags are title, album, album artist, track 2, year 1999 and a track
            // count of 3, which is the three tracks on the disc.
            Assert.Equal(("Two", "Record", "Band", 2u, 1999u, 3u), (tags.Tag.Title, tags.Tag.Album, tags.Tag.FirstAlbumArtist, tags.Tag.Track, tags.Tag.Year, tags.Tag.TrackCount));
            if (extension == ".mp3")
                Assert.Equal(320, tags.Properties.AudioBitrate);
        }
        Assert.All(_app.Get<ICdRipService>().GetStatus().Tracks, track => Assert.Equal(nameof(CdRipTrackState.Done), track.State));
        // The most recent format used is remembered in the user settings.
        Assert.Equal(CdRipFormat.Flac, _app.Get<IUserSettingsService>().UserSettings.CdRipFormat);

        // A third rip to MP3 finds the files from the first rip and marks every track Exists.
        Rip("Mp3");
        Assert.All(_app.Get<ICdRipService>().GetStatus().Tracks, track => Assert.Equal(nameof(CdRipTrackState.Exists), track.State));
    }

    [Fact]
    public void RippedFilesStayAtTheRipsPatternInAFolderThatOrganizes()
    {
        // After the library is made, its folder is switched to the {Title} pattern with organizing
        // on. The ripped file must still sit at the form's pattern.
        TracksSourceFolder folder = _app.Get<ILibraryService>().Library!.TracksSourceFolders[0];
        (folder.FilePathSavePattern, folder.OrganizeWhenTrackDataAvailable) = ("{Title}", true);
        Rip("Flac");
        Assert.True(File.Exists(Path.Combine(_library, "Band", "Record", "02 Two.flac")));
    }

    [Fact]
    public void StopLeavesTheTracksNotYetRippedAsStopped()
    {
        Post("run", new() { ["Format"] = "Mp3", ["Mp3Bitrate"] = "320" });
        // Stop is posted straight after run. The first track may already be finished, so only
        // tracks 2 and 3 are checked.
        Assert.Equal(HttpStatusCode.OK, _app.Client.PostAsync("/cdrip/stop", null).Result.StatusCode);
        Media.WaitFor(() => !_app.Get<ICdRipService>().IsRipping);
        var tracks = _app.Get<ICdRipService>().GetStatus().Tracks;
        Assert.Equal([nameof(CdRipTrackState.Stopped), nameof(CdRipTrackState.Stopped)], tracks.Skip(1).Select(track => track.State));
        Assert.False(File.Exists(Path.Combine(_library, "Band", "Record", "03 Three.mp3")));
    }

    [Fact]
    public void TheRippedTracksAppearInTheLibrary()
    {
        // The library's tracks, ordered by track number, carry the three posted titles.
        Rip("Mp3", "128");
        Assert.Equal(["One", "Two", "Three"], _app.Get<ILibraryService>().Library!.Tracks.OrderBy(track => track.NbrOnAlbum).Select(track => track.Title));
        // The library table is loaded first, and then its rows are checked for the third title.
        _app.GetString("/sources/library");
        string rows = _app.GetString("/sources/rows");
        Assert.Contains("Three", rows);
    }
}
