using LorsaLio.LocalSound.Features.Library;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class TracksContextNavViewModel
{
	/// <summary>
	/// Starts as TrackSelection.Empty rather than null.
	/// </summary>
	public TrackSelection Selection { get; set; } = TrackSelection.Empty;
	public int? ViewIndex { get; set; } = null;

	/// <summary>
	/// "" to hide the Copy-to-library entry. A submenu when only one is saved,
	/// a plain entry to the picker when there are several.
	/// </summary>
	public string RipHref { get; set; } = "";
	public int RipCount { get; set; } = 0;

	/// <summary>
	/// Starts empty, never null. CopyCount is kept separately from the list.
	/// </summary>
	public List<string> CopyToLibraryFolders { get; set; } = new List<string>();
	public int CopyCount { get; set; } = 0;
}
