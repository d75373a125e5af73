using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the ✎ Edit - App Settings... popup callback.
	/// <c>Button</c> is the popup's submit- vs cancel-press indicator; every other
	/// field is one of the popup's own settings.
	/// </summary>
	public class SettingsForm
	{
		public string PopupID {get;set;}
		public string Button {get;set;}
		public LibrarySyncMode LibrarySyncModeAtStartup {get;set;}
		public bool WatchMediaFolders {get;set;}
		/// <summary>
		/// Nullable, so an absent limit is null rather than 0, which would fall below
		/// UserSettings.RecentLibraryLimitMinimum.
		/// </summary>
		public int? RecentLibraryLimit {get;set;}
		public string RegionalFormat {get;set;}
		public bool AutoFetchAlbumCoversByID {get;set;}
		public bool AutoFetchAlbumCoversByTitleAndArtist {get;set;}
		public bool AllowBrowserAccess {get;set;}
		public bool AutomaticallyCheckForUpdates {get;set;}
		public bool ShowNews {get;set;}
	}
}
