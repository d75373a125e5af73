namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// A music library, kept as one JSON file: its track source folders, tracks and playlists.
/// </summary>
public class Library
{
    public List<TracksSourceFolder> TracksSourceFolders { get; set; } = [];

    public List<Track> Tracks { get; set; } = [];

    public List<PlayList> PlayLists { get; set; } = [];
}
