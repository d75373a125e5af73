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

    /// <summary>
    /// The album artist and album searched for; the user may change them.
    /// </summary>
    public string Artist { get; set; } = "";

    public string Album { get; set; } = "";

    /// <summary>
    /// The release searched by, and once found the release and release group of the cover.
    /// </summary>
    public string ReleaseId { get; set; } = "";

    public string ReleaseGroupId { get; set; } = "";

    /// <summary>
    /// The found cover as a data URI, empty when none was found.
    /// </summary>
    public string Image { get; set; } = "";

    /// <summary>
    /// What the search found, or why it found nothing.
    /// </summary>
    public string Message { get; set; } = "";
}
