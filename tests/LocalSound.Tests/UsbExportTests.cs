/*
 * Exports tracks from the shared five-track test library to a folder under the host's config home,
 * then checks the written files, the playlist files and the options remembered for each
 * destination. PlayLists builds a fixed and a dynamic playlist on top of ViewsTests.Library.
 * Export posts the form and blocks until the export service stops running. Stick creates the
 * destination folder, and the tests inspect the Music folder that the export writes inside it.
 */
using System.Text.RegularExpressions;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.UserSettings;
using static LorsaLio.LocalSound.Tests.ViewsTests;

namespace LorsaLio.LocalSound.Tests;

public class UsbExportTests
{
    /// <summary>
    /// The views' library with "Road" (Anthem, Canyon, Echo) and the dynamic "Calm" (the Jazz
    /// tracks: Canyon, Delta).
    /// </summary>
    private static (PlayList Road, PlayList Calm) PlayLists(AppHost app)
    {
        ILibraryService library = Library(app);
        // Each title is mapped to its track ID with Single, in the order given, which fixes the
        // playlist order as Anthem, Canyon, Echo.
        PlayList road = library.CreatePlayList("Road", new[] { "Anthem", "Canyon", "Echo" }.Select(title => library.Library!.Tracks.Single(track => track.Title == title).ID));
        // The dynamic playlist is made through its form with one Genre rule selecting Jazz; Post
        // returns markup, so the playlist is then looked up by name.
        Post(app, "/playlist/dynamic", ("Name", "Calm"), ("Rules[0].FieldTypeNbr", ((int)FieldType.Genre).ToString()), ("Rules[0].Selected", "Jazz"), ("Button", "saveAndClose"));
        return (road, library.Library!.PlayLists.Single(playList => playList.Name == "Calm"));
    }

    /// <summary>
    /// Posts the export form; waits for the export when it started.
    /// </summary>
    private static string Export(AppHost app, string destination, params (string, string)[] options)
    {
        // The collection expression puts ExportKey and Destination in front of the caller's
        // options.
        string answer = Post(app, "/usbexport/start", [("ExportKey", "test"), ("Destination", destination), .. options]);
        // If the answer is a confirmation question and no export started, IsRunning is already
        // false and the wait returns at once.
        Media.WaitFor(() => !app.Get<IUsbExportService>().IsRunning);
        return answer;
    }

    /// <summary>
    /// CreateDirectory also returns an existing folder, so asking for the same name twice gives the
    /// same path.
    /// </summary>
    private static string Stick(AppHost app, string name = "Stick") => Directory.CreateDirectory(Path.Combine(app.ConfigHome, name)).FullName;

    [Fact]
    public void APlayListGoesToTheDeviceByThePatternWithAnM3uAndFlacAsMp3()
    {
        using var app = AppHost.Start();
        (PlayList road, _) = PlayLists(app);
        string music = Path.Combine(Stick(app), "Music");
        Export(app, Path.GetDirectoryName(music)!, ("Source", "playlists"), ("PlayListIDs", road.ID), ("FilePathSavePattern", UsbExportSettings.DefaultPattern),
            ("ConvertToMp3", "true"), ("Mp3Bitrate", "48"), ("CreatePlayListFiles", "true"));

        // The default pattern yields playlist/artist/album/two-digit number and title. For
        // example, Echo (Beta, Night, track 2) becomes Road/Beta/Night/02 Echo.mp3, and the FLAC
        // sources end in .mp3 because of ConvertToMp3.
        string[] tracks = ["Road/Alpha/Morning/01 Anthem.mp3", "Road/Alpha/Evening/01 Canyon.mp3", "Road/Beta/Night/02 Echo.mp3"];
        Assert.Equal(tracks.Append("Road.m3u").Order(), Directory.GetFiles(music, "*", SearchOption.AllDirectories).Select(file => Path.GetRelativePath(music, file)).Order());
        // The playlist file's non-comment lines are paths relative to Music, in playlist order.
        Assert.Equal(tracks, File.ReadAllLines(Path.Combine(music, "Road.m3u")).Where(line => !line.StartsWith('#')));
        // Anthem is already MP3, so it is copied byte for byte rather than re-encoded.
        Assert.Equal(File.ReadAllBytes(Path.Combine(app.ConfigHome, "Music", "a1.mp3")), File.ReadAllBytes(Path.Combine(music, tracks[0])));
        using var canyon = TagLib.File.Create(Path.Combine(music, tracks[1]));
        // Canyon was FLAC; it comes out as MP3 at the requested 48 kbit/s with its title and album
        // tags kept.
        Assert.Equal(("taglib/mp3", 48, "Canyon", "Evening"), (canyon.MimeType, canyon.Properties.AudioBitrate, canyon.Tag.Title, canyon.Tag.Album));
    }

