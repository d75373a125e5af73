/*
 * The Genres view: a ViewSource of that type, holding no state of its own.
 */
namespace LorsaLio.LocalSound.Features.Library;

public class GenresViewSource : ViewSource
{
    public GenresViewSource() : base(ViewSourceType.Genres)
    {
    }
}
