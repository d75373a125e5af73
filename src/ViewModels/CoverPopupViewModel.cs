namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The cover search popup for a track or an album.
/// </summary>
public class CoverPopupViewModel
{
    /// <summary>
    /// The popup's id.
    /// </summary>
    public string PopupID { get; set; }

    /// <summary>
    /// The track whose cover is searched.
    /// </summary>
    public string TrackId { get; set; }

    /// <summary>
    /// The track's title, or the album's when AlbumCover.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Whether the search covers the album instead of the track alone.
    /// </summary>
    public bool AlbumCover { get; set; }
}
