namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The Internet radio page as a view of the content; its stations are IRadioService's.
/// </summary>
public partial class LibraryService
{
    public InternetRadioViewSource InternetRadioViewSource { get; } = new();
}
