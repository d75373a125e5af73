/*
 * Checks static helpers and plain objects with no AppHost: path pattern placeholders, the media
 * folder watcher's readiness decisions and folder and extension matching, recent library trimming,
 * selection parsing, the website allow-list, /proc stat parsing and the window switch taken from
 * the arguments. MediaFolderWatcher is built with a null logger and a null second argument, and
 * only its decision methods are called.
 */
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// Rules that need no host.
/// </summary>
public class RulesTests
{
    [Fact]
    public void PathPatternFindsUnknownPlaceholdersAndFillsKnownOnes()
    {
        // Placeholders are matched regardless of case, so {artist} counts as known.
        Assert.Null(PathPattern.UnknownPlaceholder("{artist}/{Album}/{NbrOnAlbum} {Title}", false));
        Assert.Equal("{Band}", PathPattern.UnknownPlaceholder("{Artist}/{Band}", false));
        // The second argument decides whether {PlaylistName} is allowed: with false it is
        // reported, with true it passes.
        Assert.Equal("{PlaylistName}", PathPattern.UnknownPlaceholder("/{PlaylistName}/{Title}", false));
        Assert.Null(PathPattern.UnknownPlaceholder("/{PlaylistName}/{Title}", true));
        // A brace pair spanning a slash is no token.
        Assert.Null(PathPattern.UnknownPlaceholder("{Artist/Album}", false));

        // Fill turns an empty value into nothing and leaves a token with a null value as it is,
        // giving "Abba/ - {Title}".
        var values = new Dictionary<string, string> { ["{Artist}"] = "Abba", ["{Album}"] = "", ["{Title}"] = null! };
        Assert.Equal("Abba/ - {Title}", PathPattern.Fill("{Artist}/{Album} - {Title}", values));
    }

    [Fact]
    public void MediaFolderWatcherImportsAFileOnceItsSizeHoldsAndDropsStaleOrStuckOnes()
    {
        using var watcher = new MediaFolderWatcher(NullLogger<MediaFolderWatcher>.Instance, null!);
        Assert.True(watcher.IsCurrent(0));
        // The first look at a size waits, and a new size (0, then 4096) waits again. The same size
        // seen twice in a row imports, and the same file under generation 1 instead of 0 is
        // dropped.
        Assert.Equal(MediaFileReadiness.Wait, watcher.Consider(0, "/m/a.mp3", 0, true));
        Assert.Equal(MediaFileReadiness.Wait, watcher.Consider(0, "/m/a.mp3", 4096, true));
        Assert.Equal(MediaFileReadiness.Import, watcher.Consider(0, "/m/a.mp3", 4096, true));
        Assert.Equal(MediaFileReadiness.Drop, watcher.Consider(1, "/m/a.mp3", 4096, true));

        // A steady file that stays unreadable is dropped after MaxAttempts looks.
        MediaFileReadiness verdict = MediaFileReadiness.Wait;
        int looks = 0;
        // The 100-look cap ends the loop if Drop never comes.
        while (verdict == MediaFileReadiness.Wait && looks < 100)
        {
            // The last argument false marks the file as unreadable while its size stays at 10.
            verdict = watcher.Consider(0, "/m/b.mp3", 10, false);
            looks++;
        }
        Assert.Equal(MediaFileReadiness.Drop, verdict);
        // Drop comes on look MaxAttempts + 1, so the first MaxAttempts looks all wait.
        Assert.Equal(MediaFolderWatcher.MaxAttempts + 1, looks);
    }

    [Fact]
    public void MediaFolderWatcherMatchesFoldersAndExtensions()
    {
        Assert.True(MediaFolderWatcher.IsUnder("/music/a.mp3", "/music"));
        // IsUnder keeps to path segments: /music2 does not count as under /music.
        Assert.False(MediaFolderWatcher.IsUnder("/music2/a.mp3", "/music"));
        var folders = new[]
        {
            new TracksSourceFolder { AbsoluteFolderPath = "/m" },
            new TracksSourceFolder { AbsoluteFolderPath = "/m/live/" },
        };
        // The deeper folder wins for a file inside it, and its trailing slash does not stop the
        // match.
        Assert.Same(folders[1], MediaFolderWatcher.FindSourceFolder(folders, "/m/live/x.flac"));
        Assert.Same(folders[0], MediaFolderWatcher.FindSourceFolder(folders, "/m/x.flac"));
        Assert.Null(MediaFolderWatcher.FindSourceFolder(folders, "/other/x.flac"));
        // The list is split on commas, the "*." prefix is optional and case is ignored; a bare "*"
        // does not match c.wav.
        Assert.True(MediaFolderWatcher.MatchesExtension("a.MP3", "*.mp3, flac"));
        Assert.True(MediaFolderWatcher.MatchesExtension("b.flac", "*.mp3, flac"));
        Assert.False(MediaFolderWatcher.MatchesExtension("c.wav", "*.mp3, *"));
    }

