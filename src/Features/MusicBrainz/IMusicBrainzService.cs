using System.Text.Json;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

public interface IMusicBrainzService
{
    Task<ReleaseQueryResult> QueryAsync(ReleaseQuery query, CancellationToken cancellationToken);
    Task<ReleaseDetail> LookupAsync(string releaseId, CancellationToken cancellationToken);
    Task<List<ReleaseDetail>> LookupDiscAsync(string discId, string toc, int trackCount, CancellationToken cancellationToken);
    Task<byte[]> DownloadCoverAsync(string releaseId, string? releaseGroupId, CancellationToken cancellationToken);
    Task<byte[]> TryAutoCoverAsync(string releaseId, string album, string artist, bool byId, bool byTitleAndArtist, CancellationToken cancellationToken);
    Task<CoverSearchResult> FindCoverAsync(string releaseId, string album, string artist, CancellationToken cancellationToken);
    /// <summary>
    /// The returned key is what TakePending and CandidatesFor accept to reach the stored
    /// candidates, snapshot and track id.
    /// </summary>
    string StorePending(IReadOnlyList<ReleaseCandidate> candidates, TagSnapshot snapshot, Guid trackId);
    /// <summary>
    /// The result is nullable, so callers must handle a key that has nothing pending.
    /// </summary>
    PendingLookup? TakePending(string key);
    IReadOnlyList<ReleaseCandidate> CandidatesFor(string key);
}
