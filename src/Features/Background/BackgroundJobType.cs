/*
 * Kinds of background job, numbered from 1 so the enum's default zero value is no kind.
 */
namespace LorsaLio.LocalSound.Features.Background;

public enum BackgroundJobType
{
    FullSyncLibrary = 1,
    DeltaSyncLibrary = 2,
    CleanupOldLogFiles = 3,
    FetchAlbumCover = 4,
    AddNewMediaFiles = 5,
    ReorganizeFiles = 6,
    ReorganizeRollback = 7,
    FillMissingFolderCovers = 8
}
