using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The album detail page: the album's card, then the album's track table.
/// </summary>
public class AlbumDetailViewModel
{
    /// <summary>
    /// The artist shown with the album.
    /// </summary>
    public string ArtistName { get; set; }

    /// <summary>
    /// Whether the artist is the unknown placeholder.
    /// </summary>
    public bool ArtistUnknown { get; set; }

    /// <summary>
    /// Whether the artist is the "any" pseudo-artist.
    /// </summary>
    public bool AnyArtist { get; set; }

    // The album's card
    public AlbumCard Album { get; set; }

    // The album's track table
    public ContentViewModel Tracks { get; set; }
}
