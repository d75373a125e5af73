using LorsaLio.LocalSound.Features.CdRip;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// The rip dialog's form: the disc's tracks to choose from, the album metadata,
/// the library folder with its pattern, and the format with the MP3 bitrate.
/// </summary>
public class CdRipViewModel
{
    public string PopupID { get; set; }

    public string DraftKey { get; set; }

    public string Error { get; set; }

    /// <summary>
    /// Whether the rip is running.
    /// </summary>
    public bool Running { get; set; }

    /// <summary>
    /// Whether the release's front cover was found.
    /// </summary>
    public bool HasCover { get; set; }

    /// <summary>
    /// The matched release's MusicBrainz id.
    /// </summary>
    public string MusicBrainzReleaseId { get; set; }

    public string AlbumArtist { get; set; }

    public string Album { get; set; }

    public string Genre { get; set; }

    /// <summary>
    /// Year and the disc fields are strings, so the form can hold whatever was typed, including
    /// text that is not a number.
    /// </summary>
    public string Year { get; set; }

    public string DiscNumber { get; set; }

    public string DiscCount { get; set; }

    public CdRipFormat Format { get; set; }

    /// <summary>
    /// The chosen bitrate is one of the Mp3Bitrates options.
    /// </summary>
    public int Mp3Bitrate { get; set; }

    /// <summary>
    /// The Mp3Bitrate options (CdRipEncoder.Mp3Bitrates).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<int> Mp3Bitrates { get; set; } = CdRipEncoder.Mp3Bitrates;

    /// <summary>
    /// The library folders the files can land in, each with its pattern.
    /// </summary>
    public System.Collections.Generic.List<CdRipFolderOption> Folders { get; set; } = [];

    /// <summary>
    /// The selected library folder.
    /// </summary>
    public string LibraryFolder { get; set; }

    /// <summary>
    /// This is the pattern for the selected LibraryFolder; PatternError is set when it is rejected.
    /// </summary>
    public string Pattern { get; set; }

    /// <summary>
    /// The error message of a rejected pattern.
    /// </summary>
    public string PatternError { get; set; }

    public bool OverwriteExisting { get; set; }

    /// <summary>
    /// Tracks and Folders start as empty lists, so the form can enumerate them without a null
    /// check.
    /// </summary>
    public System.Collections.Generic.List<CdRipTrackRow> Tracks { get; set; } = [];
}

/// <summary>
/// One library folder the rip can file the tracks in, with its pattern, whether
/// it is recursive, and an error when it cannot be used.
/// </summary>
public class CdRipFolderOption
{
    public string Path { get; set; }

    public string Pattern { get; set; }

    public bool Recursive { get; set; }

    /// <summary>
    /// A folder whose Error is set cannot be used as a rip target.
    /// </summary>
    public string Error { get; set; }
}

/// <summary>
/// One track of the disc: its index, whether it is selected, its metadata, and the
/// rip's state and progress.
/// </summary>
public class CdRipTrackRow
{
    public int TrackIndex { get; set; }

    public bool Selected { get; set; }

    /// <summary>
    /// The track's artist.
    /// </summary>
    public string Performer { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// The track's length, like 3:20.
    /// </summary>
    public string Length { get; set; }

    /// <summary>
    /// The track's rip state.
    /// </summary>
    public string State { get; set; }

    /// <summary>
    /// The track's rip progress in percent.
    /// </summary>
    public int Percent { get; set; }

    /// <summary>
    /// The track's rip state as display text.
    /// </summary>
    public string StateText { get; set; }
}
