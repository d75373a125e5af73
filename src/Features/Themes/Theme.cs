namespace LorsaLio.LocalSound.Features.Themes;

/// <summary>
/// One look of the app: its code names its css file, and it says how the player's backdrop follows the cover.
/// </summary>
public class Theme
{
    public string Code { get; init; } = "";

    public DynamicPlayerBackground PlayerBackground { get; init; }
}
