using LorsaLio.LocalSound.Features.Background;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// Album covers from MusicBrainz: writing a found cover as a folder's cover file, and queueing the
/// automatic fetch for new tracks.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// The folders whose cover was asked for automatically in this run; each is asked once.
    /// </summary>
    private readonly HashSet<string> _coverFetchFolders = new(FolderPathComparer);

    /// <summary>
    /// Writes image as the cover file (its source folder's AlbumCoverFileName) of the track's folder
    /// and gives it to the folder's tracks. Without replace, only a folder of one album that has no
    /// cover yet gets it. Null when the image could not be written.
    /// </summary>
    public CoverWriteResult? WriteFolderCover(Track track, byte[] image, bool replace)
    {
        if (Library is not { } library
            || MediaFolderWatcher.FindSourceFolder(library.TracksSourceFolders, track.FullFilePath) is not { AlbumCoverFileName.Length: > 0 } source)
        {
            return CoverWriteResult.NotAlbumFolder;
        }

        List<Track> tracks;
        lock (_libraryGate)
        {
            tracks = library.Tracks.Where(known => FolderPathComparer.Equals(known.AbsolutePath, track.AbsolutePath)).ToList();
        }
        string cover = Path.Combine(track.AbsolutePath, source.AlbumCoverFileName);
        if (!replace && File.Exists(cover))
        {
            return CoverWriteResult.HasCover;
        }
        if (!replace && !IsAlbumFolder(track.AbsolutePath, tracks, source))
        {
            return CoverWriteResult.NotAlbumFolder;
        }

        // Written beside it under a hidden name of the same extension, then put in its place.
        string written = Path.Combine(track.AbsolutePath, "." + Guid.NewGuid().ToString("N") + source.AlbumCoverFileName);
        try
        {
            if (!WriteCover(image, written))
            {
                return null;
            }
            File.Move(written, cover, true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            File.Delete(written);
            return null;
        }
        foreach (Track inFolder in tracks)
        {
            inFolder.CoverImageFileName = source.AlbumCoverFileName;
            _statusService.RefreshTrack(inFolder);
        }
        Save();
        return CoverWriteResult.Saved;
    }

    /// <summary>
    /// Queues the FetchAlbumCover job for a new track that shows no cover, once per folder, when the
    /// settings fetch covers and its source folder names a cover file.
    /// </summary>
    private void QueueCoverFetch(Track track)
    {
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        if ((settings.AutoFetchAlbumCoversByID || settings.AutoFetchAlbumCoversByTitleAndArtist)
            && track.CoverImageFileName.Length == 0 && !track.HasEmbeddedPictures && track.Album.Length > 0
            && MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders, track.FullFilePath) is { AlbumCoverFileName.Length: > 0 })
        {
            lock (_coverFetchFolders)
            {
                if (!_coverFetchFolders.Add(track.AbsolutePath))
                {
                    return;
                }
            }
            _serviceProvider.GetRequiredService<BackgroundJobsService>().AddJob(new BackgroundJob(BackgroundJobType.FetchAlbumCover, track));
        }
    }
}
