/*
 * Each kind is a string constant, compared as text. They cover a run's start and folders, file and
 * cover moves, cover copies and removals, skips, and the commit, completion and rollback.
 */
namespace LorsaLio.LocalSound.Features.Library;

// The entry kinds a reorganize journal records.
public static class ReorganizeJournalEntryType
{
    public const string Start = "start";
    public const string Folder = "folder";
    public const string Move = "move";
    public const string CoverMove = "coverMove";
    public const string CoverCopy = "coverCopy";
    public const string CoverRemoved = "coverRemoved";
    public const string Skip = "skip";
    public const string Commit = "commit";
    public const string Done = "done";
    public const string RolledBack = "rolledBack";
}
