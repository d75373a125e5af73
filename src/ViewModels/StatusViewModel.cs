/*
 * Shapes one status snapshot by grouping state into separate classes under StatusViewModel:
 * player, library, source, status message, lock, CD rip, USB import and USB export. Most members
 * are plain values, and sentinel defaults stand for absence, such as -1 for no lock percent or
 * queue index and empty strings for missing radio data.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.UsbImport;
using System;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class StatusViewModel
{
	/// <summary>
	/// The section properties start as null! and must all be assigned before the model is used.
	/// </summary>
	public StatusViewModel_Player Player { get; set; } = null!;
	public StatusViewModel_Library Library { get; set; } = null!;
	public StatusViewModel_Source Source { get; set; } = null!;
	public StatusViewModel_Status Status { get; set; } = null!;
	public StatusViewModel_Lock Lock { get; set; } = null!;
	public StatusViewModel_CdRip CdRip { get; set; } = null!;
	public StatusViewModel_UsbImport UsbImport { get; set; } = null!;
	public StatusViewModel_UsbExport UsbExport { get; set; } = null!;
	public bool HasLibrary { get; set; }
	public bool PendingNotice { get; set; } = false;
	public string OpenPopup { get; set; } = "";
}

public class StatusViewModel_CdRip
{
	public string DraftKey { get; set; } = "";
	public bool Running { get; set; } = false;
	public List<StatusViewModel_CdRipTrack> Tracks { get; set; } = new List<StatusViewModel_CdRipTrack>();
}

public class StatusViewModel_CdRipTrack
{
	public int TrackIndex { get; set; } = 0;
	public string State { get; set; } = "";
	public int Percent { get; set; } = 0;
	public string Text { get; set; } = "";
}

public class StatusViewModel_Library
{
	public string CountKind { get; set; } = "";
	public int ViewCount { get; set; }
	public int LibraryCount { get; set; }
	public Track? CurrentPlayQueueTrack { get; set; }
	public bool CurrentPlayQueueTrackEditable { get; set; } = false;
	/// <summary>
	/// -1 means there is no current position in the play queue.
	/// </summary>
	public int CurrentPlayQueueIndex { get; set; } = -1;
}

public class StatusViewModel_Lock
{
	public string Title { get; set; } = "";
	public string Caption { get; set; } = "";
	/// <summary>
	/// -1 is the default and means no percent is set.
	/// </summary>
	public float Percent { get; set; } = -1;
	public bool CanCancel { get; set; } = false;
}

public class StatusViewModel_Player
{
	public bool IsPlaying { get; set; }
	public bool IsRadio { get; set; } = false;
	public string RadioCaption { get; set; } = "";
	public string RadioNowPlaying { get; set; } = "";
	public string RadioFaviconUrl { get; set; } = "";
	public string RadioHomepage { get; set; } = "";
	public Guid? RadioStationId { get; set; } = null;
	public string RadioStationUuid { get; set; } = "";
	public float LengthSeconds { get; set; }
	public string LengthFormated { get; set; } = "";
	public float PositionSeconds { get; set; }
	public string PositionFormated { get; set; } = "";
	public float PositionPercent { get; set; }
	public bool Loop { get; set; }
	public bool Random { get; set; }
	public bool Mute { get; set; }
	public float VolumePercent { get; set; }
	public string BackgroundStyle { get; set; } = "";
	/// <summary>
	/// Starts as null! and must be assigned before the player section is used.
	/// </summary>
	public AmbientColors AmbientColors { get; set; } = null!;
}

public class StatusViewModel_Source
{
	public ViewSourceType CurrentViewSourceType { get; set; }
	public bool ComputerDrivesChanged { get; set; } = false;
	public bool ReadingOpticalDrive { get; set; } = false;
}

public class StatusViewModel_Status
{
	public string Type { get; set; } = "";
	public string Caption { get; set; } = "";
	/// <summary>
	/// These arrays default to empty rather than null, so readers can loop over them without
	/// checks.
	/// </summary>
	public Track[] TracksToRefresh { get; set; } = [];
	public Track[] TracksToRemove { get; set; } = [];
	public Area[] AreasToRefresh { get; set; } = [];
	public long MessageId { get; set; } = 0;						// byte size of all messages, it increases on every change in the list
	public float ProgressPercent { get; set; } = -1;				// 0..100, or -1 for none
	public string ProgressCancelUrl { get; set; } = "";				// non-empty for cancelable operations, like watch folders
}

public class StatusViewModel_UsbExport
{
	public string ExportKey { get; set; } = "";
	public bool Running { get; set; } = false;
	public int Percent { get; set; } = 0;
	public string Text { get; set; } = "";
	public UsbExportFormatCount Total { get; set; } = null!;
	public List<UsbExportFormatCount> Formats { get; set; } = new List<UsbExportFormatCount>();
}

public class StatusViewModel_UsbImport
{
	public string ImportKey { get; set; } = "";
	public bool Running { get; set; } = false;
	public int Percent { get; set; } = 0;
	public string Text { get; set; } = "";
	public UsbImportFormatCount Total { get; set; } = null!;
	public List<UsbImportFormatCount> Formats { get; set; } = new List<UsbImportFormatCount>();
}
