using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LocalSound.Stubs;

/// <summary>
/// Stand-in for the MusicBrainz web service (LocalSoundOptions.MusicBrainzUrl) at /ws/2, JSON only,
/// answered from the releases of Data/musicbrainz.json (stored as a release lookup gives them):
/// release search by a Lucene query of field:"phrase" terms joined by AND (artist, release,
/// recording, reid, rgid; a release matches when each phrase's words stand in a row in that field),
/// release lookup by id, and disc id lookup (by the disc id, else by a toc whose tracks are as many
/// and as long, to 3 seconds, as a medium's). Like MusicBrainz it refuses requests without a
/// User-Agent.
/// </summary>
public static partial class MusicBrainz
{
    public static void Map(WebApplication app)
    {
        RouteGroupBuilder service = app.MapGroup("/ws/2").AddEndpointFilter(async (context, next) =>
            string.IsNullOrWhiteSpace(context.HttpContext.Request.Headers.UserAgent) ? Results.StatusCode(StatusCodes.Status403Forbidden) : await next(context));

        service.MapGet("/release", (string? query, int? limit) =>
        {
            var terms = Term().Matches(query ?? "").Select(term => (Field: term.Groups[1].Value.ToLowerInvariant(),
                Phrase: Words(Regex.Replace(term.Groups[2].Success ? term.Groups[2].Value : term.Groups[3].Value, @"\\(.)", "$1")))).ToList();
            var found = Releases().Select(release => (Release: release, Matches: terms.Select(term => Values(release, term.Field).Select(Words)
                    .Where(value => value.Contains(term.Phrase)).OrderBy(value => value.Length).FirstOrDefault()).ToList()))
                .Where(result => terms.Count > 0 && result.Matches.All(value => value != null))
                .Select(result => (result.Release, Score: 100 - 15 * result.Matches.Where((value, index) => value != terms[index].Phrase).Count()))
                .OrderByDescending(result => result.Score).ToList();
            return Json(new JsonObject
            {
                ["created"] = DateTime.UtcNow.ToString("O"),
                ["count"] = found.Count,
                ["offset"] = 0,
                ["releases"] = new JsonArray(found.Take(limit ?? 25).Select(result => Summary(result.Release, result.Score)).ToArray()),
            });
        });

        service.MapGet("/release/{id}", (string id) => Releases().FirstOrDefault(release => (string?)release["id"] == id) is { } release ? Json(release) : NotFound());

        service.MapGet("/discid/{id}", (string id, string? toc) =>
        {
            List<JsonNode> releases = Releases();
            List<JsonNode> withDisc = releases.Where(release => Media(release).SelectMany(Discs).Any(disc => (string?)disc["id"] == id)).ToList();
            if (withDisc.Count > 0)
            {
                JsonNode disc = Media(withDisc[0]).SelectMany(Discs).First(disc => (string?)disc["id"] == id).DeepClone();
                disc["releases"] = new JsonArray(withDisc.Select(release => release.DeepClone()).ToArray());
                return Json(disc);
            }

            // toc: first track, last track, lead-out, then each track's offset, in frames of 1/75 s.
            int[] numbers = (toc ?? "").Split([' ', '+'], StringSplitOptions.RemoveEmptyEntries).Select(part => int.TryParse(part, out int number) ? number : -1).ToArray();
            if (numbers.Length < 4 || numbers.Any(number => number < 0))
            {
                return toc == null ? NotFound() : Results.Json(new { error = "Invalid toc." }, statusCode: StatusCodes.Status400BadRequest);
            }
            int[] offsets = numbers[3..];
            double[] seconds = offsets.Select((offset, index) => ((index + 1 < offsets.Length ? offsets[index + 1] : numbers[2]) - offset) / 75.0).ToArray();
            List<JsonNode> fuzzy = releases.Where(release => Media(release).Any(medium => Tracks(medium).Select(track => ((int?)track["length"] ?? 0) / 1000.0).ToArray() is { } lengths
                && lengths.Length == seconds.Length && lengths.Zip(seconds).All(pair => Math.Abs(pair.First - pair.Second) <= 3))).ToList();
            return fuzzy.Count == 0 ? NotFound() : Json(new JsonObject
            {
                ["release-count"] = fuzzy.Count,
                ["release-offset"] = 0,
                ["releases"] = new JsonArray(fuzzy.Select(release => release.DeepClone()).ToArray()),
            });
        });
    }

    [GeneratedRegex(@"(\w+):(?:""((?:\\.|[^""\\])*)""|([^\s()""]+))")]
    private static partial Regex Term();

    private static List<JsonNode> Releases() =>
        JsonNode.Parse(File.ReadAllText(StubServer.DataFile("musicbrainz.json")))!["releases"]!.AsArray().OfType<JsonNode>().ToList();

    private static IEnumerable<JsonNode> Media(JsonNode release) => release["media"]!.AsArray().OfType<JsonNode>();

    private static IEnumerable<JsonNode> Discs(JsonNode medium) => medium["discs"]?.AsArray().OfType<JsonNode>() ?? [];

    private static IEnumerable<JsonNode> Tracks(JsonNode medium) => medium["tracks"]!.AsArray().OfType<JsonNode>();

    private static IEnumerable<string> Values(JsonNode release, string field)
    {
        var credit = release["artist-credit"]!.AsArray().OfType<JsonNode>().ToList();
        return field switch
        {
            "release" => [(string)release["title"]!],
            "artist" => credit.Select(part => (string)part["artist"]!["name"]!).Prepend(string.Concat(credit.Select(part => (string)part["name"]! + (string?)part["joinphrase"]))),
            "recording" => Media(release).SelectMany(Tracks).Select(track => (string)track["title"]!),
            "reid" => [(string)release["id"]!],
            "rgid" => [(string)release["release-group"]!["id"]!],
            _ => [],
        };
    }

    /// <summary>
    /// The words of a text, lower case, each followed by a space and the first led by one.
    /// </summary>
    private static string Words(string text) =>
        " " + string.Concat(Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(word => word.Length > 0).Select(word => word + " "));

    /// <summary>
    /// A release as a search lists it: its media without tracks, with its score and track count.
    /// </summary>
    private static JsonNode Summary(JsonNode release, int score)
    {
        JsonObject summary = release.DeepClone().AsObject();
        summary.Remove("genres");
        summary["score"] = score;
        summary["track-count"] = Media(release).SelectMany(Tracks).Count();
        foreach (JsonObject medium in summary["media"]!.AsArray().OfType<JsonObject>())
        {
            medium.Remove("tracks");
            medium.Remove("discs");
        }
        return summary;
    }

    private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    private static IResult NotFound() => Results.Json(new { error = "Not Found" }, statusCode: StatusCodes.Status404NotFound);
}
