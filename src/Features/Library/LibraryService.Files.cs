/*
 * Keeps the library's track files where their source folder's path pattern puts them, and keeps
 * the folders' cover files in step. A single track goes through PatternPath, MoveFile, CarryCovers
 * and RemoveEmptiedFolders, then Save. A whole run starts in QueueReorganize: it plans, sets
 * _reorganizing and the cancel source under _libraryGate, locks the status and queues a
 * ReorganizeFiles job. ReorganizeFiles plans again and appends a journal entry before each step,
 * so RollbackInterruptedReorganize can walk the journal backwards after a cancel, a failure or a
 * stop with the program. FillMissingFolderCovers turns embedded pictures into cover files through
 * IsAlbumFolder and WriteCover.
 */
using ImageMagick;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using Entry = LorsaLio.LocalSound.Features.Library.ReorganizeJournalEntryType;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The library's files: moving tracks where their folder's pattern puts them, reorganizing whole
/// media folders under a journal that undoes a run cut short, and folder covers.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// The cancel address of the run's progress, which the lock's cancel button posts to.
    /// </summary>
    public const string CancelReorganizeUrl = "/library/cancelreorganize";

    /// <summary>
    /// One id for the whole run's progress entry, so ReorganizeFiles updates and removes the entry
    /// that QueueReorganize added.
    /// </summary>
    private readonly Guid _reorganizeProgressId = Guid.NewGuid();
    /// <summary>
    /// Volatile because IsReorganizing reads it from other threads while background jobs set it. It
    /// is set on queueing, at run start and at rollback, and cleared in their finally blocks.
    /// </summary>
    private volatile bool _reorganizing;
    /// <summary>
    /// Made under _libraryGate by QueueReorganize, or by ReorganizeFiles when none exists. Null
    /// between runs, so CancelReorganize then does nothing.
    /// </summary>
    private CancellationTokenSource? _reorganizeCancel;

    public bool IsReorganizing => _reorganizing;

    /// <summary>
    /// One fixed file in the user folder. A file still there at the next start means a run did not
    /// finish.
    /// </summary>
    public static string ReorganizeJournalPath => Path.Combine(UserSettingsService.GetUserFolder(), ReorganizeJournal.FileName);

    #region Pattern

    /// <summary>
    /// Where the folder's pattern puts the track; null when the folder has no pattern, or the
    /// track's data leaves one of the pattern's placeholders empty.
    /// </summary>
    public static string? PatternPath(Track track, TracksSourceFolder folder) =>
        FillPattern(track, folder, folder.FilePathSavePattern) is { } path ? path + Path.GetExtension(track.FullFilePath) : null;

    /// <summary>
    /// The pattern filled with the track's data under the folder, without the file's extension.
    /// </summary>
    private static string? FillPattern(Track track, TracksSourceFolder folder, string? pattern)
    {
        // A blank pattern, or a media folder path that does not normalize, gives no path.
        if (string.IsNullOrWhiteSpace(pattern) || !TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string root))
        {
            return null;
        }

        // Keys are compared without case. A missing tag gives null. The performer falls back to
        // the first album artist. The track number is padded to two digits (3 gives "03", 123
        // stays "123"), and zero or less counts as missing.
        var values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
        {
            [PathPattern.Performer] = NamePart(track.Performers.FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? track.AlbumArtists.FirstOrDefault()),
            [PathPattern.Artist] = NamePart(ArtistOf(track)),
            [PathPattern.Album] = NamePart(track.Album),
            [PathPattern.NbrOnAlbum] = track.NbrOnAlbum > 0 ? track.NbrOnAlbum.ToString("00") : null,
            [PathPattern.Disc] = track.DiscNumber > 0 ? track.DiscNumber.ToString() : null,
            [PathPattern.Title] = NamePart(track.Title),
            [PathPattern.Genre] = NamePart(track.Genres.FirstOrDefault()),
            [PathPattern.Year] = track.Year > 0 ? track.Year.ToString() : null,
            [PathPattern.Composer] = NamePart(track.Composers.FirstOrDefault()),
            [PathPattern.Format] = NamePart(Path.GetExtension(track.FullFilePath).TrimStart('.').ToLowerInvariant()),
        };
        // The normalized root goes first, so the result is an absolute path under the media
        // folder.
        var parts = new List<string> { root };
        // Both separators split the pattern, so it may use either.
        foreach (string part in pattern.Split('/', '\\'))
        {
            // If a filled part still contains any track placeholder, the whole path is given up
            // rather than making a file or folder with a placeholder in its name.
            string filled = PathPattern.Fill(part, values!).Trim();
            if (PathPattern.TrackPlaceholders.Any(placeholder => PathPattern.Contains(filled, placeholder)))
            {
                return null;
            }
            // Parts that trim to nothing are dropped, so no empty folder level is made.
            if (filled.Length > 0)
            {
                parts.Add(filled);
            }
        }
        // A pattern that filled to nothing but the root gives null, so a track is never aimed at
        // the media folder itself.
        return parts.Count > 1 ? Path.Combine([.. parts]) : null;
    }

    /// <summary>
    /// A tag value as part of a file name: characters no file name may hold become "_"; null when blank.
    /// </summary>
    private static string? NamePart(string? value)
    {
        char[] invalid = PathHelper.InvalidFileNameChars(false);
        // Slashes are replaced too, so a tag cannot add folder levels: "AC/DC" becomes "AC_DC".
        // Trailing dots and spaces are cut, so "Live ..." becomes "Live".
        string part = new string((value ?? "").Trim().Select(c => invalid.Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray()).TrimEnd('.', ' ');
        return part.Length > 0 ? part : null;
    }

    /// <summary>
    /// True when the track is where its folder's pattern puts it, moved there if need be; false
    /// when its data does not fill the pattern or another file holds the place.
    /// </summary>
    public bool RenameAndMoveTrackByFilePathSavePattern(Track track)
    {
        // False when there is no library, when the track lies in no source folder, or when the
        // pattern cannot be filled.
        if (Library is not { } library || MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, track.FullFilePath) is not { } folder
            || PatternPath(track, folder) is not { } target)
        {
            return false;
        }
        // A track that is already in place counts as success, with nothing moved or saved.
        if (FolderPathComparer.Equals(target, track.FullFilePath))
        {
            return true;
        }
        // The result is not checked because PatternPath succeeded just above, and it needs this
        // same normalization.
        TryNormalizeFolderPath(folder.AbsoluteFolderPath, out string root);
        // Never overwrites another file, and needs the file itself to exist. A non-recursive
        // folder only takes targets directly in its root.
        if (File.Exists(target) || !File.Exists(track.FullFilePath) || (!folder.Recursive && !FolderPathComparer.Equals(Path.GetDirectoryName(target), root)))
        {
            return false;
        }

        // The old path is kept for carrying the cover and for clearing the folders left empty.
        string from = track.FullFilePath;
        MoveFile(from, target);
        track.FullFilePath = target;
        // A single move keeps no journal, so it has nothing to undo from.
        CarryCovers(library, [(track, from)], null);
        // The old folder is climbed up to the root. A folder left holding only its cover is
        // deleted along with the cover.
        RemoveEmptiedFolders([root], [Path.GetDirectoryName(from)!], true, null);
        _statusService.RefreshTrack(track);
        Save();
        return true;
    }

    /// <summary>
    /// Moves a new track where its folder's pattern puts it, when the folder asks for that and the
    /// track's data fills the pattern.
    /// </summary>
    private void OrganizeNewTrack(Track track)
    {
        if (MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders, track.FullFilePath) is { OrganizeWhenTrackDataAvailable: true })
        {
            RenameAndMoveTrackByFilePathSavePattern(track);
        }
    }

    /// <summary>
    /// File.Move without overwrite throws when the target exists. Callers check for that first.
    /// </summary>
    private static void MoveFile(string from, string to)
    {
        // Creates the whole chain of missing target folders.
        Directory.CreateDirectory(Path.GetDirectoryName(to)!);
        MusicFileWrites.Shared.Run(() => File.Move(from, to));
    }

    /// <summary>
    /// Takes each old folder's cover along with its moved tracks: moved into the last new folder
    /// when the old folder keeps no track, copied into the others that have none.
    /// </summary>
    private void CarryCovers(Library library, List<(Track Track, string From)> moved, string? journal)
    {
        // Grouping by old folder handles each folder's cover once, however many of its tracks
        // moved.
        foreach (var group in moved.GroupBy(move => Path.GetDirectoryName(move.From)!, FolderPathComparer))
        {
            // The cover name comes from the settings of the old folder's source folder. Without
            // one, or without that file, the group is skipped.
            string name = MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, group.Key)?.AlbumCoverFileName ?? "";
            string cover = Path.Combine(group.Key, name);
            if (name.Length == 0 || !File.Exists(cover))
            {
                continue;
            }

            // Uses the tracks' new folders, since FullFilePath is already updated. Folders that
            // already hold a file of that name are left alone.
            List<string> targets = group.Select(move => move.Track.AbsolutePath).Distinct(FolderPathComparer)
                .Where(folder => !File.Exists(Path.Combine(folder, name))).ToList();
            bool keepsTracks;
            lock (_libraryGate)
            {
                // Moved tracks already carry their new paths, so this only finds tracks that
                // stayed in the old folder.
                keepsTracks = library.Tracks.Any(track => FolderPathComparer.Equals(track.AbsolutePath, group.Key));
            }
            for (int index = 0; index < targets.Count; index++)
            {
                string to = Path.Combine(targets[index], name);
                // Example: tracks went to folders A and B. If nothing stays behind, the cover is
                // copied to A and moved to B; if a track stays, it is copied to both. With no
                // targets the cover stays where it is.
                bool move = !keepsTracks && index == targets.Count - 1;
                if (journal != null)
                {
                    // Journaled before the file operation, so a rollback can undo a step even if
                    // the program stops during it.
                    ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = move ? Entry.CoverMove : Entry.CoverCopy, From = cover, To = to });
                }
                if (move)
                    File.Move(cover, to);
                else
                    File.Copy(cover, to);
            }
            foreach (var (track, _) in group)
            {
                // Each moved track's cover name is set from whether its new folder now holds the
                // file.
                track.CoverImageFileName = File.Exists(Path.Combine(track.AbsolutePath, name)) ? name : "";
            }
        }
    }

    /// <summary>
    /// Deletes the folders left empty, up to their media folder; with removeCovers a folder holding
    /// nothing but its cover file goes too.
    /// </summary>
    private void RemoveEmptiedFolders(IReadOnlyList<string> roots, IEnumerable<string> folders, bool removeCovers, string? journal)
    {
        // Each distinct start folder is climbed toward its root. Example: root /m, start /m/A/B. B
        // is deleted if empty, then A, and the climb stops at /m, which is never deleted.
        foreach (string start in folders.Distinct(FolderPathComparer))
        {
            for (string? folder = start; folder != null && Directory.Exists(folder)
                && roots.Any(root => MediaFolderWatcher.IsUnder(folder, root) && !FolderPathComparer.Equals(folder, root)); folder = Path.GetDirectoryName(folder))
            {
                string[] entries = Directory.GetFileSystemEntries(folder);
                string coverName = MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders, folder)?.AlbumCoverFileName ?? "";
                // Only a single entry that is a file with the cover name counts as a leftover
                // cover.
                bool onlyCover = removeCovers && entries.Length == 1 && coverName.Length > 0 && File.Exists(entries[0])
                    && FolderPathComparer.Equals(Path.GetFileName(entries[0]), coverName);
                // The first folder that holds something else stops the climb, since its parents
                // hold it too.
                if (entries.Length > 0 && !onlyCover)
                {
                    break;
                }
                if (onlyCover)
                {
                    if (journal != null)
                    {
                        // Written after the commit during a run, so a later rollback sees the
                        // commit and leaves these deletions as they are.
                        ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = Entry.CoverRemoved, From = entries[0] });
                    }
                    File.Delete(entries[0]);
                }
                // Non-recursive delete, so only a folder that is empty by now goes.
                Directory.Delete(folder);
            }
        }
    }

    #endregion

    #region Reorganize

    /// <summary>
    /// Every media folder with its counts and conflicts; the moves of the selected ones that are
    /// available.
    /// </summary>
    public ReorganizePlan PlanReorganize(IEnumerable<string> selectedFolderPaths)
    {
        // With no library the plan is empty: no folders, no moves.
        var plan = new ReorganizePlan();
        if (Library is not { } library)
        {
            return plan;
        }

        var selected = selectedFolderPaths.ToHashSet(FolderPathComparer);
        List<Track> tracks;
        lock (_libraryGate)
        {
            // A snapshot taken under the gate, so planning does not hold the lock while it touches
            // the disk.
            tracks = library.Tracks.ToList();
        }
        // Shared across all available folders. A second track aimed at the same file becomes a
        // conflict, even when the first track lies in an unselected folder.
        var targets = new HashSet<string>(FolderPathComparer);
        foreach (TracksSourceFolder source in library.TracksSourceFolders)
        {
            var folder = new ReorganizePlanFolder
            {
                Path = source.AbsoluteFolderPath,
                Pattern = source.FilePathSavePattern,
                State = !Directory.Exists(source.AbsoluteFolderPath) ? ReorganizeFolderState.Missing
                    : !source.Recursive ? ReorganizeFolderState.NotRecursive : ReorganizeFolderState.Available,
            };
            // Only an available folder can be selected, whatever the caller passed.
            folder.Selected = folder.State == ReorganizeFolderState.Available && selected.Contains(folder.Path);
            plan.Folders.Add(folder);
            // Missing and non-recursive folders are still listed with their state, but get no
            // counts.
            if (folder.State != ReorganizeFolderState.Available || !TryNormalizeFolderPath(folder.Path, out string root))
            {
                continue;
            }

            // A track belongs to the source folder that FindSourceFolder picks for it, compared by
            // reference.
            foreach (Track track in tracks.Where(track => MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, track.FullFilePath) == source))
            {
                // Tracks whose data does not fill the pattern are left out of every count.
                if (PatternPath(track, source) is not { } to)
                {
                    continue;
                }
                if (FolderPathComparer.Equals(to, track.FullFilePath))
                {
                    folder.InPlace++;
                }
                else if (File.Exists(to) || !targets.Add(to))
                {
                    // A conflict is a target that already exists on disk or that another track
                    // already claimed in this plan.
                    folder.Conflicts++;
                    plan.Conflicts.Add(new ReorganizeConflict
                    {
                        Root = folder.Path,
                        Track = track,
                        To = to,
                        RelativeFrom = Path.GetRelativePath(root, track.FullFilePath),
                        RelativeTo = Path.GetRelativePath(root, to),
                    });
                }
                else
                {
                    // Counted for every available folder, but only selected folders add moves.
                    folder.ToMove++;
                    if (folder.Selected)
                    {
                        plan.Moves.Add(new ReorganizeMove { Root = folder.Path, Track = track, From = track.FullFilePath, To = to });
                    }
                }
            }
        }
        return plan;
    }

    /// <summary>
    /// Locks the page and queues the run; false while one runs or when the folders have nothing to move.
    /// </summary>
    public bool QueueReorganize(IReadOnlyList<string> folderPaths)
    {
        // Planned outside the lock. A call with nothing to move returns false even while a run
        // goes on.
        if (PlanReorganize(folderPaths).Moves.Count == 0)
        {
            return false;
        }
        lock (_libraryGate)
        {
            // Checked and set under the gate, so two callers cannot both start a run.
            if (_reorganizing)
            {
                return false;
            }
            _reorganizing = true;
            _reorganizeCancel = new CancellationTokenSource();
        }
        _statusService.SetLock(_multiLanguageService.GetValue("reorganize/title"), _multiLanguageService.GetValue("reorganize/running"), 0, true);
        _statusService.AddProgress(_reorganizeProgressId, _multiLanguageService.GetValue("reorganize/running"), 0, CancelReorganizeUrl);
        // The job gets its own copy of the folder list.
        _serviceProvider.GetRequiredService<BackgroundJobsService>().AddJob(new BackgroundJob(BackgroundJobType.ReorganizeFiles, folderPaths.ToList()));
        return true;
    }

    public void CancelReorganize()
    {
        _reorganizeCancel?.Cancel();
    }

    /// <summary>
    /// Moves the files of the folders as planned, each move journaled first. Cancelled or failed,
    /// the run is undone at once; stopped with the program, at the next start.
    /// </summary>
    public void ReorganizeFiles(IReadOnlyList<string> folderPaths, CancellationToken stoppingToken)
    {
        // Set here too, and a cancel source is made when QueueReorganize did not make one.
        _reorganizing = true;
        CancellationTokenSource cancel = _reorganizeCancel ??= new CancellationTokenSource();
        // The run stops on either the program stopping or the user's cancel.
        using var running = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, cancel.Token);
        string journal = ReorganizeJournalPath;
        try
        {
            // Planned again because files may have changed since queueing.
            ReorganizePlan plan = PlanReorganize(folderPaths);
            if (Library is not { } library || plan.Moves.Count == 0)
            {
                return;
            }

            // The journal starts with Start, then one Folder entry per selected root. A rollback
            // uses these roots as the limits for removing folders.
            ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = Entry.Start, From = CurrentPath ?? "" });
            List<string> roots = [];
            foreach (ReorganizePlanFolder folder in plan.Folders.Where(folder => folder.Selected))
            {
                TryNormalizeFolderPath(folder.Path, out string root);
                roots.Add(root);
                ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = Entry.Folder, From = root });
            }

            var moved = new List<(Track Track, string From)>();
            string title = _multiLanguageService.GetValue("reorganize/title"), caption = _multiLanguageService.GetValue("reorganize/running");
            for (int index = 0; index < plan.Moves.Count; index++)
            {
                // Checked only between moves, so a move that has started is finished.
                running.Token.ThrowIfCancellationRequested();
                ReorganizeMove move = plan.Moves[index];
                var entry = new ReorganizeJournalEntry { Type = Entry.Move, TrackID = move.Track.ID, From = move.From, To = move.To };
                // Files gone, or targets taken, since planning are journaled as Skip, which the
                // rollback ignores.
                if (!File.Exists(move.From) || File.Exists(move.To))
                {
                    entry.Type = Entry.Skip;
                    ReorganizeJournal.Append(journal, entry);
                    continue;
                }
                // Journaled before moving. If the run stops between the two, the rollback finds no
                // file at To and leaves the file in place.
                ReorganizeJournal.Append(journal, entry);
                MoveFile(move.From, move.To);
                move.Track.FullFilePath = move.To;
                moved.Add((move.Track, move.From));
                _statusService.RefreshTrack(move.Track);
                // Example: after the 3rd of 8 moves, 3 × 100 / 8 = 37.5 percent.
                _statusService.SetLock(title, caption, (index + 1) * 100f / plan.Moves.Count, true);
                _statusService.UpdateProgress(_reorganizeProgressId, (index + 1) * 100f / plan.Moves.Count);
            }
            CarryCovers(library, moved, journal);
            // Saved at once before the commit. A stop before Commit is undone; from Commit on, the
            // moves stand.
            SaveNow();
            ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = Entry.Commit });

            // Folder cleanup runs after the commit, so its cover deletions are never undone.
            RemoveEmptiedFolders(roots, moved.Select(move => Path.GetDirectoryName(move.From)!), true, journal);
            ReorganizeJournal.Append(journal, new ReorganizeJournalEntry { Type = Entry.Done });
            // A finished run leaves no journal, so the next start finds nothing to undo.
            File.Delete(journal);
            _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("reorganize/done", moved.Count.ToString()));
        }
        catch (Exception ex) when (!stoppingToken.IsCancellationRequested && File.Exists(journal))
        {
            // The filter lets a stop with the program pass, with the journal left for the next
            // start. Otherwise the run is undone now, with no token so the undoing always
            // completes, and a journal that already has its commit is only deleted. A cancel ends
            // there; other errors are rethrown.
            RollbackInterruptedReorganize(journal, CancellationToken.None);
            if (ex is not OperationCanceledException)
            {
                throw;
            }
        }
        finally
        {
            // Runs on every outcome, so the page is unlocked and a new run can be queued.
            _reorganizeCancel = null;
            cancel.Dispose();
            _reorganizing = false;
            _statusService.RemoveProgress(_reorganizeProgressId);
            _statusService.RemoveLock();
            _statusService.RefreshArea(Area.Content);
        }
    }

    /// <summary>
    /// Undoes the journal's moves, last first, unless the run got as far as its commit; then the
    /// journal goes.
    /// </summary>
    public void RollbackInterruptedReorganize(string journalPath, CancellationToken stoppingToken)
    {
        List<ReorganizeJournalEntry> entries = ReorganizeJournal.Read(journalPath);
        // A run that reached its commit stays as it is; only the journal goes.
        if (entries.Any(entry => entry.Type is Entry.Commit or Entry.Done or Entry.RolledBack))
        {
            File.Delete(journalPath);
            return;
        }

        _reorganizing = true;
        _statusService.SetLock(_multiLanguageService.GetValue("reorganize/title"), _multiLanguageService.GetValue("reorganize/rollingBack"), null, false);
        try
        {
            int movedBack = 0;
            List<string> folders = [];
            // Backwards, so later steps, such as cover copies made after the moves, are undone
            // before earlier ones.
            for (int index = entries.Count - 1; index >= 0; index--)
            {
                stoppingToken.ThrowIfCancellationRequested();
                ReorganizeJournalEntry entry = entries[index];
                switch (entry.Type)
                {
                    case Entry.Move:
                        // Moves back only when the file is at its target and its old place is
                        // free, so nothing is overwritten. A move that never happened is left
                        // alone.
                        if (File.Exists(entry.To) && !File.Exists(entry.From))
                        {
                            MoveFile(entry.To, entry.From);
                            movedBack++;
                        }
                        // New folders are collected so those emptied by moving back are removed.
                        folders.Add(Path.GetDirectoryName(entry.To)!);
                        RestoreTrackPath(entry);
                        break;
                    case Entry.CoverMove when File.Exists(entry.To) && !File.Exists(entry.From):
                        File.Move(entry.To, entry.From);
                        break;
                    // A copy is deleted only while the original still exists, so the last copy of
                    // a cover is kept.
                    case Entry.CoverCopy when File.Exists(entry.To) && File.Exists(entry.From):
                        File.Delete(entry.To);
                        break;
                }
            }
            // The Folder entries give the roots. With removeCovers false, a folder that still
            // holds a cover stays.
            RemoveEmptiedFolders(entries.Where(entry => entry.Type == Entry.Folder).Select(entry => entry.From).ToList(), folders, false, null);
            // RolledBack is appended before the delete, so a journal that survives is only deleted
            // at the next start.
            ReorganizeJournal.Append(journalPath, new ReorganizeJournalEntry { Type = Entry.RolledBack });
            File.Delete(journalPath);
            Save();
            _statusService.AddMessage(MessageType.Warning, _multiLanguageService.GetValue("reorganize/rolledBack", movedBack.ToString()));
        }
        finally
        {
            _reorganizing = false;
            _statusService.RemoveLock();
            _statusService.RefreshArea(Area.Content);
        }
    }

    /// <summary>
    /// The library track of a journaled move gets its old path and cover back.
    /// </summary>
    private void RestoreTrackPath(ReorganizeJournalEntry entry)
    {
        Track? track;
        lock (_libraryGate)
        {
            // Found by ID first, then by the path it was moved to.
            track = Library?.Tracks.FirstOrDefault(track => track.ID == entry.TrackID)
                ?? Library?.Tracks.FirstOrDefault(track => FolderPathComparer.Equals(track.FullFilePath, entry.To));
        }
        if (track == null)
        {
            return;
        }
        track.FullFilePath = entry.From;
        string name = MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders, entry.From)?.AlbumCoverFileName ?? "";
        // The cover name is set from whether the restored folder holds the cover file.
        track.CoverImageFileName = name.Length > 0 && File.Exists(Path.Combine(track.AbsolutePath, name)) ? name : "";
        _statusService.RefreshTrack(track);
    }

    /// <summary>
    /// Queues the undoing of a run the last session left unfinished, before anything else reads the folders.
    /// </summary>
    private void QueueInterruptedReorganizeRollback()
    {
        string journal = ReorganizeJournalPath;
        if (File.Exists(journal))
        {
            // Set at queue time, so IsReorganizing reports busy until the rollback's finally
            // clears it.
            _reorganizing = true;
            _serviceProvider.GetRequiredService<BackgroundJobsService>().AddJob(new BackgroundJob(BackgroundJobType.ReorganizeRollback, journal));
        }
    }

    #endregion

    #region Covers

    /// <summary>
    /// Writes the first embedded picture of a folder's tracks as its cover file, where the folder
    /// holds one album that its pattern (if any) puts there, and has no cover yet.
    /// </summary>
    public void FillMissingFolderCovers(Library library, CancellationToken cancellationToken)
    {
        List<Track> tracks;
        lock (_libraryGate)
        {
            tracks = library.Tracks.ToList();
        }
        var progressId = Guid.NewGuid();
        // Cancelled through the background jobs' cancel address, which ends up in
        // cancellationToken.
        _statusService.AddProgress(progressId, _multiLanguageService.GetValue("library/fillingFolderCovers"), 0, BackgroundJobsService.CancelUrl);
        int written = 0;
        try
        {
            // Folders are the groups of tracks that share an AbsolutePath.
            List<IGrouping<string, Track>> folders = tracks.GroupBy(track => track.AbsolutePath, FolderPathComparer).ToList();
            for (int index = 0; index < folders.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Progress before each folder: folder 0 of 4 shows 0, and the entry is removed
                // before 100 would be shown.
                _statusService.UpdateProgress(progressId, index * 100f / folders.Count);
                IGrouping<string, Track> folder = folders[index];
                // Skips folders whose source folder names no cover file, or that do not hold one
                // album.
                if (MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, folder.Key) is not { AlbumCoverFileName.Length: > 0 } source
                    || !IsAlbumFolder(folder.Key, folder.ToList(), source))
                {
                    continue;
                }
                string cover = Path.Combine(folder.Key, source.AlbumCoverFileName);
                // The first non-empty picture among tracks with embedded pictures whose files
                // exist. If there is none, the folder is skipped.
                byte[] picture = folder.Where(track => track.HasEmbeddedPictures && File.Exists(track.FullFilePath))
                    .Select(track => track.GetFirstEmbeddedPicture()).FirstOrDefault(data => data.Length > 0) ?? [];
                // An existing cover is never replaced, and a failed write is skipped without
                // stopping the loop.
                if (File.Exists(cover) || picture.Length == 0 || !WriteCover(picture, cover))
                {
                    continue;
                }
                foreach (Track track in folder)
                {
                    track.CoverImageFileName = source.AlbumCoverFileName;
                    _statusService.RefreshTrack(track);
                }
                written++;
            }
        }
        finally
        {
            _statusService.RemoveProgress(progressId);
        }
        // Saved only when something changed. The message is shown even for zero.
        if (written > 0)
        {
            Save();
        }
        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("library/folderCoversFilled", written.ToString()));
    }

    /// <summary>
    /// All the folder's tracks are of one album by one artist, and a pattern naming albums puts
    /// each of them in this folder.
    /// </summary>
    private static bool IsAlbumFolder(string folder, List<Track> tracks, TracksSourceFolder source)
    {
        // Fails on any track without an album, or on more than one album or artist, compared
        // trimmed and without case in the current culture. An empty list passes these checks.
        if (tracks.Any(track => string.IsNullOrWhiteSpace(track.Album))
            || tracks.Select(track => track.Album.Trim()).Distinct(StringComparer.CurrentCultureIgnoreCase).Count() > 1
            || tracks.Select(ArtistOf).Distinct(StringComparer.CurrentCultureIgnoreCase).Count() > 1)
        {
            return false;
        }
        // Without a pattern the album check alone decides.
        if (string.IsNullOrWhiteSpace(source.FilePathSavePattern))
        {
            return true;
        }
        string pattern = source.FilePathSavePattern.Replace('\\', '/');
        // The folder part is the pattern up to its last slash: "{Artist}/{Album}/{Title}" gives
        // "{Artist}/{Album}". A pattern without a slash gives "", which names no album, so the
        // method returns false.
        string folderPattern = pattern[..Math.Max(0, pattern.LastIndexOf('/'))];
        // The folder levels must name the album, and every track's filled folder must be exactly
        // this folder.
        return PathPattern.Contains(folderPattern, PathPattern.Album)
            && tracks.All(track => FillPattern(track, source, folderPattern) is { } path && FolderPathComparer.Equals(path, folder));
    }

    /// <summary>
    /// Writes the picture in the format the file name asks for, through a temporary file in the
    /// folder that is deleted when anything fails; false when nothing was written.
    /// </summary>
    private static bool WriteCover(byte[] picture, string cover)
    {
        // A hidden temporary name in the same folder, so the final Move stays within that folder.
        string temporary = Path.Combine(Path.GetDirectoryName(cover)!, "." + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            // Data that is not a readable image throws MagickException and gives false.
            using var image = new MagickImage(picture);
            // The extension picks the format without case, so "cover.png" gives Png. An extension
            // that names no format gives Jpeg.
            MagickFormat format = Enum.TryParse(Path.GetExtension(cover).TrimStart('.'), true, out MagickFormat named) ? named : MagickFormat.Jpeg;
            File.WriteAllBytes(temporary, image.ToByteArray(format));
            // No overwrite: an existing cover makes the Move throw IOException, and the result is
            // false. WriteFolderCover with replace writes to a hidden name first and moves it over
            // the cover itself.
            File.Move(temporary, cover, false);
            return true;
        }
        catch (Exception ex) when (ex is MagickException or IOException or UnauthorizedAccessException)
        {
            // File.Delete does not throw for a missing file, so a failure before the temporary
            // file existed is handled too.
            File.Delete(temporary);
            return false;
        }
    }

    #endregion
}
