namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The artist, genre or album a card's "tracks" link narrowed the library's table to.
/// </summary>
public class LibraryTrackFocus
{
    public bool ByArtist { get; set; }
    public string? Artist { get; set; }
    public bool UnknownArtist { get; set; }
    public bool ByGenre { get; set; }
    public string? Genre { get; set; }
    public bool UnknownGenre { get; set; }
    public bool ByAlbum { get; set; }
    public string? Album { get; set; }
    public bool UnknownAlbum { get; set; }

    public bool IsActive => ByArtist || ByGenre || ByAlbum;
}
