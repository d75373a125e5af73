using System.Text;
using System.Text.Json;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The reorganize journal: one JSON entry a line, each written through to the disk before the
/// step it records, so a run cut short can be undone from it.
/// </summary>
public static class ReorganizeJournal
{
    public const string FileName = "reorganize.journal";

    public static void Append(string path, ReorganizeJournalEntry entry)
    {
        byte[] line = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(entry) + "\n");
        using var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
        stream.Write(line);
        stream.Flush(true);
    }

    /// <summary>
    /// The entries in the order written; a line cut off by a crash is left out.
    /// </summary>
    public static List<ReorganizeJournalEntry> Read(string path)
    {
        var entries = new List<ReorganizeJournalEntry>();
        foreach (string line in File.ReadAllLines(path).Where(line => line.Length > 0))
        {
            try
            {
                entries.Add(JsonSerializer.Deserialize<ReorganizeJournalEntry>(line)!);
            }
            catch (JsonException)
            {
            }
        }
        return entries;
    }
}

/// <summary>
/// One journal entry: its kind (ReorganizeJournalEntryType), the track and the paths it concerns.
/// </summary>
public class ReorganizeJournalEntry
{
    public string Type { get; set; } = "";

    public Guid? TrackID { get; set; }

    public string From { get; set; } = "";

    public string To { get; set; } = "";
}
