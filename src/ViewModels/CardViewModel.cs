using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// One album or artist card of a card grid: a linked box with its cover art, its
/// name and its track details.
/// </summary>
public class CardViewModel
{
    /// <summary>
    /// The line shown before the card's name; null where there is none.
    /// </summary>
    public string Prefix { get; set; }

    /// <summary>
    /// Whether the name is one of the library's unknown placeholders.
    /// </summary>
    public bool Unknown { get; set; }

    // The card's hyperlink
    public string Href { get; set; }

    /// <summary>
    /// This is the card's label. When Unknown is set, it holds a library placeholder rather than a
    /// real album or artist name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The card's secondary line; null where there is none.
    /// </summary>
    public string Meta { get; set; }

    /// <summary>
    /// The link to the card's track list; null where there is none.
    /// </summary>
    public string TracksHref { get; set; }

    /// <summary>
    /// The number of the card's tracks.
    /// </summary>
    public int TrackCount { get; set; }

    /// <summary>
    /// The ids of the tracks whose covers make up the card's cover art.
    /// </summary>
    public IList<Guid?> CoverTrackIds { get; set; }

    /// <summary>
    /// The title attribute of the card's name; null where there is none.
    /// </summary>
    public string MetaTitle { get; set; }

    /// <summary>
    /// The card's average rating, rounded.
    /// </summary>
    public byte AverageRating { get; set; }

    /// <summary>
    /// The unrounded mean the AverageRating integer is rounded from.
    /// </summary>
    public double AverageRatingValue { get; set; }
}
