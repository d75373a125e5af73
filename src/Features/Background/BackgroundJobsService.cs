/*
 * Queues jobs on an unbounded channel that one worker task, started in StartAsync, reads and runs
 * one at a time. Each job runs under its own cancellation source, linked to the service's stop
 * source and kept in _current while it runs, so CancelCurrentJob ends that job alone and the
 * worker goes on to the next. Run picks the work by job type: library sync (full or delta),
 * importing the watcher's new files, log cleanup, reorganizing or rolling it back, folder covers
 * and album covers. Stopping cancels the stop source and completes the channel, so queued jobs
 * that have not started are not run.
 */
using System.Threading.Channels;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Runs the background jobs one at a time, in the order they were added, with their progress in the
/// status; the progress's cancel address cancels the running job.
/// </summary>
public class BackgroundJobsService(IServiceProvider serviceProvider, IStatusService statusService, IMultiLanguageService multiLanguageService,
    IUserSettingsService userSettingsService, MediaFolderWatcher mediaFolderWatcher, ILogger<BackgroundJobsService> logger) : IHostedService
{
    /// <summary>
    /// Passed with the sync progress so the page can cancel the running job.
    /// </summary>
    public const string CancelUrl = "/library/canceljob";

    /// <summary>
    /// Unbounded, so TryWrite only fails after StopAsync has completed the writer.
    /// </summary>
    private readonly Channel<BackgroundJob> _jobs = Channel.CreateUnbounded<BackgroundJob>();
    /// <summary>
    /// Its token ends both the reading loop and, through the linked source, the running job.
    /// </summary>
    private readonly CancellationTokenSource _stopping = new();
    /// <summary>
    /// Null between jobs, when CancelCurrentJob has nothing to cancel.
    /// </summary>
    private CancellationTokenSource? _current;
    private Task _worker = Task.CompletedTask;

    public void AddJob(BackgroundJob job)
    {
        // After stopping, TryWrite returns false and the job is dropped without notice.
        _jobs.Writer.TryWrite(job);
    }

    /// <summary>
    /// Cancels the running job; the queued ones still run.
    /// </summary>
    public void CancelCurrentJob()
    {
        _current?.Cancel();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Queued before the worker starts, so log cleanup is the first job run.
        AddJob(new BackgroundJob(BackgroundJobType.CleanupOldLogFiles));
        _worker = Task.Run(RunAsync);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _stopping.Cancel();
        _jobs.Writer.TryComplete();
        // The continuation absorbs the worker's outcome and a WaitAsync cancelled by the host's
        // token, so stopping never throws from here.
        await _worker.WaitAsync(cancellationToken).ContinueWith(_ => { });
    }

    private async Task RunAsync()
    {
        try
        {
            // The stop token makes ReadAllAsync throw once stopping begins, which the outer catch
            // takes.
            await foreach (BackgroundJob job in _jobs.Reader.ReadAllAsync(_stopping.Token))
            {
                // Cancelled by either CancelCurrentJob or stopping.
                using var current = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token);
                _current = current;
                try
                {
                    // Run is synchronous, so the worker holds this job until it ends.
                    Run(job, current.Token);
                }
                catch (OperationCanceledException) when (current.IsCancellationRequested)
                {
                    // Only a cancellation of this job's own token counts as cancelled; any other
                    // OperationCanceledException is handled as an error.
                    logger.LogInformation("Cancelled the background job {Type}", job.Type);
                }
                catch (Exception ex)
                {
                    // A failing job is reported and the loop moves on to the next job.
                    serviceProvider.GetRequiredService<IExceptionHandlerService>().HandleException(ex, logger);
                }
                finally
                {
                    // Cleared before the using disposes the source at the end of the loop body.
                    _current = null;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Stopping.
        }
    }

    private void Run(BackgroundJob job, CancellationToken cancellationToken)
    {
        // A type without a case does nothing; Data of the wrong type throws InvalidCastException,
        // which RunAsync reports.
        switch (job.Type)
        {
            case BackgroundJobType.FullSyncLibrary:
                SyncLibrary(true, cancellationToken);
                break;
            case BackgroundJobType.DeltaSyncLibrary:
                SyncLibrary(false, cancellationToken);
                break;
            case BackgroundJobType.AddNewMediaFiles:
                AddNewMediaFiles((NewMediaBatch)job.Data!, cancellationToken);
                break;
            case BackgroundJobType.CleanupOldLogFiles:
                CleanupOldLogFiles();
                break;
            case BackgroundJobType.ReorganizeFiles:
                serviceProvider.GetRequiredService<ILibraryService>().ReorganizeFiles((IReadOnlyList<string>)job.Data!, cancellationToken);
                break;
            case BackgroundJobType.ReorganizeRollback:
                serviceProvider.GetRequiredService<ILibraryService>().RollbackInterruptedReorganize((string)job.Data!, cancellationToken);
                break;
            case BackgroundJobType.FillMissingFolderCovers:
                // Without a loaded library the job does nothing.
                if (serviceProvider.GetRequiredService<ILibraryService>().Library is { } library)
                {
                    serviceProvider.GetRequiredService<ILibraryService>().FillMissingFolderCovers(library, cancellationToken);
                }
                break;
            case BackgroundJobType.FetchAlbumCover:
                FetchAlbumCover((Track)job.Data!, cancellationToken);
                break;
        }
    }

    /// <summary>
    /// A new track's album cover from MusicBrainz, as the settings allow, written as its folder's
    /// cover file; a server out of reach only leaves a line in the log.
    /// </summary>
    private void FetchAlbumCover(Track track, CancellationToken cancellationToken)
    {
        var libraryService = serviceProvider.GetRequiredService<ILibraryService>();
        UserSettings.UserSettings settings = userSettingsService.UserSettings;
        // Skipped when the track already has a cover file name or is no longer a library track.
        if (track.CoverImageFileName.Length > 0 || !libraryService.IsLibraryTrack(track.ID))
        {
            return;
        }
        try
        {
            // The async lookup is waited on, blocking the worker; cancelling throws through to
            // RunAsync.
            byte[] image = serviceProvider.GetRequiredService<IMusicBrainzService>().TryAutoCoverAsync(track.MusicBrainzReleaseID, track.Album, ReleaseQuery.AlbumArtistOf(track),
                settings.AutoFetchAlbumCoversByID, settings.AutoFetchAlbumCoversByTitleAndArtist, cancellationToken).GetAwaiter().GetResult();
            // An empty array means no image was found, so nothing is written.
            if (image.Length > 0)
            {
                libraryService.WriteFolderCover(track, image, false);
            }
        }
        catch (HttpRequestException ex)
        {
            // Only HttpRequestException is caught here; other failures reach RunAsync's handler.
            logger.LogInformation("No cover for {Folder}: {Error}", track.AbsolutePath, ex.Message);
        }
    }

    /// <summary>
    /// Reads every file of the source folders that is new or, unless full, changed since it was
    /// read or given a cover file since, and drops the tracks whose file is gone.
    /// </summary>
    private void SyncLibrary(bool full, CancellationToken cancellationToken)
    {
        var libraryService = serviceProvider.GetRequiredService<ILibraryService>();
        // No library: no progress is shown and nothing is read.
        if (libraryService.Library is not { } library)
        {
            return;
        }

        Guid progressId = Guid.NewGuid();
        statusService.AddProgress(progressId, multiLanguageService.GetValue("library/syncing"), 0, CancelUrl);
        try
        {
            // Grouping first keeps one track per path under the folder comparer, so ToDictionary
            // does not throw when two tracks share a path.
            Dictionary<string, Track> known = library.Tracks.ToList().GroupBy(track => track.FullFilePath, LibraryService.FolderPathComparer)
                .ToDictionary(group => group.Key, group => group.First(), LibraryService.FolderPathComparer);
            // DistinctBy keeps a file listed by two overlapping source folders from being read
            // twice.
            List<FileInfo> files = library.TracksSourceFolders.SelectMany(ListMediaFiles)
                .DistinctBy(file => file.FullName, LibraryService.FolderPathComparer).ToList();
            var present = new HashSet<string>(LibraryService.FolderPathComparer);
            for (int index = 0; index < files.Count; index++)
            {
                // A cancel stops mid-list: tracks read so far stay refreshed, but no tracks are
                // dropped because DeleteTracks is not reached.
                cancellationToken.ThrowIfCancellationRequested();
                FileInfo file = files[index];
                present.Add(file.FullName);
                // && binds tighter than ||, so a delta sync reads a file that is unknown, has a
                // changed write time, or whose track has no cover while its source folder names a
                // cover file that now exists in the track's folder.
                if (full || !known.TryGetValue(file.FullName, out Track? track) || track.FileModificationDateTime != file.LastWriteTime
                    || track.CoverImageFileName.Length == 0 && MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, file.FullName)?.AlbumCoverFileName is { Length: > 0 } cover
                        && File.Exists(Path.Combine(track.AbsolutePath, cover)))
                {
                    libraryService.AddOrRefreshTrack(file);
                }
                // For 50 files, after index 24 the progress is 25 * 100 / 50 = 50; with no files
                // the loop never runs, so no division by zero.
                statusService.UpdateProgress(progressId, (index + 1) * 100f / files.Count);
            }

            // Every known track whose file was not listed is dropped, including those under a
            // missing or inaccessible folder.
            libraryService.DeleteTracks(known.Values.Where(track => !present.Contains(track.FullFilePath)), false);
            // The count is taken after the drops.
            statusService.AddMessage(MessageType.Success, multiLanguageService.GetValue("library/synced", library.Tracks.Count.ToString()));
        }
        finally
        {
            // Runs on cancel or failure too, so the progress entry never stays behind.
            statusService.RemoveProgress(progressId);
            statusService.RefreshArea(Area.Sources);
            statusService.RefreshArea(Area.Content);
        }
    }

    /// <summary>
    /// The watcher's new files, each imported once its size holds; a new folder is looked at again
    /// while its files still settle.
    /// </summary>
    private void AddNewMediaFiles(NewMediaBatch batch, CancellationToken cancellationToken)
    {
        var libraryService = serviceProvider.GetRequiredService<ILibraryService>();
        // A batch from an older watcher generation is ignored.
        if (libraryService.Library is not { } library || !mediaFolderWatcher.IsCurrent(batch.Generation))
        {
            return;
        }

        // A snapshot of the paths known before this batch; the folder pass below skips them.
        var known = library.Tracks.ToList().Select(track => track.FullFilePath).ToHashSet(LibraryService.FolderPathComparer);
        int added = 0;
        foreach (string path in batch.Files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Counted only when Consider says Import and AddOrRefreshTrack returns a track.
            if (Consider(batch.Generation, new FileInfo(path)) == MediaFileReadiness.Import && libraryService.AddOrRefreshTrack(new FileInfo(path)) != null)
            {
                added++;
            }
        }

        // Both newly reported folders and those already waiting on settling files.
        foreach (string directory in batch.Directories.Concat(batch.SettlingDirectories))
        {
            TracksSourceFolder? folder = MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, directory);
            if (folder == null || !Directory.Exists(directory))
            {
                // A folder that is gone or under no source folder is forgotten.
                mediaFolderWatcher.Forget(batch.Generation, directory);
                continue;
            }

            bool settling = false;
            foreach (FileInfo file in ListMediaFiles(folder, directory))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (known.Contains(file.FullName))
                {
                    continue;
                }
                switch (Consider(batch.Generation, file))
                {
                    case MediaFileReadiness.Import:
                        // Here the file is counted without checking AddOrRefreshTrack's result.
                        libraryService.AddOrRefreshTrack(file);
                        added++;
                        break;
                    case MediaFileReadiness.Wait:
                        settling = true;
                        break;
                }
            }

            // A folder is retried only if it still has waiting files and came in as settling;
            // otherwise it is forgotten.
            if (settling && batch.SettlingDirectories.Contains(directory))
                mediaFolderWatcher.RetrySettlingDirectory(batch.Generation, directory);
            else
                mediaFolderWatcher.Forget(batch.Generation, directory);
        }

        // The message and refreshes happen only when at least one file was added.
        if (added > 0)
        {
            statusService.AddMessage(MessageType.Success, multiLanguageService.GetValue("library/added", added.ToString()));
            statusService.RefreshArea(Area.Sources);
            statusService.RefreshArea(Area.Content);
        }
    }

    private MediaFileReadiness Consider(int generation, FileInfo file)
    {
        // A vanished file is forgotten and dropped.
        if (!file.Exists)
        {
            mediaFolderWatcher.Forget(generation, file.FullName);
            return MediaFileReadiness.Drop;
        }

        bool readable;
        try
        {
            // Opening with FileShare.Read fails while another process holds the file for writing,
            // so a copy in progress counts as not readable.
            using (file.Open(FileMode.Open, FileAccess.Read, FileShare.Read)) { }
            readable = true;
        }
        catch (IOException)
        {
            readable = false;
        }
        catch (UnauthorizedAccessException)
        {
            readable = false;
        }

        // The watcher decides from the path, the current length and readability.
        MediaFileReadiness verdict = mediaFolderWatcher.Consider(generation, file.FullName, file.Length, readable);
        if (verdict == MediaFileReadiness.Import)
        {
            // Once imported, the watcher stops tracking the file.
            mediaFolderWatcher.Forget(generation, file.FullName);
        }
        return verdict;
    }

    /// <summary>
    /// The whole source folder, starting at its root.
    /// </summary>
    private static IEnumerable<FileInfo> ListMediaFiles(TracksSourceFolder folder) => ListMediaFiles(folder, folder.AbsoluteFolderPath);

    /// <summary>
    /// The files of a folder, or of one under it, that its source folder takes.
    /// </summary>
    private static IEnumerable<FileInfo> ListMediaFiles(TracksSourceFolder folder, string path)
    {
        var directory = new DirectoryInfo(path);
        // A missing folder yields no files instead of throwing.
        if (!directory.Exists)
        {
            return [];
        }

        // Recursion follows the source folder's setting; inaccessible entries are skipped rather
        // than throwing.
        var options = new EnumerationOptions { RecurseSubdirectories = folder.Recursive, IgnoreInaccessible = true };
        // Lazy, so files are listed as the caller reads them.
        return directory.EnumerateFiles("*", options).Where(file => MediaFolderWatcher.MatchesExtension(file.Name, folder.IncludeExtensionWildCardList));
    }

    /// <summary>
    /// Deletes the log files older than the days the settings keep them.
    /// </summary>
    private void CleanupOldLogFiles()
    {
        // Without the log folder there is nothing to clean.
        var folder = new DirectoryInfo(ExceptionHandlerService.ExceptionLogFile.Folder);
        if (!folder.Exists)
        {
            return;
        }

        // With 30 days kept, only files last written more than 30 days before now are deleted;
        // with 0 days, every log file older than now.
        DateTime oldest = DateTime.Now.AddDays(-userSettingsService.UserSettings.DeleteLogFilesAfterDays);
        foreach (FileInfo file in folder.EnumerateFiles("*.log").Where(file => file.LastWriteTime < oldest))
        {
            // A delete that throws ends the cleanup and is reported by RunAsync; later files stay.
            file.Delete();
        }
    }
}
