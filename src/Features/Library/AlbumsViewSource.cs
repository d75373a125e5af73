namespace LorsaLio.LocalSound.Features.Library;

public class AlbumsViewSource : ViewSource
{
    public AlbumsViewSource() : base(ViewSourceType.Albums)
    {
    }
}
