using System.Globalization;
using System.Text.Json.Serialization;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// One audio file of the library or the computer, with the tags read from it by TagLibSharp.
/// The file-derived members are kept in the library file; the path parts are worked out.
/// </summary>
public class Track
{
    // The stars, 1 to 5, as ID3v2 popularimeter values (the scale media players share).
    private static readonly byte[] _popularimeterByStars = [0, 1, 64, 128, 196, 255];
    private const string PopularimeterUser = "Windows Media Player 9 Series";

    public Guid ID { get; set; } = Guid.NewGuid();

    public string FullFilePath { get; set; } = "";

    /// <summary>
    /// The folder of the file.
    /// </summary>
    [JsonIgnore]
    public string AbsolutePath => Path.GetDirectoryName(FullFilePath) ?? "";

    [JsonIgnore]
    public string FileName => Path.GetFileName(FullFilePath);

    public string Title { get; set; } = "";

    public string[] Performers { get; set; } = [];

    public string[] AlbumArtists { get; set; } = [];

    /// <summary>
    /// The performers, else the album artists.
    /// </summary>
    [JsonIgnore]
    public string Artist => string.Join("; ", Performers.Length > 0 ? Performers : AlbumArtists);

    public string Album { get; set; } = "";

    public int NbrOnAlbum { get; set; }

    public int DiscNumber { get; set; }

    public string[] Composers { get; set; } = [];

    public int Year { get; set; }

    public string[] Genres { get; set; } = [];

    /// <summary>
    /// Stars from 0 to 5.
    /// </summary>
    public int Rating { get; set; }

    public string MusicBrainzReleaseID { get; set; } = "";

    /// <summary>
    /// "Artist - Title", or what there is of it, else the file name.
    /// </summary>
    [JsonIgnore]
    public string Caption => string.Join(" - ", new[] { Artist, Title }.Where(part => part.Length > 0)) is { Length: > 0 } caption ? caption : FileName;

    public double LengthSeconds { get; set; }

    [JsonIgnore]
    public string LengthFormated => TimeSpan.FromSeconds(Math.Floor(LengthSeconds)).ToString(LengthSeconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss", CultureInfo.InvariantCulture);

    public long FileSize { get; set; }

    [JsonIgnore]
    public string FileSizeFormatted => FileSize >= 1024 * 1024
        ? (FileSize / (1024.0 * 1024)).ToString("0.0", CultureInfo.CurrentCulture) + " MB"
        : (FileSize / 1024.0).ToString("0", CultureInfo.CurrentCulture) + " KB";

    public DateTime AddedToLibraryDateTime { get; set; }

    public DateTime FileModificationDateTime { get; set; }

    public DateTime FileCreationDateTime { get; set; }

    /// <summary>
    /// The cover file in the track's folder, empty when it has none.
    /// </summary>
    public string CoverImageFileName { get; set; } = "";

    public bool HasEmbeddedPictures { get; set; }

    /// <summary>
    /// A track read from the file; coverFileName is looked for beside it.
    /// </summary>
    public static Track FromFile(FileInfo file, string? coverFileName)
    {
        var track = new Track { FullFilePath = file.FullName, AddedToLibraryDateTime = DateTime.Now };
        track.ReadFile(coverFileName);
        return track;
    }

    /// <summary>
    /// Reads the tags, length and file dates again. A file TagLib can't read keeps its file data
    /// and is titled by its name.
    /// </summary>
    public void ReadFile(string? coverFileName)
    {
        var file = new FileInfo(FullFilePath);
        FileSize = file.Length;
        FileModificationDateTime = file.LastWriteTime;
        FileCreationDateTime = file.CreationTime;
        CoverImageFileName = !string.IsNullOrEmpty(coverFileName) && File.Exists(Path.Combine(AbsolutePath, coverFileName)) ? coverFileName : "";
        try
        {
            using var tagFile = TagLib.File.Create(FullFilePath);
            TagLib.Tag tag = tagFile.Tag;
            Title = tag.Title ?? "";
            Performers = tag.Performers ?? [];
            AlbumArtists = tag.AlbumArtists ?? [];
            Album = tag.Album ?? "";
            NbrOnAlbum = (int)tag.Track;
            DiscNumber = (int)tag.Disc;
            Composers = tag.Composers ?? [];
            Year = (int)tag.Year;
            Genres = tag.Genres ?? [];
            MusicBrainzReleaseID = tag.MusicBrainzReleaseId ?? "";
            HasEmbeddedPictures = tag.Pictures.Length > 0;
            LengthSeconds = tagFile.Properties?.Duration.TotalSeconds ?? 0;
            Rating = ReadRating(tagFile);
        }
        catch (Exception ex) when (ex is TagLib.UnsupportedFormatException or TagLib.CorruptFileException or IOException)
        {
            Title = Path.GetFileNameWithoutExtension(FullFilePath);
        }
    }

    public byte[] GetFirstEmbeddedPicture()
    {
        using var tagFile = TagLib.File.Create(FullFilePath);
        return tagFile.Tag.Pictures.FirstOrDefault()?.Data.Data ?? [];
    }

    /// <summary>
    /// Writes the tags back into the file, then takes its new dates and size.
    /// </summary>
    public void SaveTags()
    {
        MusicFileWrites.Shared.Run(() =>
        {
            using var tagFile = TagLib.File.Create(FullFilePath);
            TagLib.Tag tag = tagFile.Tag;
            tag.Title = Title;
            tag.Performers = Performers;
            tag.AlbumArtists = AlbumArtists;
            tag.Album = Album;
            tag.Track = (uint)Math.Max(0, NbrOnAlbum);
            tag.Disc = (uint)Math.Max(0, DiscNumber);
            tag.Composers = Composers;
            tag.Year = (uint)Math.Max(0, Year);
            tag.Genres = Genres;
            tag.MusicBrainzReleaseId = string.IsNullOrEmpty(MusicBrainzReleaseID) ? null : MusicBrainzReleaseID;
            WriteRating(tagFile, Rating);
            tagFile.Save();
        });
        var file = new FileInfo(FullFilePath);
        FileSize = file.Length;
        FileModificationDateTime = file.LastWriteTime;
    }

    private static int ReadRating(TagLib.File tagFile)
    {
        if (tagFile.GetTag(TagLib.TagTypes.Id3v2) is TagLib.Id3v2.Tag id3
            && id3.GetFrames<TagLib.Id3v2.PopularimeterFrame>().FirstOrDefault() is { } frame)
        {
            return Array.FindLastIndex(_popularimeterByStars, value => value <= frame.Rating);
        }
        if (tagFile.GetTag(TagLib.TagTypes.Xiph) is TagLib.Ogg.XiphComment xiph
            && int.TryParse(xiph.GetFirstField("RATING"), out int percent))
        {
            return Math.Clamp((percent + 10) / 20, 0, 5);
        }
        return 0;
    }

    private static void WriteRating(TagLib.File tagFile, int stars)
    {
        stars = Math.Clamp(stars, 0, 5);
        if (tagFile.GetTag(TagLib.TagTypes.Id3v2, tagFile is TagLib.Mpeg.AudioFile) is TagLib.Id3v2.Tag id3)
        {
            TagLib.Id3v2.PopularimeterFrame.Get(id3, PopularimeterUser, true).Rating = _popularimeterByStars[stars];
        }
        if (tagFile.GetTag(TagLib.TagTypes.Xiph) is TagLib.Ogg.XiphComment xiph)
        {
            xiph.SetField("RATING", (stars * 20).ToString(CultureInfo.InvariantCulture));
        }
    }
}
