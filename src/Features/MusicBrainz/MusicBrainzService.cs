/*
 * Turns MusicBrainz JSON answers into ReleaseCandidate and ReleaseDetail objects and fetches front
 * covers. Every MusicBrainz call goes through GetMusicBrainzAsync, and every HTTP call through
 * SendAsync. Release and disc id lookups end in ToDetail, while the cover methods chain
 * DownloadCoverAsync, FindCoverAsync and TryAutoCoverAsync, each falling back to a weaker way of
 * finding a cover. The pending dictionary holds candidate lists from StorePending, which hands out
 * a key, until TakePending removes them or they expire.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// Speaks the MusicBrainz web service (ws/2, JSON) and the Cover Art Archive at the addresses of
/// LocalSoundOptions, and keeps the release lookups that wait for the user's choice. MusicBrainz
/// requests go one at a time and a second apart, as its rate limit asks. A server that can't be
/// reached, doesn't answer in time or answers an error fails with an HttpRequestException.
/// </summary>
public class MusicBrainzService : IMusicBrainzService
{
    /// <summary>
    /// Both release and disc id lookups use this list, so ToDetail finds tracks, credits, release
    /// groups, genres, media and disc ids in either answer.
    /// </summary>
    private const string Includes = "recordings+artist-credits+release-groups+genres+media+discids";
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan RequestSpacing = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan PendingLifetime = TimeSpan.FromHours(1);

    private readonly LocalSoundOptions _options;
    /// <summary>
    /// One client serves both services; when its Timeout fires, the call fails with a
    /// TaskCanceledException, which SendAsync turns into an HttpRequestException.
    /// </summary>
    private readonly HttpClient _client = new() { Timeout = RequestTimeout };
    private readonly SemaphoreSlim _musicBrainzGate = new(1, 1);
    private readonly ConcurrentDictionary<string, PendingLookup> _pending = new();
    /// <summary>
    /// Read and written only while the gate is held; its default value lies far in the past, so the
    /// first request never waits.
    /// </summary>
    private DateTime _lastRequest;

    public MusicBrainzService(IOptions<LocalSoundOptions> options)
    {
        _options = options.Value;
        // TryAddWithoutValidation keeps the header as written, without parsing it. ToString(3)
        // gives major.minor.build, e.g. "1.2.0", and an empty string when there is no version.
        _client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent",
            $"LocalSound/{typeof(MusicBrainzService).Assembly.GetName().Version?.ToString(3)} ( https://www.lorsalio.example/localsound )");
    }

    public async Task<ReleaseQueryResult> QueryAsync(ReleaseQuery query, CancellationToken cancellationToken)
    {
        // A 404 comes back as null, which yields an empty result with Count 0.
        JsonNode? answer = await GetMusicBrainzAsync($"release?query={Uri.EscapeDataString(query.ToLucene())}&limit={query.Limit}", cancellationToken);
        return new ReleaseQueryResult
        {
            Count = (int?)answer?["count"] ?? 0,
            Candidates = Nodes(answer?["releases"]).Select(ToCandidate).ToList(),
        };
    }

    public async Task<ReleaseDetail> LookupAsync(string releaseId, CancellationToken cancellationToken)
    {
        // A missing release turns into a NotFound HttpRequestException, so callers handle one
        // exception type.
        JsonNode release = await GetMusicBrainzAsync($"release/{Uri.EscapeDataString(releaseId)}?inc={Includes}", cancellationToken)
            ?? throw new HttpRequestException($"MusicBrainz has no release {releaseId}.", null, HttpStatusCode.NotFound);
        // With no disc id and a trackCount of 0, ToDetail matches no medium and DiscNumber stays
        // 1.
        return ToDetail(release, null, 0);
    }

    /// <summary>
    /// toc is MusicBrainz's: the first and last track numbers, the lead-out and each track's offset
    /// in frames, separated by spaces (or '+'). A disc MusicBrainz doesn't know gives no releases;
    /// each release's DiscNumber is its medium with that disc id, else with trackCount tracks.
    /// </summary>
    public async Task<List<ReleaseDetail>> LookupDiscAsync(string discId, string toc, int trackCount, CancellationToken cancellationToken)
    {
        // E.g. "1 3 50000 150 20000 35000" becomes "1+3+50000+150+20000+35000"; RemoveEmptyEntries
        // drops doubled separators.
        string tocQuery = string.Join('+', toc.Split([' ', '+'], StringSplitOptions.RemoveEmptyEntries));
        JsonNode? answer = await GetMusicBrainzAsync($"discid/{Uri.EscapeDataString(discId)}?toc={tocQuery}&inc={Includes}", cancellationToken);
        return Nodes(answer?["releases"]).Select(release => ToDetail(release, discId, trackCount)).ToList();
    }

    /// <summary>
    /// The release's front cover, else its release group's; empty when neither has one.
    /// </summary>
    public async Task<byte[]> DownloadCoverAsync(string releaseId, string? releaseGroupId, CancellationToken cancellationToken)
    {
        // An empty release id skips the release itself and asks only for the release group's
        // cover.
        byte[] image = releaseId.Length > 0 ? await GetCoverAsync("release/" + releaseId, cancellationToken) : [];
        return image.Length == 0 && !string.IsNullOrEmpty(releaseGroupId) ? await GetCoverAsync("release-group/" + releaseGroupId, cancellationToken) : image;
    }

    /// <summary>
    /// The cover by the release id (byId), else by the album's title and artist (byTitleAndArtist)
    /// when that finds one album; empty when none.
    /// </summary>
    public async Task<byte[]> TryAutoCoverAsync(string releaseId, string album, string artist, bool byId, bool byTitleAndArtist, CancellationToken cancellationToken)
    {
        // With null as the group, a release lacking its own front cover gives empty here, and only
        // then is the title and artist search tried.
        byte[] image = byId && releaseId.Length > 0 ? await DownloadCoverAsync(releaseId, null, cancellationToken) : [];
        return image.Length == 0 && byTitleAndArtist ? (await FindCoverAsync("", album, artist, cancellationToken)).Image : image;
    }

    /// <summary>
    /// Found by the release id's cover, else by the one release group whose releases carry the
    /// album's title and artist; Unclear when several release groups do.
    /// </summary>
    public async Task<CoverSearchResult> FindCoverAsync(string releaseId, string album, string artist, CancellationToken cancellationToken)
    {
        // Title and Artist here are the caller's own values, since no release data was read.
        if (releaseId.Length > 0 && await DownloadCoverAsync(releaseId, null, cancellationToken) is { Length: > 0 } cover)
        {
            return new CoverSearchResult { Outcome = CoverSearchOutcome.Found, Image = cover, ReleaseId = releaseId, Title = album, Artist = artist };
        }
        // With no album title there is nothing to search by, so the result keeps its default
        // NotFound.
        if (string.IsNullOrWhiteSpace(album))
        {
            return new CoverSearchResult();
        }

        // Comparison ignores surrounding spaces and case under the current culture, so " Abbey
        // Road" equals "abbey road".
        static bool Same(string one, string other) => string.Equals(one.Trim(), other.Trim(), StringComparison.CurrentCultureIgnoreCase);
        ReleaseQueryResult found = await QueryAsync(new ReleaseQuery { Artist = artist, Album = album }, cancellationToken);
        // An empty artist accepts any credit. Only exact title matches count, so a hit with a
        // longer title is left out.
        List<ReleaseCandidate> same = found.Candidates.Where(candidate => Same(candidate.Title, album) && (artist.Length == 0 || Same(candidate.Artist, artist))).ToList();
        // Several editions sharing one release group count as one album; matches spread over two
        // groups make the verdict Unclear.
        if (same.Select(candidate => candidate.ReleaseGroupId).Distinct().Count() > 1)
        {
            return new CoverSearchResult { Outcome = CoverSearchOutcome.Unclear };
        }
        // The first match, in the order the search returned, supplies the cover, falling back to
        // its group's cover. No match or no image gives NotFound.
        if (same.FirstOrDefault() is not { } release || await DownloadCoverAsync(release.Id, release.ReleaseGroupId, cancellationToken) is not { Length: > 0 } image)
        {
            return new CoverSearchResult();
        }
        return new CoverSearchResult
        {
            Outcome = CoverSearchOutcome.Found, Image = image, ReleaseId = release.Id, ReleaseGroupId = release.ReleaseGroupId, Title = release.Title, Artist = release.Artist,
        };
    }

    public string StorePending(IReadOnlyList<ReleaseCandidate> candidates, TagSnapshot snapshot, Guid trackId)
    {
        // Expired entries are swept only when a new one is stored; removing while enumerating is
        // allowed on a ConcurrentDictionary.
        foreach (var old in _pending.Where(pending => DateTime.UtcNow - pending.Value.Created > PendingLifetime))
        {
            _pending.TryRemove(old.Key, out _);
        }
        string key = Guid.NewGuid().ToString("N");
        // ToList copies the candidates, so later changes to the caller's list don't reach the
        // entry; Created comes from PendingLookup's initializer.
        _pending[key] = new PendingLookup { Candidates = candidates.ToList(), Snapshot = snapshot, TrackId = trackId };
        return key;
    }

    /// <summary>
    /// Removing on take makes a key usable once; a second take of it, or one after expiry, gives
    /// null.
    /// </summary>
    public PendingLookup? TakePending(string key) => _pending.TryRemove(key, out PendingLookup? pending) ? pending : null;

    /// <summary>
    /// This only peeks, so the entry stays for TakePending.
    /// </summary>
    public IReadOnlyList<ReleaseCandidate> CandidatesFor(string key) => _pending.TryGetValue(key, out PendingLookup? pending) ? pending.Candidates : [];

    /// <summary>
    /// The JSON answer of a ws/2 path (which has its query already); null for 404.
    /// </summary>
    private async Task<JsonNode?> GetMusicBrainzAsync(string path, CancellationToken cancellationToken)
    {
        // A cancellation here throws before the try, so the finally never releases a gate that
        // wasn't taken.
        await _musicBrainzGate.WaitAsync(cancellationToken);
        try
        {
            // E.g. last request at 12.3 s and now 12.8 s gives a 0.5 s wait; after a longer pause
            // the wait is negative and skipped.
            TimeSpan wait = _lastRequest + RequestSpacing - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                await Task.Delay(wait, cancellationToken);
            }
            using HttpResponseMessage response = await SendAsync($"{_options.MusicBrainzUrl.TrimEnd('/')}/ws/2/{path}&fmt=json", cancellationToken);
            // The path already has a query, so fmt=json is appended with '&'. Any other error
            // status throws through EnsureSuccessStatusCode.
            return response.StatusCode == HttpStatusCode.NotFound ? null
                : JsonNode.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync(cancellationToken));
        }
        catch (JsonException ex)
        {
            // A body that isn't JSON is wrapped so callers still see only HttpRequestException.
            throw new HttpRequestException("MusicBrainz answered something else than JSON.", ex);
        }
        finally
        {
            // Set in finally, so failed and cancelled requests also space the next one, and before
            // Release, so the next holder reads it.
            _lastRequest = DateTime.UtcNow;
            _musicBrainzGate.Release();
        }
    }

    private async Task<byte[]> GetCoverAsync(string path, CancellationToken cancellationToken)
    {
        using HttpResponseMessage response = await SendAsync($"{_options.CoverArtArchiveUrl.TrimEnd('/')}/{path}/front", cancellationToken);
        // A 404 means there is no front cover and yields an empty array instead of an error.
        return response.StatusCode == HttpStatusCode.NotFound ? [] : await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync(cancellationToken);
    }

    /// <summary>
    /// A GET whose timeout fails like a refused connection.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(string url, CancellationToken cancellationToken)
    {
        try
        {
            return await _client.GetAsync(url, cancellationToken);
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The caller's token isn't cancelled, so the cancellation came from the client's
            // Timeout. A caller's own cancel passes through unchanged.
            throw new HttpRequestException($"{new Uri(url).Authority} did not answer within {RequestTimeout.TotalSeconds} seconds.", ex);
        }
    }

    /// <summary>
    /// A missing or non-array node gives an empty sequence; OfType skips null elements.
    /// </summary>
    private static IEnumerable<JsonNode> Nodes(JsonNode? array) => array is JsonArray items ? items.OfType<JsonNode>() : [];

    /// <summary>
    /// A missing node or JSON null gives "".
    /// </summary>
    private static string Text(JsonNode? node) => (string?)node ?? "";

    /// <summary>
    /// An artist credit as one name: each credited name followed by its join phrase.
    /// </summary>
    private static string Credit(JsonNode? credit) => string.Concat(Nodes(credit).Select(part => Text(part["name"]) + Text(part["joinphrase"])));

    /// <summary>
    /// Highest count first, title-cased invariantly, e.g. "progressive rock" becomes "Progressive
    /// Rock"; on a tie the earlier genre wins, as OrderByDescending is stable.
    /// </summary>
    private static string TopGenre(JsonNode? genres) =>
        Nodes(genres).OrderByDescending(genre => (int?)genre["count"] ?? 0).Select(genre => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Text(genre["name"]))).FirstOrDefault() ?? "";

    /// <summary>
    /// Format groups media by format name, e.g. two CDs and a DVD give "2×CD + DVD".
    /// </summary>
    private static ReleaseCandidate ToCandidate(JsonNode release) => new()
    {
        Id = Text(release["id"]),
        ReleaseGroupId = Text(release["release-group"]?["id"]),
        Title = Text(release["title"]),
        Artist = Credit(release["artist-credit"]),
        Date = Text(release["date"]),
        Country = Text(release["country"]),
        Format = string.Join(" + ", Nodes(release["media"]).GroupBy(medium => Text(medium["format"])).Select(format => format.Count() > 1 ? $"{format.Count()}×{format.Key}" : format.Key)),
        TrackCount = (int?)release["track-count"] ?? 0,
        Score = (int?)release["score"] ?? 0,
    };

    private static ReleaseDetail ToDetail(JsonNode release, string? discId, int trackCount)
    {
        List<JsonNode> media = Nodes(release["media"]).ToList();
        string artist = Credit(release["artist-credit"]);
        // A release without its own date takes its release group's first release date.
        string date = Text(release["date"]) is { Length: > 0 } released ? released : Text(release["release-group"]?["first-release-date"]);
        // The medium holding the disc id wins. Otherwise the first medium with trackCount tracks
        // is taken, a step skipped when trackCount is 0. If neither matches, disc is null and
        // DiscNumber is 1.
        JsonNode? disc = media.FirstOrDefault(medium => Nodes(medium["discs"]).Any(known => Text(known["id"]) == discId))
            ?? media.FirstOrDefault(medium => trackCount > 0 && (int?)medium["track-count"] == trackCount);
        // Year takes the first four digits, so "1999-05-01" gives 1999, and shorter or non-numeric
        // dates give 0. A track without its own credit takes the recording's, else the release
        // artist. Lengths are in milliseconds, so 245000 gives 245.0 seconds.
        return new ReleaseDetail
        {
            Id = Text(release["id"]),
            ReleaseGroupId = Text(release["release-group"]?["id"]),
            Title = Text(release["title"]),
            Artist = artist,
            Year = date.Length >= 4 && int.TryParse(date[..4], out int year) ? year : 0,
            Genre = TopGenre(release["genres"]) is { Length: > 0 } genre ? genre : TopGenre(release["release-group"]?["genres"]),
            DiscNumber = (int?)disc?["position"] ?? 1,
            DiscCount = Math.Max(1, media.Count),
            Tracks = media.SelectMany(medium => Nodes(medium["tracks"]).Select(track => new ReleaseTrack
            {
                DiscNumber = (int?)medium["position"] ?? 1,
                Number = (int?)track["position"] ?? 0,
                Title = Text(track["title"]),
                Artist = Credit(track["artist-credit"] ?? track["recording"]?["artist-credit"]) is { Length: > 0 } credit ? credit : artist,
                LengthSeconds = ((int?)track["length"] ?? (int?)track["recording"]?["length"] ?? 0) / 1000.0,
            })).ToList(),
        };
    }
}
