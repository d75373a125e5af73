using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// A track's tags as they were when its release was looked up; the chosen release's track is
/// matched against them.
/// </summary>
public class TagSnapshot
{
    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";

    public string AlbumArtist { get; set; } = "";

    public string Album { get; set; } = "";

    public int NbrOnAlbum { get; set; }

    public int DiscNumber { get; set; }

    public static TagSnapshot Of(Track track) => new()
    {
        Title = track.Title,
        Artist = track.Artist,
        AlbumArtist = ReleaseQuery.AlbumArtistOf(track),
        Album = track.Album,
        NbrOnAlbum = track.NbrOnAlbum,
        DiscNumber = track.DiscNumber,
    };
}
