using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The artist detail page: the artist's card, then the artist's album grid.
/// </summary>
public class ArtistDetailViewModel
{
    // The artist's card
    public ArtistCard Artist { get; set; }

    // The artist's album cards
    public AlbumsContentViewModel Albums { get; set; }
}
