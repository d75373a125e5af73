/*
 * Plans and runs one export at a time. Plan validates the request, maps each library or playlist
 * track to a target with TargetPath, and marks it copy, convert or skip. It also adds covers,
 * playlist M3U files and the deletes, and weighs the bytes against free space. TryStart plans
 * again under _gate and refuses while an export runs, on an error, or on unconfirmed deletes.
 * Otherwise it runs Run on a background task with a new CancellationTokenSource. Run updates
 * _status under _gate and reports to the status service. GetStatus hands out copies of the counts,
 * and Stop is honoured between files.
 */
using System.Diagnostics;
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbExport;

/// <summary>
/// Copies the library or chosen playlists into the export folder of a player's drive at the paths
/// the pattern gives, one file at a time in the background: converting to MP3 with lame when asked,
/// carrying folder covers, writing an M3U per playlist and, once confirmed, deleting the files
/// there that the export did not write.
/// </summary>
public class UsbExportService(ILibraryService libraryService, IStatusService statusService, IMultiLanguageService multiLanguageService,
    ILogger<UsbExportService> logger) : IUsbExportService
{
    /// <summary>
    /// The folder under the destination that the export writes into and cleans up.
    /// </summary>
    public const string ExportFolderName = "Music";

    /// <summary>
    /// What lame reads itself; FLAC is decoded by flac first.
    /// </summary>
    private static readonly string[] _lameInputs = [".wav", ".aif", ".aiff"];

    /// <summary>
    /// Guards _running, _stop, _task and _status, which TryStart, Run, Stop and GetStatus all
    /// share.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Set by TryStart and cleared in Run's finally; it is what keeps exports one at a time.
    /// </summary>
    private UsbExportRequest? _running;
    private CancellationTokenSource _stop = new();
    /// <summary>
    /// The latest run's task, which StopAndWait waits on.
    /// </summary>
    private Task _task = Task.CompletedTask;
    /// <summary>
    /// The running or last export's progress and counts.
    /// </summary>
    private StatusViewModel_UsbExport _status = new() { Total = new() };

    public bool IsRunning => _running != null;

    public UsbExportRequest? RunningRequest => _running;

    /// <summary>
    /// Reads the disk (existence, sizes, free space) but writes nothing, so it can serve as a
    /// preview; TryStart calls it again before running.
    /// </summary>
    public UsbExportPlan Plan(UsbExportRequest request, CancellationToken cancellationToken = default)
    {
        UsbExportSettings options = request.Settings;
        var plan = new UsbExportPlan { Error = Error(request) };
        if (plan.Error != null)
            return plan;
        // Error already failed when ExportFolder returns null, so root is set here.
        string root = ExportFolder(request.Destination)!;
        List<PlayList> playLists = libraryService.Library?.PlayLists.ToList() ?? [];
        // Chosen playlists are also the ones that get M3U files; a library export writes one for
        // every playlist.
        List<PlayList> chosen = options.PlayListsOnly ? playLists.Where(playList => options.PlayListIDs.Contains(playList.ID)).ToList() : playLists;
        // A library export yields each track once with no playlist. A playlist export yields each
        // track of each chosen playlist tagged with it, so a track in two playlists can get two
        // targets when the pattern uses the playlist name. A playlist whose tracks cannot be read
        // adds none.
        IEnumerable<(Track Track, PlayList? PlayList)> sources = !options.PlayListsOnly
            ? libraryService.GetLibraryTracks().Select(track => (track, (PlayList?)null))
            : chosen.SelectMany(playList => libraryService.TryGetPlayListExportTracks(playList.ID, out IReadOnlyList<Track> tracks, out _) ? tracks.Select(track => (track, (PlayList?)playList)) : []);

        // Keyed by target path with the library's folder comparer.
        var files = new Dictionary<string, UsbExportPlanFile>(LibraryService.FolderPathComparer);
        // Keyed by (playlist ID, or "" for a library export, then track ID); the M3U files are
        // built from it.
        var targets = new Dictionary<(string, Guid), string>();
        // Bytes freed by overwrites and deletes, which count toward FitsOnDestination.
        long reclaimed = 0;
        void Add(string source, string target, UsbExportAction action, long bytes, string format)
        {
            // The first source for a target wins; later ones are dropped, and their bytes are not
            // counted.
            if (files.ContainsKey(target))
                return;
            // An existing file is kept when overwriting is off: it becomes a skip of 0 bytes but
            // stays in Files, so DeleteOthers keeps it.
            if (File.Exists(target) && !options.OverwriteExisting)
                (action, bytes) = (UsbExportAction.Skip, 0);
            else if (action != UsbExportAction.Skip && File.Exists(target))
                reclaimed += new FileInfo(target).Length;
            files[target] = new UsbExportPlanFile(source, target, action, bytes, format);
        }
        foreach ((Track track, PlayList? playList) in sources)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A missing source is left out of both Files and targets, so the M3U files leave it
            // out as well.
            if (!File.Exists(track.FullFilePath))
                continue;
            string extension = Path.GetExtension(track.FullFilePath).ToLowerInvariant();
            // With ConvertToMp3, .mp3 is copied, .flac, .wav, .aif and .aiff are converted, and
            // other types such as .ogg are skipped. Without it, every file is copied.
            UsbExportAction action = !options.ConvertToMp3 || extension == ".mp3" ? UsbExportAction.Copy
                : extension == ".flac" || _lameInputs.Contains(extension) ? UsbExportAction.Convert : UsbExportAction.Skip;
            // A converted track gets the .mp3 extension, and the path is made portable.
            string target = TargetPath(root, options.FilePathSavePattern, track, action == UsbExportAction.Convert ? ".mp3" : extension, playList?.Name ?? "", true, multiLanguageService);
            // Recorded even when Add drops the file as a duplicate or a skip, so a playlist still
            // points at that target.
            targets[(playList?.ID ?? "", track.ID)] = target;
            // A conversion is estimated from kbit/s × 125 bytes per second: 240 s at 192 gives 240
            // × 192 × 125 = 5,760,000 bytes. The format is the upper-case extension, such as
            // "FLAC".
            Add(track.FullFilePath, target, action, action switch
            {
                UsbExportAction.Copy => new FileInfo(track.FullFilePath).Length,
                UsbExportAction.Convert => (long)(track.LengthSeconds * options.Mp3Bitrate * 125),
                _ => 0,
            }, extension.TrimStart('.').ToUpperInvariant());
            // A cover goes beside the track's target, and Add's check on the target keeps one copy
            // per folder.
            string cover = Path.Combine(track.AbsolutePath, track.CoverImageFileName);
            if (options.CopyCovers && track.CoverImageFileName.Length > 0 && File.Exists(cover))
                Add(cover, Path.Combine(Path.GetDirectoryName(target)!, track.CoverImageFileName), UsbExportAction.Copy, new FileInfo(cover).Length, "");
        }
        plan.Files = files.Values.ToList();

        if (options.CreatePlayListFiles)
        {
            char[] invalid = PathHelper.InvalidFileNameChars(true);
            // The M3U is named after the playlist, with invalid characters replaced, spaces
            // trimmed and trailing dots dropped, at the root. Track IDs are made distinct before
            // ToDictionary, which would throw on a repeated key. A library export looks up the
            // library targets under the "" key.
            plan.PlayListFiles = chosen.Select(playList => new UsbExportPlayListFile(playList.ID,
                Path.Combine(root, string.Concat(playList.Name.Select(c => invalid.Contains(c) ? '_' : c)).Trim().TrimEnd('.') + ".m3u"),
                playList.TrackIDs.Distinct().Where(id => targets.ContainsKey((options.PlayListsOnly ? playList.ID : "", id)))
                    .ToDictionary(id => id, id => targets[(options.PlayListsOnly ? playList.ID : "", id)]))).ToList();
        }
        // Deletes every file under root that the plan neither writes nor keeps, in ordinal order
        // so the list is stable.
        if (options.DeleteOthers && Directory.Exists(root))
        {
            var written = plan.Files.Select(file => file.Target).Concat(plan.PlayListFiles.Select(file => file.Path)).ToHashSet(LibraryService.FolderPathComparer);
            plan.Deletes = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Where(file => !written.Contains(file)).Order(StringComparer.Ordinal).ToList();
            reclaimed += plan.Deletes.Sum(file => new FileInfo(file).Length);
        }

        // Covers have an empty format and are left out of the per-format counts, though their
        // bytes count in NeededBytes.
        plan.Formats = plan.Files.Where(file => file.Format.Length > 0).GroupBy(file => file.Format).OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => new UsbExportFormatCount
            {
                Format = group.Key,
                Files = group.Count(),
                Copied = group.Count(file => file.Action == UsbExportAction.Copy),
                Converted = group.Count(file => file.Action == UsbExportAction.Convert),
                Skipped = group.Count(file => file.Action == UsbExportAction.Skip),
                Bytes = group.Sum(file => file.Bytes),
            }).ToList();
        plan.NeededBytes = plan.Files.Sum(file => file.Bytes);
        plan.FreeBytes = FreeBytes(root);
        // Example: 10 GB needed, 4 GB free and 7 GB freed by overwrites and deletes fit, since 10
        // ≤ 11.
        plan.FitsOnDestination = plan.NeededBytes <= plan.FreeBytes + reclaimed;
        return plan;
    }

    /// <summary>
    /// Does not start while deletes wait for the user's confirmation, nor when the request has an
    /// error (which its plan tells).
    /// </summary>
    public bool TryStart(UsbExportRequest request, out int deletesToConfirm)
    {
        deletesToConfirm = 0;
        lock (_gate)
        {
            // Plan runs while _gate is held, so GetStatus and Stop wait for it, and two calls
            // cannot both start.
            if (_running != null)
                return false;
            UsbExportPlan plan = Plan(request);
            // With ConfirmDelete, deletes are allowed; otherwise their count goes back so the
            // caller can ask the user.
            deletesToConfirm = request.ConfirmDelete ? 0 : plan.Deletes.Count;
            if (plan.Error != null || deletesToConfirm > 0)
                return false;

            _running = request;
            _stop = new CancellationTokenSource();
            // The formats start from the plan's files and bytes with zero results; Total is summed
            // later in GetStatus.
            _status = new StatusViewModel_UsbExport
            {
                ExportKey = request.ExportKey,
                Running = true,
                Text = multiLanguageService.GetValue("usbExport/progress", "0", plan.Files.Count.ToString()),
                Formats = plan.Formats.Select(format => new UsbExportFormatCount { Format = format.Format, Files = format.Files, Bytes = format.Bytes }).ToList(),
            };
            // Read inside the lock, so Run keeps this run's token even after a later TryStart
            // replaces _stop.
            CancellationToken stop = _stop.Token;
            _task = Task.Run(() => Run(request, plan, stop));
            return true;
        }
    }

    /// <summary>
    /// With nothing running, this cancels the last run's token.
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            _stop.Cancel();
        }
    }

    /// <summary>
    /// Returns after the run ends or the timeout passes, whichever comes first; WaitAny does not
    /// rethrow the task's exception.
    /// </summary>
    public void StopAndWait(TimeSpan timeout)
    {
        Stop();
        Task.WaitAny([_task], timeout);
    }

    /// <summary>
    /// Copies are returned so a caller never sees Run change the counts it holds; Total is summed
    /// from those copies.
    /// </summary>
    public StatusViewModel_UsbExport GetStatus()
    {
        lock (_gate)
        {
            List<UsbExportFormatCount> formats = _status.Formats.Select(format => new UsbExportFormatCount
            {
                Format = format.Format, Files = format.Files, Copied = format.Copied, Converted = format.Converted,
                Skipped = format.Skipped, Failed = format.Failed, Bytes = format.Bytes,
            }).ToList();
            return new StatusViewModel_UsbExport
            {
                ExportKey = _status.ExportKey, Running = _status.Running, Percent = _status.Percent, Text = _status.Text,
                Formats = formats, Total = UsbExportFormatCount.Sum(formats),
            };
        }
    }

    /// <summary>
    /// The file's path under root: the pattern filled with the track's tags (unknown artist and
    /// album named so), names made safe (for any system when portable), blank folders dropped, and
    /// the given extension.
    /// </summary>
    public static string TargetPath(string root, string pattern, Track track, string extension, string? playListName, bool portable, IMultiLanguageService multiLanguageService)
    {
        // Slashes are added so a tag value cannot create folder levels; the pattern's own
        // separators are split after filling.
        char[] invalid = [.. PathHelper.InvalidFileNameChars(portable), '/', '\\'];
        // Trims the value and replaces invalid characters with '_'; a blank value becomes the
        // localized unknown text, or "" when no key is given.
        string Name(string? value, string unknownKey = "") => value?.Trim() is { Length: > 0 } text
            ? string.Concat(text.Select(c => invalid.Contains(c) ? '_' : c))
            : unknownKey.Length > 0 ? multiLanguageService.GetValue(unknownKey) : "";
        // Placeholder keys match case-insensitively. A track number of 3 becomes "03", and 0
        // leaves it empty; a blank title falls back to the file name.
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [PathPattern.Performer] = Name(track.Performers.FirstOrDefault(), "content/unknownArtist"),
            [PathPattern.Artist] = Name(LibraryService.ArtistOf(track), "content/unknownArtist"),
            [PathPattern.Album] = Name(track.Album, "content/unknownAlbum"),
            [PathPattern.NbrOnAlbum] = track.NbrOnAlbum > 0 ? track.NbrOnAlbum.ToString("00") : "",
            [PathPattern.Disc] = track.DiscNumber > 0 ? track.DiscNumber.ToString() : "",
            [PathPattern.Title] = Name(track.Title.Length > 0 ? track.Title : Path.GetFileNameWithoutExtension(track.FullFilePath)),
            [PathPattern.Genre] = Name(track.Genres.FirstOrDefault()),
            [PathPattern.Year] = track.Year > 0 ? track.Year.ToString() : "",
            [PathPattern.Composer] = Name(track.Composers.FirstOrDefault()),
            [PathPattern.Format] = extension.TrimStart('.').ToLowerInvariant(),
            [PathPattern.PlaylistName] = Name(playListName),
        };
        // Example: a filled pattern "Artist//05 Song." splits into "Artist", "" and "05 Song." and
        // becomes "Artist" and "05 Song" once the blank part and trailing dot are dropped.
        string[] parts = PathPattern.Fill(pattern, values).Split('/', '\\').Select(part => part.Trim().TrimEnd('.')).Where(part => part.Length > 0).ToArray();
        // The extension is appended after Combine, so the last part is the file name.
        return Path.Combine([root, .. parts]) + extension;
    }

    /// <summary>
    /// Deletes (when confirmed), then writes file by file, stopping between files when asked, then
    /// the playlist files.
    /// </summary>
    private void Run(UsbExportRequest request, UsbExportPlan plan, CancellationToken stop)
    {
        UsbExportSettings options = request.Settings;
        var progress = Guid.NewGuid();
        // Carries the stop link; finally removes it.
        statusService.AddProgress(progress, _status.Text, 0, "/usbexport/stop");
        string root = ExportFolder(request.Destination)!;
        try
        {
            // Deletes need both DeleteOthers and confirmation.
            foreach (string file in options.DeleteOthers && request.ConfirmDelete ? plan.Deletes : [])
            {
                File.Delete(file);
                // Walks up and removes folders left empty, stopping at the root itself: deleting
                // root/A/B/x.mp3 removes B, then A if empty.
                for (string? folder = Path.GetDirectoryName(file); folder != null && folder.Length > root.Length && !Directory.EnumerateFileSystemEntries(folder).Any(); folder = Path.GetDirectoryName(folder))
                    Directory.Delete(folder);
            }
            // Stop is checked before each file, so the file in hand always finishes.
            for (int index = 0; index < plan.Files.Count && !stop.IsCancellationRequested; index++)
            {
                UsbExportPlanFile file = plan.Files[index];
                // The counter follows the planned action and is swapped for Failed if the write
                // throws.
                Action<UsbExportFormatCount> counted = file.Action switch
                {
                    UsbExportAction.Copy => format => format.Copied++,
                    UsbExportAction.Convert => format => format.Converted++,
                    _ => format => format.Skipped++,
                };
                // Only the listed I/O, process and tag exceptions mark one file as failed; any
                // other ends the export in the outer catch.
                try
                {
                    if (file.Action != UsbExportAction.Skip)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file.Target)!);
                        // Writing to ".part" and then moving it over the target means an
                        // interrupted write never leaves a partial file under the target name.
                        if (file.Action == UsbExportAction.Copy)
                            File.Copy(file.Source, file.Target + ".part", true);
                        else
                            Convert(file.Source, file.Target + ".part", options.Mp3Bitrate, options.CopyCovers);
                        File.Move(file.Target + ".part", file.Target, true);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.ComponentModel.Win32Exception
                    or TagLib.UnsupportedFormatException or TagLib.CorruptFileException)
                {
                    logger.LogWarning(ex, "Couldn't export {File}", file.Source);
                    // Removes any partial output of the failed file.
                    File.Delete(file.Target + ".part");
                    counted = format => format.Failed++;
                }

                lock (_gate)
                {
                    // Covers have no format entry, so they change no counts.
                    if (_status.Formats.FirstOrDefault(format => format.Format == file.Format) is { } format)
                        counted(format);
                    // Integer percent: after the first of 3 files, 1 × 100 / 3 = 33.
                    _status.Percent = (index + 1) * 100 / plan.Files.Count;
                    _status.Text = multiLanguageService.GetValue("usbExport/progress", (index + 1).ToString(), plan.Files.Count.ToString());
                }
                statusService.UpdateProgress(progress, _status.Percent, _status.Text);
            }
            // A stopped export writes no playlist files.
            foreach (UsbExportPlayListFile playList in stop.IsCancellationRequested ? [] : plan.PlayListFiles)
            {
                Directory.CreateDirectory(root);
                // The selector gives a track's target only when it was planned and now exists on
                // disk, and null otherwise, so failed or skipped-and-absent files are not listed.
                PlayListController.WriteM3u(libraryService, playList.PlayListID, playList.Path, out _,
                    track => playList.Targets.TryGetValue(track.ID, out string? target) && File.Exists(target) ? target : null);
            }
        }
        catch (Exception ex)
        {
            // Any other error ends the run here, and finally still reports it.
            logger.LogError(ex, "The export stopped");
        }
        finally
        {
            UsbExportFormatCount total;
            lock (_gate)
            {
                // Cleared under the lock, so TryStart can start a new export from here on.
                _status.Running = false;
                total = UsbExportFormatCount.Sum(_status.Formats);
                _running = null;
            }
            statusService.RemoveProgress(progress);
            // A warning when any file failed or the user stopped the export, with counts of files
            // written, skipped and failed.
            statusService.AddMessage(total.Failed > 0 || stop.IsCancellationRequested ? MessageType.Warning : MessageType.Success,
                multiLanguageService.GetValue("usbExport/done", (total.Copied + total.Converted).ToString(), total.Skipped.ToString(), total.Failed.ToString()));
        }
    }

    /// <summary>
    /// Encodes the file to MP3 at the bitrate with lame (FLAC decoded by flac on the way), then
    /// gives it the source's tags, and its pictures when covers are wanted.
    /// </summary>
    private static void Convert(string source, string target, int bitrate, bool covers)
    {
        // For FLAC, lame reads standard input ("-"); the other inputs are passed by path.
        bool flac = Path.GetExtension(source).Equals(".flac", StringComparison.OrdinalIgnoreCase);
        using Process encoder = Process.Start(new ProcessStartInfo("lame", ["--quiet", "-b", bitrate.ToString(), flac ? "-" : source, target]) { RedirectStandardInput = flac })!;
        if (flac)
        {
            using Process decoder = Process.Start(new ProcessStartInfo("flac", ["-d", "-c", "-s", source]) { RedirectStandardOutput = true })!;
            // Pipes flac's decoded output into lame, then closes lame's input so it sees the end
            // and finishes.
            decoder.StandardOutput.BaseStream.CopyTo(encoder.StandardInput.BaseStream);
            encoder.StandardInput.Close();
            decoder.WaitForExit();
            if (decoder.ExitCode != 0)
                throw new IOException($"flac couldn't decode {source}");
        }
        encoder.WaitForExit();
        if (encoder.ExitCode != 0)
            throw new IOException($"lame couldn't encode {source}");

        using TagLib.File from = TagLib.File.Create(source);
        using TagLib.File to = TagLib.File.Create(target, "taglib/mp3", TagLib.ReadStyle.Average);
        // Tags are copied after encoding; pictures are cleared when covers are not wanted.
        from.Tag.CopyTo(to.Tag, true);
        to.Tag.Pictures = covers ? from.Tag.Pictures : [];
        to.Save();
    }

    /// <summary>
    /// Null when the request can be planned: a library, a destination folder outside the library's
    /// folders, a pattern with known placeholders and portable characters, and a playlist at least.
    /// </summary>
    private string? Error(UsbExportRequest request)
    {
        UsbExportSettings options = request.Settings;
        string? pattern = options.FilePathSavePattern;
        string? root = ExportFolder(request.Destination);
        // Checks run in order, and the first that fails gives the message. A destination is
        // refused when its export folder and any library folder lie under one another.
        return !libraryService.HasLibrary ? multiLanguageService.GetValue("usbExport/noLibrary")
            : root == null || !Directory.Exists(request.Destination) ? multiLanguageService.GetValue("usbExport/noDestination")
            : libraryService.Library!.TracksSourceFolders.ToList().Any(folder => LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string library)
                && (MediaFolderWatcher.IsUnder(library, root) || MediaFolderWatcher.IsUnder(root, library))) ? multiLanguageService.GetValue("usbExport/libraryDestination")
            : string.IsNullOrWhiteSpace(pattern) ? multiLanguageService.GetValue("pathPattern/missing")
            : PathPattern.UnknownPlaceholder(pattern, true) is { } unknown ? multiLanguageService.GetValue("pathPattern/unknown", unknown)
            : PathPattern.InvalidCharacter(pattern, true) is { } invalid ? multiLanguageService.GetValue("pathPattern/invalidCharacter", invalid.ToString())
            : options.PlayListsOnly && options.PlayListIDs.Count == 0 ? multiLanguageService.GetValue("usbExport/noPlayLists")
            : options.ConvertToMp3 && !CdRipEncoder.Mp3Bitrates.Contains(options.Mp3Bitrate) ? multiLanguageService.GetValue("usbExport/bitrate")
            : null;
    }

    /// <summary>
    /// The export folder under the destination; null for a malformed destination.
    /// </summary>
    public static string? ExportFolder(string? destination) =>
        LibraryService.TryNormalizeFolderPath(destination, out string folder) ? Path.Combine(folder, ExportFolderName) : null;

    private static long FreeBytes(string root)
    {
        try
        {
            // Before the export folder exists, the destination's drive is measured instead.
            return new DriveInfo(Directory.Exists(root) ? root : Path.GetDirectoryName(root)!).AvailableFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // An unreadable drive reports 0 free bytes, so the plan fits only if the freed bytes
            // cover it.
            return 0;
        }
    }
}
