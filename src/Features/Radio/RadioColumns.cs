namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// The columns of the radio tables, by the names the page and its forms use.
/// </summary>
public static class RadioColumns
{
    public const string Name = "Name";
    public const string Country = "Country";
    public const string Tags = "Tags";
    public const string Codec = "Codec";
    public const string Bitrate = "Bitrate";
    public const string Votes = "Votes";

    /// <summary>
    /// The listener's stations ("mine").
    /// </summary>
    public static readonly IReadOnlyList<string> Mine = [Name, Country, Tags, Codec, Bitrate];

    /// <summary>
    /// The directory's stations ("directory").
    /// </summary>
    public static readonly IReadOnlyList<string> Directory = [Name, Country, Tags, Codec, Bitrate, Votes];

    public static bool IsNumber(string column) => column is Bitrate or Votes;
}