    [Fact]
    public void ASecondExportAsksBeforeDeletingTheTrackThePlayListLost()
    {
        using var app = AppHost.Start();
        (PlayList road, _) = PlayLists(app);
        string stick = Stick(app);
        (string, string)[] options = [("Source", "playlists"), ("PlayListIDs", road.ID), ("FilePathSavePattern", "{Artist}/{Title}"), ("DeleteOthers", "true"), ("CreatePlayListFiles", "true")];
        Export(app, stick, options);
        // Without conversion, Echo keeps its FLAC extension under the {Artist}/{Title} pattern.
        string echo = Path.Combine(stick, "Music", "Beta", "Echo.flac");
        Assert.True(File.Exists(echo));

        app.GetString($"/sources/playlist?id={road.ID}");
        // Viewing the playlist first makes it the current one, so removing index 2 drops its third
        // entry, Echo.
        Post(app, "/playlist/remove", ("Indexes", "2"));
        // With DeleteOthers set, the second export answers with a confirmation that counts the one
        // orphaned file instead of deleting it.
        string question = Export(app, stick, options);
        Assert.Contains("usbExportConfirm", question);
        Assert.Contains("1 files on the destination", question);
        Assert.True(File.Exists(echo));

        // With ConfirmDelete the orphan is removed along with its now-empty Beta folder, and the
        // playlist file lists only the two remaining tracks.
        Export(app, stick, [.. options, ("ConfirmDelete", "true")]);
        Assert.False(Directory.Exists(Path.GetDirectoryName(echo)));
        Assert.True(File.Exists(Path.Combine(stick, "Music", "Alpha", "Anthem.mp3")));
        Assert.Equal(["Alpha/Anthem.mp3", "Alpha/Canyon.flac"], File.ReadAllLines(Path.Combine(stick, "Music", "Road.m3u")).Where(line => !line.StartsWith('#')));
    }

    [Fact]
    public void TheSummaryCountsAndSizesMatchWhatIsWrittenAndOverwritingIsAChoice()
    {
        using var app = AppHost.Start();
        PlayLists(app);
        string stick = Stick(app);
        (string, string)[] options = [("Source", "library"), ("FilePathSavePattern", "{Artist}/{Album}/{NbrOnAlbum} {Title}")];
        // Builds the summary query with Destination first and every value URI-escaped.
        string query = string.Join('&', options.Prepend(("Destination", stick)).Select(field => field.Item1 + "=" + Uri.EscapeDataString(field.Item2)));
        // Each summary row gives a format, a file count and a byte count; the row with an empty
        // format is the total.
        Dictionary<string, (int, long)> Summary(string extra = "") => Regex.Matches(app.GetString("/usbexport/summary?" + query + extra), "data-format=\"(\\w*)\" data-files=\"(\\d+)\" data-bytes=\"(\\d+)\"")
            .ToDictionary(match => match.Groups[1].Value, match => (int.Parse(match.Groups[2].Value), long.Parse(match.Groups[3].Value)));

        Dictionary<string, (int, long)> planned = Summary();
        Export(app, stick, options);
        // Groups the written files by upper-cased extension, so each key lines up with the
        // summary's format names.
        var written = new DirectoryInfo(Path.Combine(stick, "Music")).GetFiles("*", SearchOption.AllDirectories)
            .GroupBy(file => file.Extension.TrimStart('.').ToUpperInvariant()).ToDictionary(group => group.Key, group => (group.Count(), group.Sum(file => file.Length)));
        Assert.Equal(["FLAC", "MP3", "WAV"], written.Keys.Order());
        Assert.All(written, format => Assert.Equal(format.Value, planned[format.Key]));
        // The total row must equal all five files and the sum of their written sizes.
        Assert.Equal((5, written.Values.Sum(format => format.Item2)), planned[""]);
        Assert.Equal(5, app.Get<IUsbExportService>().GetStatus().Total.Copied);

        // After the export, a summary without overwrite still counts five files but zero bytes;
        // with OverwriteExisting the full planned total comes back.
        Assert.Equal((5, 0L), Summary()[""]);
        Assert.Equal(planned[""], Summary("&OverwriteExisting=true")[""]);
    }

    [Fact]
    public void TheOptionsAreRememberedForTheDevice()
    {
        string configHome;
        string stick;
        PlayList calm;
        using (var app = AppHost.Start())
        {
            configHome = app.ConfigHome;
            (_, calm) = PlayLists(app);
            stick = Stick(app);
            Export(app, stick, ("Source", "playlists"), ("PlayListIDs", calm.ID), ("FilePathSavePattern", "{PlaylistName}/{Title}"), ("ConvertToMp3", "true"), ("Mp3Bitrate", "256"));
            Assert.True(File.Exists(Path.Combine(stick, "Music", "Calm", "Delta.mp3")));
        }
        // A second host on the same config home reads whatever the first host saved.
        using (var again = AppHost.Start(configHome))
        {
            // The page for the earlier destination shows that export's playlist, pattern,
            // conversion and bitrate, and CopyCovers is left unchecked.
            string page = again.GetString("/usbexport?path=" + Uri.EscapeDataString(stick));
            Assert.Contains($"name=\"PlayListIDs\" value=\"{calm.ID}\" checked=\"checked\"", page);
            Assert.Contains("value=\"{PlaylistName}/{Title}\"", page);
            Assert.Contains("name=\"ConvertToMp3\" value=\"true\" checked=\"checked\"", page);
            Assert.Contains("name=\"CopyCovers\" value=\"true\" />", page);
            Assert.Contains("<option value=\"256\" selected=\"selected\">", page);

            // A destination with no saved options falls back to the default pattern and bitrate.
            string other = again.GetString("/usbexport?path=" + Uri.EscapeDataString(Stick(again, "Other")));
            Assert.Contains($"value=\"{UsbExportSettings.DefaultPattern}\"", other);
            Assert.Contains($"<option value=\"{UsbExportSettings.DefaultMp3Bitrate}\" selected=\"selected\">", other);
        }
    }
}
