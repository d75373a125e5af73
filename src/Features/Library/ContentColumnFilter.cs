using System.Globalization;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// One column's filter, kept as typed: contains-text, an exact value, a From/To range or the picked
/// values, as the column's kind takes them. Also a dynamic playlist's rule.
/// </summary>
public class ContentColumnFilter
{
    public FieldType FieldType { get; set; }

    public string Text { get; set; } = "";

    public string Exact { get; set; } = "";

    public string From { get; set; } = "";

    public string To { get; set; } = "";

    public List<string> Selected { get; set; } = [];

    /// <summary>
    /// Whether it narrows anything.
    /// </summary>
    public bool IsActive => Text.Length > 0 || Exact.Length > 0 || From.Length > 0 || To.Length > 0 || Selected.Count > 0;

    public static ContentFilterKind KindOf(FieldType field) => field switch
    {
        FieldType.Genre or FieldType.Rating or FieldType.Format => ContentFilterKind.MultiSelect,
        FieldType.AddedToLibraryDateTime or FieldType.FileCreationDateTime or FieldType.FileModificationDateTime => ContentFilterKind.Date,
        FieldType.NbrOnAlbum or FieldType.PlayListPosition or FieldType.Year or FieldType.Disc => ContentFilterKind.Number,
        FieldType.Length => ContentFilterKind.Duration,
        _ => ContentFilterKind.Text,
    };

    /// <summary>
    /// A typed value of the column's kind as a number: days for dates, seconds for durations;
    /// null when it doesn't parse.
    /// </summary>
    public static double? Parse(ContentFilterKind kind, string value)
    {
        value = value.Trim();
        switch (kind)
        {
            case ContentFilterKind.Date:
                return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime iso)
                    || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out iso)
                    ? iso.Date.Ticks / (double)TimeSpan.TicksPerDay : null;
            case ContentFilterKind.Duration:
                string[] parts = value.Split(':');
                double seconds = 0;
                foreach (string part in parts)
                {
                    if (parts.Length > 3 || !uint.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out uint number))
                        return null;
                    seconds = seconds * 60 + number;
                }
                return seconds;
            default:
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out int integer) ? integer : null;
        }
    }

    /// <summary>
    /// The field value of a track as a number of the column's kind, as Parse gives them.
    /// </summary>
    public static double NumberOf(Track track, FieldType field, int playListPosition) => field switch
    {
        FieldType.AddedToLibraryDateTime => track.AddedToLibraryDateTime.Date.Ticks / (double)TimeSpan.TicksPerDay,
        FieldType.FileCreationDateTime => track.FileCreationDateTime.Date.Ticks / (double)TimeSpan.TicksPerDay,
        FieldType.FileModificationDateTime => track.FileModificationDateTime.Date.Ticks / (double)TimeSpan.TicksPerDay,
        FieldType.Length => Math.Floor(track.LengthSeconds),
        FieldType.NbrOnAlbum => track.NbrOnAlbum,
        FieldType.Disc => track.DiscNumber,
        FieldType.Year => track.Year,
        FieldType.Rating => track.Rating,
        FieldType.PlayListPosition => playListPosition,
        _ => 0,
    };

    /// <summary>
    /// The values a track has for a column: one for most, several for genres and composers.
    /// </summary>
    public static IEnumerable<string> TextsOf(Track track, FieldType field) => field switch
    {
        FieldType.Title => [track.Title],
        FieldType.Album => [track.Album],
        FieldType.Artist => [track.Artist],
        FieldType.Genre => track.Genres,
        FieldType.Composer => track.Composers,
        FieldType.Format => [Path.GetExtension(track.FullFilePath).TrimStart('.').ToLowerInvariant()],
        FieldType.Rating => [track.Rating.ToString(CultureInfo.InvariantCulture)],
        _ => [],
    };

    /// <summary>
    /// Whether the track passes; values that don't parse narrow nothing.
    /// </summary>
    public bool Matches(Track track, int playListPosition)
    {
        ContentFilterKind kind = KindOf(FieldType);
        switch (kind)
        {
            case ContentFilterKind.Text:
                return Text.Length == 0 || TextsOf(track, FieldType).Any(value => value.Contains(Text.Trim(), StringComparison.CurrentCultureIgnoreCase));
            case ContentFilterKind.MultiSelect:
                return Selected.Count == 0 || TextsOf(track, FieldType).DefaultIfEmpty("").Any(value => Selected.Contains(value, StringComparer.CurrentCultureIgnoreCase));
            default:
                double value = NumberOf(track, FieldType, playListPosition);
                return !(Parse(kind, Exact) is { } exact && value != exact)
                    && !(Parse(kind, From) is { } from && value < from)
                    && !(Parse(kind, To) is { } to && value > to);
        }
    }
}
