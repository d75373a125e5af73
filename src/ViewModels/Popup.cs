namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The ids of the popups; a popup posts its id back with its form.
/// </summary>
public static class Popup
{
    public const string Settings = "settings";
    public const string Reorganize = "reorganize";
    public const string PlayListName = "playListName";
    public const string PlayListDelete = "playListDelete";
    public const string MissingAlbumCovers = "missingAlbumCovers";
    public const string ReleaseCandidates = "releaseCandidates";
    public const string RadioAdd = "radioAdd";
    public const string UsbExport = "usbExport";
    public const string UsbImport = "usbImport";
    public const string About = "about";
    public const string Notice = "notice";
}
