using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// What a release search asks for: the artist, the release (album) title and, when there is no
/// album, the recording (track) title. Empty parts are left out of the query.
/// </summary>
public class ReleaseQuery
{
    public string Artist { get; set; } = "";

    public string Album { get; set; } = "";

    public string Title { get; set; } = "";

    public int Limit { get; set; } = 25;

    /// <summary>
    /// The track's album artists, else its performers.
    /// </summary>
    public static string AlbumArtistOf(Track track) => string.Join("; ", track.AlbumArtists.Length > 0 ? track.AlbumArtists : track.Performers);

    /// <summary>
    /// The query for a track's release (album set) or for its album's (album set).
    /// </summary>
    public static ReleaseQuery For(Track track, bool album) => new()
    {
        Artist = album ? AlbumArtistOf(track) : track.Artist,
        Album = track.Album,
        Title = album ? "" : track.Title,
    };

    /// <summary>
    /// The Lucene query of the MusicBrainz release search, e.g. artist:"A" AND release:"B".
    /// </summary>
    public string ToLucene()
    {
        var terms = new List<string>();
        void Add(string field, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                terms.Add($"{field}:\"{value.Trim().Replace("\\", "\\\\").Replace("\"", "\\\"")}\"");
        }
        Add("artist", Artist);
        Add("release", Album);
        if (string.IsNullOrWhiteSpace(Album))
            Add("recording", Title);
        return string.Join(" AND ", terms);
    }
}
