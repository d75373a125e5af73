using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.UserSettings;

/// <summary>
/// The content view to show again at the next start: its type, and the playlist's id for a
/// playlist.
/// </summary>
public class CurrentView
{
    public ViewSourceType Type { get; set; } = ViewSourceType.Library;

    public string ID { get; set; } = "";
}