    [Fact]
    public void TrimRecentLibrariesClampsTheLimit()
    {
        // A limit of 0 still keeps one path, and true reports that the list changed.
        var settings = new UserSettings { RecentLibraryLimit = 0, RecentLibraryPaths = ["a", "b"] };
        Assert.True(settings.TrimRecentLibraries());
        Assert.Equal(["a"], settings.RecentLibraryPaths);

        // A limit of 50 is capped at RecentLibraryLimitMaximum; a second trim changes nothing and
        // returns false.
        settings = new UserSettings { RecentLibraryLimit = 50, RecentLibraryPaths = Enumerable.Range(0, 25).Select(i => i.ToString()).ToList() };
        Assert.True(settings.TrimRecentLibraries());
        Assert.Equal(UserSettings.RecentLibraryLimitMaximum, settings.RecentLibraryPaths.Count);
        Assert.False(settings.TrimRecentLibraries());

        // A null list becomes empty and counts as no change.
        settings = new UserSettings { RecentLibraryPaths = null! };
        Assert.False(settings.TrimRecentLibraries());
        Assert.Empty(settings.RecentLibraryPaths);
    }

    [Fact]
    public void TrackSelectionParsingDropsWhatDoesNotParse()
    {
        Guid id = Guid.NewGuid();
        // Spaces are trimmed, and entries that do not parse or are empty are dropped; indexes keep
        // their given order, 3 then 1.
        Assert.Equal([id], TrackSelection.ParseIDs($" {id} ,nope,,"));
        Assert.Empty(TrackSelection.ParseIDs("  "));
        Assert.Equal([3, 1], TrackSelection.ParseIndexes("3, x ,1"));
        Assert.Empty(TrackSelection.ParseIndexes(null));
    }

    [Fact]
    public void FindWebsiteKnowsOnlyTheSiteAndTheCredits()
    {
        // Surrounding spaces and the case of the scheme, host and language segment are normalised
        // to the known form; http, an unknown host and a blank string give null.
        Assert.Equal(AboutViewModel.Url, AboutViewModel.FindWebsite(" HTTPS://WWW.LORSALIO.EXAMPLE "));
        Assert.Equal(AboutViewModel.Url + "/de/support", AboutViewModel.FindWebsite(AboutViewModel.Url + "/DE/support"));
        // A path on the site that is not listed, such as a news page, passes unchanged.
        Assert.Equal("https://www.lorsalio.example/news/1", AboutViewModel.FindWebsite("https://www.lorsalio.example/news/1"));
        Assert.Equal("https://musicbrainz.org/", AboutViewModel.FindWebsite("https://MusicBrainz.org/"));
        Assert.Null(AboutViewModel.FindWebsite("http://www.lorsalio.example/news/1"));
        Assert.Null(AboutViewModel.FindWebsite("https://evil.example/"));
        Assert.Null(AboutViewModel.FindWebsite(" "));
    }

    [Fact]
    public void SplashWatchdogParsesProcStatAndFindsWebKitDescendants()
    {
        // The command name may itself contain parentheses: it runs from the first "(" to the last
        // ")", followed by the state character and the parent ID 7.
        Assert.True(SplashWatchdog.TryParseStat("42 (a (b) c) S 7 42 0", out var stat));
        Assert.Equal(new SplashWatchdog.ProcStat("a (b) c", 'S', 7), stat);
        // Reversed parentheses, a two-character state and a negative parent ID are all refused.
        Assert.False(SplashWatchdog.TryParseStat("42 ) x ( S 7", out _));
        Assert.False(SplashWatchdog.TryParseStat("42 (x) SS 7", out _));
        Assert.False(SplashWatchdog.TryParseStat("42 (x) S -7", out _));

        var processes = new Dictionary<int, SplashWatchdog.ProcStat>
        {
            [10] = new("WebKitWebProcess", 'S', 1),
            [11] = new("LocalSound", 'S', 1),
            [12] = new("WebKitNetworkPr", 'S', 11),
            [13] = new("sh", 'S', 11),
            [14] = new("WebKitWebProcess", 'S', 13),
        };
        // Among the descendants of 11, the WebKit ones are 12, a direct child, and 14, reached
        // through the shell 13; 10 has parent 1 and is left out.
        Assert.Equal([12, 14], SplashWatchdog.FindWebKitDescendants(11, processes));
    }

    /// <summary>
    /// Only a first argument of "nophotino", in any case, turns the window off; the same word in a
    /// later position does not, and no arguments means a window.
    /// </summary>
    [Theory]
    [InlineData(new string[0], true)]
    [InlineData(new[] { "NoPhotino" }, false)]
    [InlineData(new[] { "/music/a.mp3", "nophotino" }, true)]
    public void UsePhotinoWindowUnlessTheFirstArgumentSaysNo(string[] args, bool windowed)
    {
        Assert.Equal(windowed, Program.UsePhotinoWindow(args));
    }
}
