using System.Text.Json;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class MusicBrainzService : IMusicBrainzService
{
    public Task<ReleaseQueryResult> QueryAsync(ReleaseQuery query, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public Task<ReleaseDetail> LookupAsync(string releaseId, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public Task<List<ReleaseDetail>> LookupDiscAsync(string discId, string toc, int trackCount, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public Task<byte[]> DownloadCoverAsync(string releaseId, string? releaseGroupId, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public Task<byte[]> TryAutoCoverAsync(string releaseId, string album, string artist, bool byId, bool byTitleAndArtist, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public Task<CoverSearchResult> FindCoverAsync(string releaseId, string album, string artist, CancellationToken cancellationToken) => throw new NotImplementedException("[musicbrainz]");
    public string StorePending(IReadOnlyList<ReleaseCandidate> candidates, TagSnapshot snapshot, Guid trackId) => throw new NotImplementedException("[musicbrainz]");
    public PendingLookup? TakePending(string key) => throw new NotImplementedException("[musicbrainz]");
    public IReadOnlyList<ReleaseCandidate> CandidatesFor(string key) => throw new NotImplementedException("[musicbrainz]");
}
