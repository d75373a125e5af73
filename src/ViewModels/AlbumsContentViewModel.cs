using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The card grid of a list of albums: the page's range of album cards.
/// </summary>
public class AlbumsContentViewModel
{
    // The album cards of the page's range
    public List<AlbumCard> Albums { get; set; }

    // The range's paging values; total is the unranged list's count
    public int Skipped { get; set; }

    /// <summary>
    /// Total counts the whole list. With Skipped 40 and 20 cards, the page shows albums 41 to 60 of
    /// Total.
    /// </summary>
    public int Total { get; set; }

    /// <summary>
    /// Whether the page lists each album's artists too — the albums page rather
    /// than an artist detail page.
    /// </summary>
    public bool ShowArtist { get; set; }
}
