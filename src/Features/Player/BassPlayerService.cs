using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Player;

public class BassPlayerService : IPlayerService
{
    private readonly IUserSettingsService _userSettingsService;
    private bool _playing;
    private RadioStation? _radioStation;
    private float _lengthSeconds;
    private float _positionSeconds;

    public BassPlayerService(IUserSettingsService userSettingsService)
    {
        _userSettingsService = userSettingsService;
    }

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
    /// <summary>
    /// With no output open there is nothing to check.
    /// </summary>
    public void CheckOutputDevice()
    {
    }
    public List<AudioOutputDevice> GetOutputDevices() => [];
    public void SelectOutputDevice(string id) => throw new NotImplementedException("[playback]");
    public int GetLengthInSeconds(Track track) => throw new NotImplementedException("[playback]");
    public void HandleWake() => throw new NotImplementedException("[playback]");
    public bool IsOutputFallback => throw new NotImplementedException("[playback]");
    public bool IsPlaying => _playing;
    public bool IsRadio => _radioStation != null;
    public string RadioCaption => "";
    public string RadioNowPlaying => "";
    public string RadioFaviconUrl => "";
    public string RadioHomepage => "";
    public PlayerBackground RadioBackground => new();
    public Guid? RadioStationId => null;
    public string RadioStationUuid => "";
    public float LengthSeconds => _lengthSeconds;
    public float PositionPercent { get => _lengthSeconds > 0 ? _positionSeconds * 100 / _lengthSeconds : 0; set => throw new NotImplementedException("[playback]"); }
    public float PositionSeconds { get => _positionSeconds; set => throw new NotImplementedException("[playback]"); }
    public float VolumePercent { get => _userSettingsService.UserSettings.PlayerAppVolumePercent ?? 100; set => throw new NotImplementedException("[playback]"); }
    public bool Mute { get => _userSettingsService.UserSettings.PlayerMute; set => throw new NotImplementedException("[playback]"); }
}
