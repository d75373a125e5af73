using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Player;

public class BassPlayerService : IPlayerService
{
    public bool StartOrContinue() => throw new NotImplementedException("[playback]");
    public void PlayCurrentQueueTrack() => throw new NotImplementedException("[playback]");
    public int BeginRadio(RadioStation station) => throw new NotImplementedException("[radio]");
    public void OpenRadio(int generation, string streamUrl) => throw new NotImplementedException("[radio]");
    public void FailRadio(int generation, string message) => throw new NotImplementedException("[radio]");
    public void RememberRadio() => throw new NotImplementedException("[radio]");
    public void RememberPosition() => throw new NotImplementedException("[playback]");
    public void Pause() => throw new NotImplementedException("[playback]");
    public void Stop() => throw new NotImplementedException("[playback]");
    public void Previous() => throw new NotImplementedException("[playback]");
    public void Next() => throw new NotImplementedException("[playback]");
    public void CheckOutputDevice() => throw new NotImplementedException("[playback]");
    public List<AudioOutputDevice> GetOutputDevices() => throw new NotImplementedException("[playback]");
    public void SelectOutputDevice(string id) => throw new NotImplementedException("[playback]");
    public int GetLengthInSeconds(Track track) => throw new NotImplementedException("[playback]");
    public void HandleWake() => throw new NotImplementedException("[playback]");
    public bool IsOutputFallback => throw new NotImplementedException("[playback]");
    public bool IsPlaying => throw new NotImplementedException("[playback]");
    public bool IsRadio => throw new NotImplementedException("[radio]");
    public string RadioCaption => throw new NotImplementedException("[radio]");
    public string RadioNowPlaying => throw new NotImplementedException("[radio]");
    public string RadioFaviconUrl => throw new NotImplementedException("[radio]");
    public string RadioHomepage => throw new NotImplementedException("[radio]");
    public PlayerBackground RadioBackground => throw new NotImplementedException("[radio]");
    public Guid? RadioStationId => throw new NotImplementedException("[radio]");
    public string RadioStationUuid => throw new NotImplementedException("[radio]");
    public float LengthSeconds => throw new NotImplementedException("[playback]");
    public float PositionPercent { get => throw new NotImplementedException("[playback]"); set => throw new NotImplementedException("[playback]"); }
    public float PositionSeconds { get => throw new NotImplementedException("[playback]"); set => throw new NotImplementedException("[playback]"); }
    public float VolumePercent { get => throw new NotImplementedException("[playback]"); set => throw new NotImplementedException("[playback]"); }
    public bool Mute { get => throw new NotImplementedException("[playback]"); set => throw new NotImplementedException("[playback]"); }
}
