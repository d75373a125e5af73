namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// An album of the library, with its artist and what its tracks add up to.
/// </summary>
public class AlbumCard
{
    public string Name { get; set; } = "";
    public bool Unknown { get; set; }
    public string Artist { get; set; } = "";
    public bool UnknownArtist { get; set; }
    public int Year { get; set; }
    public int TrackCount { get; set; }
    public List<Guid> CoverTrackIds { get; set; } = [];
    public double AverageRating { get; set; }
    public DateTime Added { get; set; }
}
