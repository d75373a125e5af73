/*
 * Holds the listener's preferences as get/set properties whose initializers supply the values a
 * new or partly read object starts with, serialized with System.Text.Json as the attributes show.
 * Two nested shapes sit alongside: a saved play queue of track IDs with their paths, and
 * per-destination USB export options kept in a string-keyed dictionary. TrimRecentLibraries is the
 * only behaviour. It clamps RecentLibraryLimit into the 1 to 20 range and cuts RecentLibraryPaths
 * to match, and trimming happens only when it is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json.Serialization;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;

namespace LorsaLio.LocalSound.Features.UserSettings
{
	public class SavedPlayQueue
	{
		/// <summary>
		/// Maps a track ID to a path string and has no initializer, so it stays null unless it is
		/// set.
		/// </summary>
		public Dictionary<Guid,string> Paths { get; set; }
		/// <summary>
		/// Starts as an empty array rather than null, so a queue with no tracks can still be
		/// enumerated.
		/// </summary>
		public Guid[] TrackIDs { get; set; } = Array.Empty<Guid>();
	}

	/// <summary>Remembered export options for one destination.</summary>
	public class UsbExportSettings
	{
		public const string DefaultPattern="/{PlaylistName}/{Performer}/{Album}/{NbrOnAlbum} {Title}";
		/// <summary>
		/// Used as the starting Mp3Bitrate for a new export entry. A CD rip starts at 320 instead.
		/// </summary>
		public const int DefaultMp3Bitrate=192;

		public bool PlayListsOnly { get; set; }
		public bool OverwriteExisting { get; set; }
		public bool DeleteOthers { get; set; }
		public bool ConvertToMp3 { get; set; }
		public List<string> PlayListIDs { get; set; } = new List<string>();
		public string FilePathSavePattern { get; set; } = DefaultPattern;
		public bool CreatePlayListFiles { get; set; } = true;
		public bool CopyCovers { get; set; } = true;
		public int Mp3Bitrate { get; set; } = DefaultMp3Bitrate;
	}

	public class UserSettings
	{
		/// <summary>
		/// These are the bounds that TrimRecentLibraries clamps into. The stored RecentLibraryLimit
		/// itself is never clamped.
		/// </summary>
		public const int RecentLibraryLimitMinimum=1;
		public const int RecentLibraryLimitMaximum=20;
		public const int RecentLibraryLimitDefault=10;

		public MainNavLocation MainNavLocation { get; set; }
		public PlayerLocation PlayerLocation { get; set; } = PlayerLocation.Top;
		public bool FollowSystemTheme { get; set; } = true;
		public string CurrentThemeCode { get; set; } = "dark";
		public string CurrentLanguageCode { get; set; }
		public string RegionalFormat { get; set; }

		public LibraryViewSource LibraryViewSource { get; set; }
		/// <summary>
		/// Both view dictionaries are keyed by string and start empty, so a fresh object needs no
		/// null check before lookups.
		/// </summary>
		public Dictionary<string,ContentViewFilter> ContentViewFilters { get; set; } = new Dictionary<string,ContentViewFilter>();
		public Dictionary<string,List<FieldType>> ContentViewColumns { get; set; } = new Dictionary<string,List<FieldType>>();
		public CurrentView CurrentView { get; set; } = new CurrentView();
		public bool SourcesPlayListsOpen { get; set; } = true;

		public int CurrentPlayQueueIndex { get; set; }

		/// <summary>
		/// Left out of the written JSON while null, so a file with no saved queue has no entry for
		/// it. Reading an entry still fills it.
		/// </summary>
		[JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
		public Guid[] CurrentPlayQueue { get; set; }

		[JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
		public Dictionary<Guid,string> CurrentPlayQueuePaths { get; set; }

		/// <summary>
		/// The listener's stations in their order, shipped ones included; null while the shipped list stands.
		/// </summary>
		public List<RadioStation> RadioStations { get; set; }
		public RadioStation PlayerRadioStation { get; set; }
		public string PlayerRadioStreamUrl { get; set; }
		public Guid? PlayerTrackID { get; set; }
		/// <summary>
		/// Nullable, so "no saved position" stays distinct from a position of zero seconds.
		/// </summary>
		public float? PlayerTrackPositionSeconds { get; set; }
		public bool PlayerLoop { get; set; }
		public bool PlayerRandom { get; set; }
		public bool PlayerMute { get; set; }
		public float? PlayerAppVolumePercent { get; set; }
		public string PlayerOutputDeviceId { get; set; }
		public string PlayerOutputDeviceName { get; set; }

		public string CurrentLibraryFilePath { get; set; }
		public List<string> RecentLibraryPaths { get; set; } = new List<string>();
		public int RecentLibraryLimit { get; set; } = RecentLibraryLimitDefault;
		public LibrarySyncMode LibrarySyncModeAtStartup { get; set; } = LibrarySyncMode.Delta;
		public bool WatchMediaFolders { get; set; } = true;

		public int WindowLeft { get; set; }
		public int WindowTop { get; set; }
		/// <summary>
		/// The window opens at 1024 by 768 until a saved size replaces this value.
		/// </summary>
		public Size WindowSize { get; set; } = new Size(1024,768);
		public WindowState WindowState { get; set; }
		public bool MiniPlayer { get; set; }
		public int? MiniPlayerLeft { get; set; }
		public int? MiniPlayerTop { get; set; }
		public Dictionary<string,Size> MiniPlayerSizes { get; set; } = new Dictionary<string,Size>();
		public bool MiniPlayerPinned { get; set; } = true;

		public int DeleteLogFilesAfterDays { get; set; } = 7;

		/// <summary>Read from older settings files' "AlbumCoverFileName".</summary>
		[JsonPropertyName("AlbumCoverFileName")]
		[JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
		public string LegacyAlbumCoverFileName { get; set; }

		public bool AutoFetchAlbumCoversByID { get; set; } = true;
		public bool AutoFetchAlbumCoversByTitleAndArtist { get; set; } = true;
		public bool AllowBrowserAccess { get; set; }
		public bool AutomaticallyCheckForUpdates { get; set; } = true;
		public string DismissedUpdateVersion { get; set; }
		public bool ShowNews { get; set; } = true;

		public CdRipFormat CdRipFormat { get; set; }
		public int CdRipMp3Bitrate { get; set; } = 320;
		public string CdRipLibraryFolder { get; set; }
		public string UsbImportLibraryFolder { get; set; }
		/// <summary>
		/// Holds one UsbExportSettings per string key, so each destination keeps its own options.
		/// </summary>
		public Dictionary<string,UsbExportSettings> UsbExports { get; set; } = new Dictionary<string,UsbExportSettings>();

		/// <summary>
		/// Cuts the recent library list down to the clamped limit; true when anything was removed.
		/// </summary>
		public bool TrimRecentLibraries()
		{
			// A list set to null, for example by deserialization, is replaced here so the Count
			// check below cannot throw.
			if (RecentLibraryPaths==null) {RecentLibraryPaths=new List<string>();}

			// Works on a local copy, so the stored limit stays as entered. For example, a limit of
			// 0 trims to 1 entry and a limit of 50 trims to 20.
			int limit=RecentLibraryLimit;
			if (limit<RecentLibraryLimitMinimum) {limit=RecentLibraryLimitMinimum;}
			else if (limit>RecentLibraryLimitMaximum) {limit=RecentLibraryLimitMaximum;}

			// Returns false when the list already fits, which tells the caller nothing changed.
			if (RecentLibraryPaths.Count<=limit) {return false;}

			// Keeps the first limit entries and drops the rest. With 12 paths and a limit of 10,
			// RemoveRange(10,2) removes the last two.
			RecentLibraryPaths.RemoveRange(limit,RecentLibraryPaths.Count-limit);
			return true;
		}
	}
}
