/*
 * A view source fixed to the Library type, its ID left empty.
 */
namespace LorsaLio.LocalSound.Features.Library;

public class LibraryViewSource : ViewSource
{
    public LibraryViewSource() : base(ViewSourceType.Library)
    {
    }
}
