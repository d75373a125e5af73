using System.Collections.Generic;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.ViewModels;

public class SettingsViewModel
{
	public string PopupID { get; set; } = Popup.Settings;
	/// <summary>
	/// Defaults to a delta sync at startup.
	/// </summary>
	public LibrarySyncMode LibrarySyncModeAtStartup { get; set; } = LibrarySyncMode.Delta;
	/// <summary>The number of recently used libraries the folder menu remembers, 0 turns the feature off.</summary>
	public int? RecentLibraryLimit { get; set; } = null;
	public bool WatchMediaFolders { get; set; } = true;
	/// <summary>The chosen regional format, the empty string meaning automatic from the display language.</summary>
	public string RegionalFormat { get; set; } = "";
	/// <summary>The format the automatic setting resolves to, for example the English name in brackets in the selector.</summary>
	public string AutomaticRegionalFormat { get; set; } = "";
	/// <summary>Every format the app ships with, for the selector.</summary>
	public List<RegionalFormatOption> RegionalFormats { get; set; } = null!;
	public bool AllowBrowserAccess { get; set; } = false;
	public bool AutoFetchAlbumCoversByID { get; set; } = true;
	public bool AutoFetchAlbumCoversByTitleAndArtist { get; set; } = true;
	public bool AutomaticallyCheckForUpdates { get; set; } = true;
	/// <summary>
	/// CanCheckForUpdates and CanShowNews start false, separate from the user preferences, which
	/// default to true.
	/// </summary>
	public bool CanCheckForUpdates { get; set; } = false;
	public bool ShowNews { get; set; } = true;
	public bool CanShowNews { get; set; } = false;
	public bool ShowBrowserAddress { get; set; } = false;
	public string LoopbackAddress { get; set; } = "";
	/// <summary>
	/// Empty means no error. InvalidField then names no field.
	/// </summary>
	public string Error { get; set; } = "";
	public string InvalidField { get; set; } = "";			  // name attribute of the field the error is about
}

public class RegionalFormatOption
{
	public string Name { get; set; } = "";
	public string Label { get; set; } = "";
}
