using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.CdRip;

public interface ICdRipService
{
	// Build the draft the wizard starts from; tracks is the list the window already shows, to the second it reported.
	CdRipDraft CreateDraft(string drivePath, List<CdTrack> tracks);

	/// <summary>
	/// Drafts are found by their key string; a null return means none is held under it.
	/// </summary>
	CdRipDraft? GetDraft(string key);

	CdRipDraft? RunningDraft { get; }

	CdRipRequest? RunningRequest { get; }
	bool IsRipping { get; }

	Task<List<ReleaseDetail>> LookupAsync(string key, CancellationToken cancellationToken);

	Task<ReleaseDetail> ApplyReleaseAsync(string key, string releaseId, CancellationToken cancellationToken);

	void SetCover(string key, byte[] jpeg);

	void Start(CdRipRequest request);
	/// <summary>
	/// Stop does not wait; StopAndWait below is the variant that blocks, up to its timeout.
	/// </summary>
	void Stop();

	// A deliberate close; the others stop their own background work instead of stranding it on a page that has gone
	void StopAndWait(TimeSpan timeout);

	StatusViewModel_CdRip GetStatus();
}
