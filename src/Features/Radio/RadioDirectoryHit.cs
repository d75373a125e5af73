/*
 * Holds one station as the Radio-Browser directory's JSON answer gives it, with each property
 * bound to its lower-case JSON name. ToStation turns it into the program's RadioStation, which the
 * tables, the player and the listener's list use.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// A station as the Radio-Browser JSON API lists it.
/// </summary>
public class RadioDirectoryHit
{
    [JsonPropertyName("stationuuid")]
    public string StationUuid { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    /// <summary>
    /// The stream behind a playlist address, as the directory last checked it.
    /// </summary>
    [JsonPropertyName("url_resolved")]
    public string UrlResolved { get; set; } = "";

    [JsonPropertyName("homepage")]
    public string Homepage { get; set; } = "";

    [JsonPropertyName("favicon")]
    public string Favicon { get; set; } = "";

    [JsonPropertyName("tags")]
    public string Tags { get; set; } = "";

    [JsonPropertyName("country")]
    public string Country { get; set; } = "";

    [JsonPropertyName("codec")]
    public string Codec { get; set; } = "";

    [JsonPropertyName("bitrate")]
    public int Bitrate { get; set; }

    [JsonPropertyName("votes")]
    public int Votes { get; set; }

    /// <summary>
    /// Uses url_resolved and falls back to url only when the directory gave no resolved stream. The
    /// name is trimmed. Votes are left out, since the directory rows carry them beside the station.
    /// The uuid is kept, so a played or saved station can still be looked up in the directory.
    /// </summary>
    public RadioStation ToStation() => new()
    {
        Source = RadioStationSource.Directory,
        Name = Name.Trim(),
        Url = UrlResolved.Length > 0 ? UrlResolved : Url,
        Homepage = Homepage,
        Favicon = Favicon,
        Country = Country,
        Tags = Tags,
        Codec = Codec,
        Bitrate = Bitrate,
        StationUuid = StationUuid,
    };
}
