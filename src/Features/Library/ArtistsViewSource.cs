/*
 * The Artists view: a ViewSource of that type, holding no state of its own.
 */
namespace LorsaLio.LocalSound.Features.Library;

public class ArtistsViewSource : ViewSource
{
    public ArtistsViewSource() : base(ViewSourceType.Artists)
    {
    }
}
