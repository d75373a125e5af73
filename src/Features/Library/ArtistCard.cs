namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// An artist of the library with what its tracks add up to.
/// </summary>
public class ArtistCard
{
    public string Name { get; set; } = "";
    public bool Unknown { get; set; }
    public int TrackCount { get; set; }
    public int AlbumCount { get; set; }
    public List<Guid> CoverTrackIds { get; set; } = [];
    public double AverageRating { get; set; }
    public DateTime Added { get; set; }
}
