/*
 * Plain data for a reorganize plan: per-file moves, per-folder summaries with counts, a state and
 * a selection flag, and conflicts, where each move and conflict names its root and its track.
 */
namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// What a reorganize run would do: the folders it covers, the files it moves and the moves it cannot make.
/// </summary>
public class ReorganizePlan
{
    public List<ReorganizeMove> Moves { get; set; } = [];

    public List<ReorganizePlanFolder> Folders { get; set; } = [];

    public List<ReorganizeConflict> Conflicts { get; set; } = [];
}

public class ReorganizeMove
{
    public string Root { get; set; } = "";

    /// <summary>
    /// The null-forgiving default only quiets the nullability check, so whoever builds a move must
    /// set the track.
    /// </summary>
    public Track Track { get; set; } = null!;

    public string From { get; set; } = "";

    public string To { get; set; } = "";
}

public class ReorganizePlanFolder
{
    public string Path { get; set; } = "";

    public string Pattern { get; set; } = "";

    public ReorganizeFolderState State { get; set; }

    public bool Selected { get; set; }

    public int ToMove { get; set; }

    public int InPlace { get; set; }

    public int Conflicts { get; set; }
}

public class ReorganizeConflict
{
    public string Root { get; set; } = "";

    /// <summary>
    /// As with a move, the track must be set when the conflict is built.
    /// </summary>
    public Track Track { get; set; } = null!;

    public string To { get; set; } = "";

    public string RelativeFrom { get; set; } = "";

    public string RelativeTo { get; set; } = "";
}
