/*
 * The InternetRadio view: a ViewSource of that type, holding no state of its own.
 */
namespace LorsaLio.LocalSound.Features.Library;

public class InternetRadioViewSource : ViewSource
{
    public InternetRadioViewSource() : base(ViewSourceType.InternetRadio)
    {
    }
}
