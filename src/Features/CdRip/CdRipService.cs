using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.CdRip;

public class CdRipService : ICdRipService
{
    /// <summary>
    /// What keeps files from being written into a library folder by a pattern (the folder's own
    /// when null): a missing folder, no pattern, an unknown placeholder or a character no file name
    /// may hold; null when nothing does.
    /// </summary>
    public static string? FolderError(TracksSourceFolder folder, string? pattern, IMultiLanguageService multiLanguageService)
    {
        pattern ??= folder.FilePathSavePattern;
        if (!Directory.Exists(folder.AbsoluteFolderPath))
            return multiLanguageService.GetValue("librarySettings/pathNotFound", folder.AbsoluteFolderPath);
        if (string.IsNullOrWhiteSpace(pattern))
            return multiLanguageService.GetValue("pathPattern/missing");
        if (PathPattern.UnknownPlaceholder(pattern, false) is { } unknown)
            return multiLanguageService.GetValue("pathPattern/unknown", unknown);
        return PathPattern.InvalidCharacter(pattern, false) is { } invalid
            ? multiLanguageService.GetValue("pathPattern/invalidCharacter", invalid.ToString())
            : null;
    }
    public CdRipDraft CreateDraft(string drivePath, List<CdTrack> tracks) => throw new NotImplementedException("[rip]");
    public CdRipDraft? GetDraft(string key) => throw new NotImplementedException("[rip]");
    public CdRipDraft? RunningDraft => throw new NotImplementedException("[rip]");
    public CdRipRequest? RunningRequest => throw new NotImplementedException("[rip]");
    public bool IsRipping => false;
    public Task<List<ReleaseDetail>> LookupAsync(string key, CancellationToken cancellationToken) => throw new NotImplementedException("[rip]");
    public Task<ReleaseDetail> ApplyReleaseAsync(string key, string releaseId, CancellationToken cancellationToken) => throw new NotImplementedException("[rip]");
    public void SetCover(string key, byte[] jpeg) => throw new NotImplementedException("[rip]");
    public void Start(CdRipRequest request) => throw new NotImplementedException("[rip]");
    public void Stop() => throw new NotImplementedException("[rip]");
    public void StopAndWait(TimeSpan timeout) => throw new NotImplementedException("[rip]");
    public StatusViewModel_CdRip GetStatus() => new();
}
