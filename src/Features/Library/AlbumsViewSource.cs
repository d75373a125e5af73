namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The album cards, and the album whose page is open.
/// </summary>
public class AlbumsViewSource : ViewSource
{
    public AlbumsViewSource() : base(ViewSourceType.Albums)
    {
    }

    public string? OpenArtist { get; set; }
    public bool OpenUnknownArtist { get; set; }
    public bool OpenAnyArtist { get; set; }
    public string? OpenAlbum { get; set; }
    public bool OpenUnknownAlbum { get; set; }
}
