using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// A release with its tracks, as a release or disc id lookup gives it. DiscNumber is the medium a
/// disc id lookup matched (else 1); Tracks hold every medium's tracks.
/// </summary>
public class ReleaseDetail
{
    public string Id { get; set; } = "";

    public string ReleaseGroupId { get; set; } = "";

    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";

    public int Year { get; set; }

    /// <summary>
    /// The genre most voted for on the release, else on its release group; empty when none.
    /// </summary>
    public string Genre { get; set; } = "";

    public int DiscNumber { get; set; } = 1;

    public int DiscCount { get; set; } = 1;

    public List<ReleaseTrack> Tracks { get; set; } = [];

    /// <summary>
    /// The tracks of the medium DiscNumber names.
    /// </summary>
    public IEnumerable<ReleaseTrack> DiscTracks => Tracks.Where(track => track.DiscNumber == DiscNumber);

    /// <summary>
    /// The release's track of that title, else of that disc and number; null when none.
    /// </summary>
    public ReleaseTrack? Match(string title, int discNumber, int number) =>
        Tracks.FirstOrDefault(track => string.Equals(track.Title.Trim(), title.Trim(), StringComparison.CurrentCultureIgnoreCase))
        ?? Tracks.FirstOrDefault(track => number > 0 && track.Number == number && (discNumber <= 0 || track.DiscNumber == discNumber));

    /// <summary>
    /// Puts the release's data into the track's tags (not yet saved): the album's always, the
    /// track's own when releaseTrack is given.
    /// </summary>
    public void WriteTo(Track track, ReleaseTrack? releaseTrack)
    {
        track.Album = Title;
        track.AlbumArtists = [Artist];
        track.MusicBrainzReleaseID = Id;
        track.Year = Year > 0 ? Year : track.Year;
        track.Genres = Genre.Length > 0 ? [Genre] : track.Genres;
        if (releaseTrack != null)
        {
            track.Title = releaseTrack.Title;
            track.Performers = [releaseTrack.Artist];
            track.NbrOnAlbum = releaseTrack.Number;
            track.DiscNumber = releaseTrack.DiscNumber;
        }
    }
}

/// <summary>
/// One track of a release: its medium, position, title, artist and length.
/// </summary>
public class ReleaseTrack
{
    public int DiscNumber { get; set; } = 1;

    public int Number { get; set; }

    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";

    public double LengthSeconds { get; set; }
}
