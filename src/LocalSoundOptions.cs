namespace LorsaLio.LocalSound;

/// <summary>
/// The addresses of the outside services, bound from the "LocalSound" section of appsettings.json;
/// runs and tests may set them through LocalSound__Name environment variables.
/// </summary>
public class LocalSoundOptions
{
    public string MusicBrainzUrl { get; set; } = "https://musicbrainz.org";

    public string CoverArtArchiveUrl { get; set; } = "https://coverartarchive.org";

    public string RadioBrowserUrl { get; set; } = "https://all.api.radio-browser.info";

    public string NewsUrl { get; set; } = "https://www.lorsalio.example/localsound/news";

    public string UpdateUrl { get; set; } = "https://www.lorsalio.example/localsound/releases";

    /// <summary>
    /// A folder standing in for a CD drive (stubs/CdDrive) on a machine without one; empty for none.
    /// </summary>
    public string CdDriveStandInFolder { get; set; } = "";
}
