namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// A media folder the library takes its tracks from.
/// </summary>
public class TracksSourceFolder
{
    public string AbsoluteFolderPath { get; set; } = "";

    public bool Recursive { get; set; } = true;

    public string IncludeExtensionWildCardList { get; set; } = "";

    public string FilePathSavePattern { get; set; } = "";

    public string AlbumCoverFileName { get; set; } = "";

    public bool WatchForNewFiles { get; set; }

    public bool OrganizeWhenTrackDataAvailable { get; set; }
}
