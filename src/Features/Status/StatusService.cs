using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.SignalR;

namespace LorsaLio.LocalSound.Features.Status;

public class StatusService : IStatusService
{
    public void AddMessage(MessageType messageType, string text, int minShowDurationSeconds = 2, int maxShowDurationSeconds = 5) => throw new NotImplementedException("[start]");
    public void DismissMessage(long id) => throw new NotImplementedException("[start]");
    public void AddProgress(Guid id, string caption, float initialPercent, string? cancelUrl = null) => throw new NotImplementedException("[start]");
    public void UpdateProgress(Guid id, float percent, string? caption = null) => throw new NotImplementedException("[start]");
    public void RemoveProgress(Guid id) => throw new NotImplementedException("[start]");
    public void SetLock(string title, string caption, float? percent, bool canCancel) => throw new NotImplementedException("[start]");
    public void RemoveLock() => throw new NotImplementedException("[start]");
    public void RefreshTrack(Track track) => throw new NotImplementedException("[start]");
    public void RemoveTrack(Track track) => throw new NotImplementedException("[start]");
    public void RefreshArea(Area area) => throw new NotImplementedException("[start]");
    public void NotifyChanged() => throw new NotImplementedException("[start]");
    public Task WaitForChangeAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[start]");
    public StatusViewModel GetStatusViewModel() => throw new NotImplementedException("[start]");
    public bool HasTransientStatus => throw new NotImplementedException("[start]");
    public int LastViewTrackCount { get => throw new NotImplementedException("[start]"); set => throw new NotImplementedException("[start]"); }
    public int LastViewCardCount { get => throw new NotImplementedException("[start]"); set => throw new NotImplementedException("[start]"); }
    public int LastLibraryCardCount { get => throw new NotImplementedException("[start]"); set => throw new NotImplementedException("[start]"); }
}
