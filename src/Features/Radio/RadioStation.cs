namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// A station of the Internet radio page: shipped, the listener's own, or a directory row. Kept in
/// the user settings as JSON.
/// </summary>
public class RadioStation
{
    /// <summary>
    /// Empty for a directory station the listener has not added.
    /// </summary>
    public Guid Id { get; set; }

    public RadioStationSource Source { get; set; }

    public string Name { get; set; } = "";

    /// <summary>
    /// The stream, or a playlist (.m3u, .pls) holding it.
    /// </summary>
    public string Url { get; set; } = "";

    public string Homepage { get; set; } = "";

    public string Favicon { get; set; } = "";

    public string Country { get; set; } = "";

    /// <summary>
    /// Comma-separated, as the directory gives them.
    /// </summary>
    public string Tags { get; set; } = "";

    public string Codec { get; set; } = "";

    public int Bitrate { get; set; }

    /// <summary>
    /// The directory's identifier; empty for a station added by its address.
    /// </summary>
    public string StationUuid { get; set; } = "";
}
