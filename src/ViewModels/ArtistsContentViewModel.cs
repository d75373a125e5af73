using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The card grid of a list of artists: the page's range of artist cards.
/// </summary>
public class ArtistsContentViewModel
{
    // The artist cards of the page's range
    public List<ArtistCard> Artists { get; set; }

    // The range's paging values; total is the unranged list's count
    public int Skipped { get; set; }

    /// <summary>
    /// Total counts the whole list, not just this page's cards.
    /// </summary>
    public int Total { get; set; }
}
