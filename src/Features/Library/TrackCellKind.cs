namespace LorsaLio.LocalSound.Features.Library;

// Picks a cell's content in the track tables; NavBar top picks the header's.
public enum TrackCellKind
{
    /// <summary>
    /// Text is the zero value, so a default cell kind is Text.
    /// </summary>
    Text,
    Date,
    Rating
}
