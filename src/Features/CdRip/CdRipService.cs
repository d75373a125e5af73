/*
 * Keeps popup drafts of audio CDs in memory, fills them from MusicBrainz by the disc's table of
 * contents, and rips their selected tracks in the background. LookupAsync reads the drive's table
 * of contents and stores the releases found on the draft; ApplyReleaseAsync copies one release's
 * album data, track names and cover into that draft. Start checks the request under _gate, saves
 * the chosen settings, records the running request and a fresh status, then hands RunAsync to the
 * thread pool. RunAsync encodes one track at a time, reporting through SetTrack, and in its
 * finally clears the running state so another Start is accepted. GetStatus, Stop, SetTrack and
 * that finally share _gate with Start.
 */
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// Rips an audio CD into a library folder: drafts of the popup (tracks, album data, cover) named
/// from MusicBrainz by the disc id, then the chosen tracks encoded one by one in the background
/// with each track's state and progress.
/// </summary>
public class CdRipService(ILibraryService libraryService, IStatusService statusService, IMultiLanguageService multiLanguageService,
    IUserSettingsService userSettingsService, IMusicBrainzService musicBrainzService, IOptions<LocalSoundOptions> options, ILogger<CdRipService> logger) : ICdRipService
{
    /// <summary>
    /// Guards _running, _runningDraft, _stop, _status and the entries of _status.Tracks, which the
    /// background rip and request threads both touch.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by the random key CreateDraft makes; nothing in this class removes a draft.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, CdRipDraft> _drafts = new();
    private readonly CdDrives _cdDrives = new(options.Value.CdDriveStandInFolder);
    /// <summary>
    /// Non-null from Start until RunAsync's finally; while set, Start refuses with cdRip/busy.
    /// </summary>
    private CdRipRequest? _running;
    private CdRipDraft? _runningDraft;
    /// <summary>
    /// Replaced by each Start, so Stop cancels only the current rip's token.
    /// </summary>
    private CancellationTokenSource _stop = new();
    /// <summary>
    /// Starts completed so StopAndWait returns at once when no rip was ever started.
    /// </summary>
    private Task _task = Task.CompletedTask;
    /// <summary>
    /// The running or last rip's tracks.
    /// </summary>
    private StatusViewModel_CdRip _status = new();

    /// <summary>
    /// What keeps files from being written into a library folder by a pattern (the folder's own
    /// when null): a missing folder, no pattern, an unknown placeholder or a character no file name
    /// may hold; null when nothing does.
    /// </summary>
    public static string? FolderError(TracksSourceFolder folder, string? pattern, IMultiLanguageService multiLanguageService)
    {
        // The checks run in order and the first failing one gives the message, so a missing folder
        // is reported before a bad pattern.
        pattern ??= folder.FilePathSavePattern;
        if (!Directory.Exists(folder.AbsoluteFolderPath))
            return multiLanguageService.GetValue("librarySettings/pathNotFound", folder.AbsoluteFolderPath);
        if (string.IsNullOrWhiteSpace(pattern))
            return multiLanguageService.GetValue("pathPattern/missing");
        if (PathPattern.UnknownPlaceholder(pattern, false) is { } unknown)
            return multiLanguageService.GetValue("pathPattern/unknown", unknown);
        return PathPattern.InvalidCharacter(pattern, false) is { } invalid
            ? multiLanguageService.GetValue("pathPattern/invalidCharacter", invalid.ToString())
            : null;
    }

    public CdRipDraft CreateDraft(string drivePath, List<CdTrack> tracks)
    {
        // The N format gives 32 hex digits without hyphens.
        var draft = new CdRipDraft { Key = Guid.NewGuid().ToString("N"), DrivePath = drivePath, Tracks = tracks };
        _drafts[draft.Key] = draft;
        return draft;
    }

    /// <summary>
    /// A null key becomes "" because ConcurrentDictionary throws on null keys.
    /// </summary>
    public CdRipDraft? GetDraft(string key) => _drafts.GetValueOrDefault(key ?? "");

    public CdRipDraft? RunningDraft => _runningDraft;

    public CdRipRequest? RunningRequest => _running;

    public bool IsRipping => _running != null;

    /// <summary>
    /// The releases MusicBrainz knows the draft's disc by, by its disc id and table of contents;
    /// none for a disc that can't be read.
    /// </summary>
    public async Task<List<ReleaseDetail>> LookupAsync(string key, CancellationToken cancellationToken)
    {
        CdRipDraft draft = GetDraft(key) ?? throw new KeyNotFoundException(key);
        // An empty or unreadable drive returns no releases and leaves draft.Releases as it was.
        if (_cdDrives.ReadToc(draft.DrivePath) is not { } toc)
            return [];
        // Decimal numbers joined by '+': first track 1, last 3, lead-out 40000 and offsets 150,
        // 15000 and 28000 give "1+3+40000+150+15000+28000".
        string tocText = string.Join('+', new[] { toc.FirstTrack, toc.LastTrack, toc.LeadOut }.Concat(toc.TrackOffsets));
        draft.Releases = await musicBrainzService.LookupDiscAsync(toc.MusicBrainzDiscId, tocText, toc.TrackOffsets.Count, cancellationToken);
        return draft.Releases;
    }

    /// <summary>
    /// Names the draft after the release (one the lookup found, else looked up by its id): album,
    /// artist, year, genre, disc, the titles and performers of the disc's tracks, and the cover
    /// when the release has one.
    /// </summary>
    public async Task<ReleaseDetail> ApplyReleaseAsync(string key, string releaseId, CancellationToken cancellationToken)
    {
        CdRipDraft draft = GetDraft(key) ?? throw new KeyNotFoundException(key);
        // A release from the last lookup is reused; any other id costs a MusicBrainz request.
        ReleaseDetail release = draft.Releases.FirstOrDefault(release => release.Id == releaseId) ?? await musicBrainzService.LookupAsync(releaseId, cancellationToken);
        (draft.Album, draft.AlbumArtist, draft.Genre, draft.MusicBrainzReleaseId) = (release.Title, release.Artist, release.Genre, release.Id);
        (draft.Year, draft.DiscNumber, draft.DiscCount) = (release.Year > 0 ? release.Year.ToString() : "", release.DiscNumber.ToString(), release.DiscCount.ToString());
        foreach (CdTrack track in draft.Tracks)
        {
            // Tracks the release doesn't number keep whatever title and performer they had.
            if (release.DiscTracks.FirstOrDefault(named => named.Number == track.Number) is { } named)
                (track.Title, track.Performer) = (named.Title, named.Artist);
        }
        // A downloaded cover is re-encoded to JPEG before SetCover stores it; with no cover the
        // draft keeps its existing one.
        if (await musicBrainzService.DownloadCoverAsync(release.Id, release.ReleaseGroupId, cancellationToken) is { Length: > 0 } cover)
        {
            using var image = new ImageMagick.MagickImage(cover);
            SetCover(key, image.ToByteArray(ImageMagick.MagickFormat.Jpeg));
        }
        return release;
    }

    public void SetCover(string key, byte[] jpeg)
    {
        if (GetDraft(key) is { } draft)
            draft.Cover = jpeg;
    }

    /// <summary>
    /// Rips the draft's selected tracks in the background, one after another; the format, bitrate
    /// and library folder are remembered. Refused (InvalidOperationException with the reason) while
    /// another rip runs, for a library folder or pattern that can't take files, or with no track
    /// chosen.
    /// </summary>
    public void Start(CdRipRequest request)
    {
        lock (_gate)
        {
            // Builds the refusal from a localized message key.
            InvalidOperationException Refused(string key) => new(multiLanguageService.GetValue(key));
            if (_running != null)
                throw Refused("cdRip/busy");
            CdRipDraft draft = GetDraft(request.DraftKey) ?? throw Refused("cdRip/noCd");
            // Both paths are normalized before comparing; a folder whose path can't be normalized
            // never matches, and with no library or no match the request is refused.
            TracksSourceFolder folder = libraryService.Library?.TracksSourceFolders.FirstOrDefault(folder =>
                LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string path) && LibraryService.TryNormalizeFolderPath(request.LibraryFolder, out string wanted)
                && LibraryService.FolderPathComparer.Equals(path, wanted)) ?? throw Refused("usbImport/noLibrary");
            // A blank pattern in the request falls back to the folder's own pattern.
            string pattern = string.IsNullOrWhiteSpace(request.FilePathSavePattern) ? folder.FilePathSavePattern : request.FilePathSavePattern;
            if (FolderError(folder, pattern, multiLanguageService) is { } error)
                throw new InvalidOperationException(error);
            // Only selected tracks are ripped, in the draft's order.
            List<CdTrack> tracks = draft.Tracks.Where(track => track.Selected).ToList();
            if (tracks.Count == 0)
                throw Refused("cdRip/noTracks");

            // The request is rewritten with the folder's own path and the effective pattern, which
            // RunAsync then uses for target paths.
            request.LibraryFolder = folder.AbsoluteFolderPath;
            request.FilePathSavePattern = pattern;
            // Settings are saved before the rip begins, so they are kept whatever the rip's
            // outcome.
            UserSettings.UserSettings settings = userSettingsService.UserSettings;
            (settings.CdRipFormat, settings.CdRipMp3Bitrate, settings.CdRipLibraryFolder) = (request.Format, request.Mp3Bitrate, folder.AbsoluteFolderPath);
            userSettingsService.Save();
            _running = request;
            _runningDraft = draft;
            _stop = new CancellationTokenSource();
            // Each status entry is found later by track number through TrackIndex.
            _status = new StatusViewModel_CdRip
            {
                DraftKey = draft.Key,
                Running = true,
                Tracks = tracks.Select(track => new StatusViewModel_CdRipTrack { TrackIndex = track.Number, State = nameof(CdRipTrackState.Waiting), Text = StateText(CdRipTrackState.Waiting, 0, "") }).ToList(),
            };
            // The token and cover file name are captured under the lock so the background task
            // doesn't read fields a later Start replaces.
            CancellationToken stop = _stop.Token;
            string coverFileName = folder.AlbumCoverFileName;
            // Start returns without waiting; failures surface in the status and messages, not as
            // exceptions here.
            _task = Task.Run(() => RunAsync(draft, request, tracks, coverFileName, stop));
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            // Seen by RunAsync's loop condition and by the encoder's reads and writes.
            _stop.Cancel();
        }
    }

    public void StopAndWait(TimeSpan timeout)
    {
        Stop();
        // Returns after the timeout even if the rip still runs; RunAsync catches its own
        // exceptions, so nothing is rethrown here.
        Task.WaitAny([_task], timeout);
    }

    public StatusViewModel_CdRip GetStatus()
    {
        lock (_gate)
        {
            // A copy taken under the lock, so callers never see entries the rip is changing.
            return new StatusViewModel_CdRip
            {
                DraftKey = _status.DraftKey,
                Running = _status.Running,
                Tracks = _status.Tracks.Select(track => new StatusViewModel_CdRipTrack { TrackIndex = track.TrackIndex, State = track.State, Percent = track.Percent, Text = track.Text }).ToList(),
            };
        }
    }

    /// <summary>
    /// Rips track by track into the library folder at the paths its pattern gives: files already
    /// there are left unless overwriting is asked; a stopped or failed track leaves no file, nor the
    /// folders made for it.
    /// </summary>
    private async Task RunAsync(CdRipDraft draft, CdRipRequest request, List<CdTrack> tracks, string coverFileName, CancellationToken stop)
    {
        var progress = Guid.NewGuid();
        // The progress bar starts at 0 of the track count.
        statusService.AddProgress(progress, multiLanguageService.GetValue("cdRip/progress", "0", tracks.Count.ToString()), 0, "/cdrip/stop");
        int ripped = 0;
        try
        {
            // Cancellation is checked before each track; tracks never reached stay Waiting until
            // the finally marks them Stopped.
            for (int index = 0; index < tracks.Count && !stop.IsCancellationRequested; index++)
            {
                CdTrack track = tracks[index];
                string extension = CdRipEncoder.Extension(request.Format);
                string target = UsbExport.UsbExportService.TargetPath(request.LibraryFolder, request.FilePathSavePattern, TrackOf(draft, track, "track" + extension),
                    extension, null, false, multiLanguageService);
                // A kept existing file isn't counted as ripped, so the closing message becomes a
                // warning.
                if (File.Exists(target) && !request.OverwriteExisting)
                {
                    SetTrack(track.Number, CdRipTrackState.Exists, 0);
                }
                else
                {
                    SetTrack(track.Number, CdRipTrackState.Ripping, 0);
                    string? made = null;
                    // Finds the topmost missing folder: for /lib/A/B/x.mp3 with only /lib present,
                    // made is /lib/A.
                    for (string? folder = Path.GetDirectoryName(target); folder != null && !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
                        made = folder;
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                        await CdRipEncoder.RipAsync(_cdDrives.StandInTrackFile(draft.DrivePath, track.Number), draft.DrivePath, track, target, request,
                            percent => SetTrack(track.Number, CdRipTrackState.Ripping, percent), stop);
                        // The track count written is the whole disc's, not just the selected
                        // tracks.
                        CdRipEncoder.WriteTags(TrackOf(draft, track, target), draft.Tracks.Count, Number(draft.DiscCount), draft.Cover);
                        string cover = Path.Combine(Path.GetDirectoryName(target)!, coverFileName);
                        // The cover file is written once per folder, only when absent, and isn't
                        // cut short by Stop.
                        if (draft.Cover is { Length: > 0 } && coverFileName.Length > 0 && !File.Exists(cover))
                            await File.WriteAllBytesAsync(cover, draft.Cover, CancellationToken.None);
                        libraryService.AddOrRefreshTrack(new FileInfo(target), false);
                        ripped++;
                        SetTrack(track.Number, CdRipTrackState.Done, 100);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || stop.IsCancellationRequested)
                    {
                        // Reached for any failure and for cancellation by stop; another
                        // OperationCanceledException escapes to the outer catch, which ends the
                        // rip.
                        if (File.Exists(target))
                            File.Delete(target);
                        // The created folders go only if no file remains anywhere under them.
                        if (made != null && Directory.Exists(made) && !Directory.EnumerateFiles(made, "*", SearchOption.AllDirectories).Any())
                            Directory.Delete(made, true);
                        // A stopped track is left Ripping, which the finally turns into Stopped.
                        if (ex is OperationCanceledException)
                            break;
                        logger.LogWarning(ex, "Couldn't rip track {Number}", track.Number);
                        SetTrack(track.Number, CdRipTrackState.Failed, 0, ex.Message);
                    }
                }
                // Advances for kept, ripped and failed tracks alike: after 2 of 8 tracks the bar
                // is at 25.
                statusService.UpdateProgress(progress, (index + 1) * 100f / tracks.Count, multiLanguageService.GetValue("cdRip/progress", (index + 1).ToString(), tracks.Count.ToString()));
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-track handler end the whole rip.
            logger.LogError(ex, "The rip stopped");
        }
        finally
        {
            lock (_gate)
            {
                // Waiting and Ripping entries become Stopped with 0 percent.
                foreach (StatusViewModel_CdRipTrack track in _status.Tracks.Where(track => track.State is nameof(CdRipTrackState.Waiting) or nameof(CdRipTrackState.Ripping)))
                    (track.State, track.Percent, track.Text) = (nameof(CdRipTrackState.Stopped), 0, StateText(CdRipTrackState.Stopped, 0, ""));
                _status.Running = false;
                // Clearing _running lets the next Start through.
                _running = null;
                _runningDraft = null;
            }
            statusService.RemoveProgress(progress);
            // Success only when every selected track was ripped.
            statusService.AddMessage(ripped == tracks.Count ? MessageType.Success : MessageType.Warning,
                multiLanguageService.GetValue("cdRip/done", ripped.ToString(), tracks.Count.ToString()));
            if (ripped > 0)
                statusService.RefreshArea(Area.Content);
        }
    }

    private void SetTrack(int number, CdRipTrackState state, int percent, string detail = "")
    {
        lock (_gate)
        {
            StatusViewModel_CdRipTrack track = _status.Tracks.First(track => track.TrackIndex == number);
            // Skips repeated updates so listeners aren't notified when nothing changed; First
            // throws for a number without a status entry.
            if (track.State == state.ToString() && track.Percent == percent)
                return;
            (track.State, track.Percent, track.Text) = (state.ToString(), percent, StateText(state, percent, detail));
        }
        // Notified outside the lock.
        statusService.NotifyChanged();
    }

    /// <summary>
    /// The key ends with the state's name; percent and detail fill its placeholders.
    /// </summary>
    private string StateText(CdRipTrackState state, int percent, string detail) =>
        multiLanguageService.GetValue("cdRip/state/" + state, percent.ToString(), detail);

    /// <summary>
    /// The track's tags from the draft: without its own performer the album artist's.
    /// </summary>
    private static Track TrackOf(CdRipDraft draft, CdTrack track, string path)
    {
        // Trims a value; a blank one gives no names at all.
        static string[] Names(string value) => value.Trim() is { Length: > 0 } name ? [name] : [];
        // Without a performer of its own the track takes the album artist.
        return new Track
        {
            FullFilePath = path,
            Title = track.Title.Trim(),
            Performers = Names(track.Performer) is { Length: > 0 } performers ? performers : Names(draft.AlbumArtist),
            AlbumArtists = Names(draft.AlbumArtist),
            Album = draft.Album.Trim(),
            NbrOnAlbum = track.Number,
            DiscNumber = Number(draft.DiscNumber),
            Year = Number(draft.Year),
            Genres = Names(draft.Genre),
            MusicBrainzReleaseID = draft.MusicBrainzReleaseId,
        };
    }

    /// <summary>
    /// A typed number; 0 for blank or other text.
    /// </summary>
    public static int Number(string? text) => int.TryParse(text, out int number) && number > 0 ? number : 0;
}
