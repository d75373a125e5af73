namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// What a content view shows: the library, a card grid, the play queue, a playlist, a device or the radio.
/// </summary>
public class ViewSource
{
    public ViewSource(ViewSourceType type)
    {
        Type = type;
    }

    public ViewSourceType Type { get; set; }

    public string ID { get; set; } = "";
}
