namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// One audio file of the library or the computer, with the tags read from it.
/// </summary>
public class Track
{
    public Guid ID { get; set; } = Guid.NewGuid();

    public string FullFilePath { get; set; } = "";

    public string AbsolutePath { get; set; } = "";

    public string FileName { get; set; } = "";

    public string Title { get; set; } = "";

    public string[] Performers { get; set; } = [];

    public string[] AlbumArtists { get; set; } = [];

    public string Artist { get; set; } = "";

    public string Album { get; set; } = "";

    public int NbrOnAlbum { get; set; }

    public int DiscNumber { get; set; }

    public string[] Composers { get; set; } = [];

    public int Year { get; set; }

    public string[] Genres { get; set; } = [];

    public int Rating { get; set; }

    public string MusicBrainzReleaseID { get; set; } = "";

    public string Caption { get; set; } = "";

    public string LengthFormated { get; set; } = "";

    public string FileSizeFormatted { get; set; } = "";

    public DateTime AddedToLibraryDateTime { get; set; }

    public DateTime FileModificationDateTime { get; set; }

    public DateTime FileCreationDateTime { get; set; }

    public string CoverImageFileName { get; set; } = "";

    public bool HasEmbeddedPictures { get; set; }

    public byte[] GetFirstEmbeddedPicture() => throw new NotImplementedException("[library]");

    public void SaveTags() => throw new NotImplementedException("[library]");
}
