using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.CdRip;

public class CdRipService : ICdRipService
{
    public static string? FolderError(TracksSourceFolder folder, string? pattern, IMultiLanguageService multiLanguageService) => throw new NotImplementedException("[computer]");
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
