using LorsaLio.LocalSound.Features.MusicBrainz;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// Backs the shared release-choice list. It renders whatever candidates it is
/// handed, so it is used both by the Choose popup (where the search runs and stores
/// the candidates first) and later by the manual-match browse on Edit tracks,
/// without carrying any search-state, loading or popup navigation.
/// </summary>
public class ReleaseMatchesViewModel
{
	/// <summary>
	/// Preset to the release-candidates popup id. Callers may set another.
	/// </summary>
	public string PopupID { get; set; } = Popup.ReleaseCandidates;
	/// <summary>The URL a row selection posts to: /manualtag for one track, /manualtagalbum for a album.</summary>
	public string Action { get; set; } = "";
	/// <summary>Optional class applied to the selection form (for example manualtagalbum-form).</summary>
	public string FormClass { get; set; } = "";
	/// <summary>The track that owns the cache key (rematchTrackId).</summary>
	public string TrackId { get; set; } = "";
	/// <summary>The key (rematchStatusPoll, rematchRelease) in the current user's cache entry.</summary>
	public string CacheKey { get; set; } = "";
	/// <summary>A short statement shown instead of the list when there are no candidates.</summary>
	public string EmptyMessage { get; set; } = "";
	/// <summary>
	/// Starts as an empty list, never null, so the view can test for no candidates and show
	/// EmptyMessage.
	/// </summary>
	public List<ReleaseCandidate> Candidates { get; set; } = new();
}
