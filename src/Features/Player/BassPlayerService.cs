using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using ManagedBass;

namespace LorsaLio.LocalSound.Features.Player;

/// <summary>
/// Plays the play queue's current track through BASS, one stream at a time. Volume, mute, the
/// output device and where the last track stood are kept in the user settings.
/// </summary>
public class BassPlayerService : IPlayerService, IDisposable
{
    /// <summary>
    /// BASS on Linux lists the system default as a device of its own; the menu offers it already.
    /// </summary>
    private const string DefaultDriver = "default";

    private readonly IUserSettingsService _userSettingsService;
    private readonly ILibraryService _libraryService;
    private readonly IStatusService _statusService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly ILogger<BassPlayerService> _logger;
    private readonly object _gate = new();
    /// <summary>
    /// Held here so the delegate lives as long as BASS may call it.
    /// </summary>
    private readonly SyncProcedure _endSync;
    private RadioStation? _radioStation;
    private int _stream;
    private Track? _streamTrack;
    /// <summary>
    /// The BASS device in use; 0 until the first stream opens one.
    /// </summary>
    private int _device;
    private bool _isOutputFallback;

    public BassPlayerService(IUserSettingsService userSettingsService, ILibraryService libraryService, IStatusService statusService,
        IMultiLanguageService multiLanguageService, ILogger<BassPlayerService> logger)
    {
        _userSettingsService = userSettingsService;
        _libraryService = libraryService;
        _statusService = statusService;
        _multiLanguageService = multiLanguageService;
        _logger = logger;
        _endSync = (_, channel, _, _) => ThreadPool.QueueUserWorkItem(_ => TrackEnded(channel));
    }

    private UserSettings.UserSettings Settings => _userSettingsService.UserSettings;

    /// <summary>
    /// Continues the paused track, else starts the current queue track where it was left, else the
    /// queue's first.
    /// </summary>
    public bool StartOrContinue()
    {
        bool playing;
        lock (_gate)
        {
            if (_libraryService.CurrentPlayQueueTrack == null)
            {
                _libraryService.MoveNext();
            }
            Track? track = _libraryService.CurrentPlayQueueTrack;
            playing = track != null && (_stream != 0 && _streamTrack?.ID == track.ID ? Bass.ChannelPlay(_stream) : Open(track, true));
        }
        _statusService.NotifyChanged();
        return playing;
    }

    public void PlayCurrentQueueTrack()
    {
        lock (_gate)
        {
            if (_libraryService.CurrentPlayQueueTrack is { } track)
            {
                Open(track, false);
            }
            else
            {
                FreeStream();
            }
        }
        _statusService.NotifyChanged();
    }

    public int BeginRadio(RadioStation station) => throw new NotImplementedException("[radio]");
    public void OpenRadio(int generation, string streamUrl) => throw new NotImplementedException("[radio]");
    public void FailRadio(int generation, string message) => throw new NotImplementedException("[radio]");
    public void RememberRadio() => throw new NotImplementedException("[radio]");

    /// <summary>
    /// Saves the playing track and its position, from where StartOrContinue resumes after a restart.
    /// </summary>
    public void RememberPosition()
    {
        lock (_gate)
        {
            if (_stream == 0 || _streamTrack == null)
            {
                return;
            }
            Settings.PlayerTrackID = _streamTrack.ID;
            Settings.PlayerTrackPositionSeconds = PositionSeconds;
            _userSettingsService.Save();
        }
    }

    public void Pause()
    {
        lock (_gate)
        {
            if (_stream != 0 && Bass.ChannelPause(_stream))
            {
                RememberPosition();
            }
        }
        _statusService.NotifyChanged();
    }

    /// <summary>
    /// Closes the track; the next start plays the current queue track from its beginning.
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            FreeStream();
            Settings.PlayerTrackID = null;
            Settings.PlayerTrackPositionSeconds = null;
        }
        _statusService.NotifyChanged();
    }

    public void Previous()
    {
        lock (_gate)
        {
            if (_libraryService.MovePrevious())
            {
                Open(_libraryService.CurrentPlayQueueTrack!, false);
            }
        }
        _statusService.NotifyChanged();
    }

    public void Next()
    {
        lock (_gate)
        {
            if (_libraryService.MoveNext())
            {
                Open(_libraryService.CurrentPlayQueueTrack!, false);
            }
        }
        _statusService.NotifyChanged();
    }

    /// <summary>
    /// Moves to the chosen device when it came back, or to the system default when it went away.
    /// </summary>
    public void CheckOutputDevice()
    {
        lock (_gate)
        {
            string savedId = Settings.PlayerOutputDeviceId ?? "";
            if (_device == 0 || savedId.Length == 0)
            {
                return;
            }
            int wanted = FindDevice(savedId);
            if (wanted == _device || (wanted < 0 && _isOutputFallback))
            {
                return;
            }
            SwitchOutput();
        }
        _statusService.NotifyChanged();
    }

    /// <summary>
    /// The enabled output devices, their BASS driver names as ids.
    /// </summary>
    public List<AudioOutputDevice> GetOutputDevices()
    {
        List<AudioOutputDevice> devices = [];
        for (int device = 1; Bass.GetDeviceInfo(device, out DeviceInfo info); device++)
        {
            if (info.IsEnabled && info.Driver != DefaultDriver)
            {
                devices.Add(new AudioOutputDevice { Id = info.Driver, Name = info.Name });
            }
        }
        return devices;
    }

    /// <summary>
    /// An empty id chooses the system default.
    /// </summary>
    public void SelectOutputDevice(string id)
    {
        lock (_gate)
        {
            Settings.PlayerOutputDeviceId = id ?? "";
            Settings.PlayerOutputDeviceName = GetOutputDevices().FirstOrDefault(device => device.Id == id)?.Name ?? "";
            _userSettingsService.Save();
            if (_device != 0)
            {
                SwitchOutput();
            }
        }
        _statusService.NotifyChanged();
    }

    /// <summary>
    /// The length BASS reads from the file, else the one its tags gave.
    /// </summary>
    public int GetLengthInSeconds(Track track)
    {
        lock (_gate)
        {
            int stream = OpenOutput() ? Bass.CreateStream(track.FullFilePath, 0, 0, BassFlags.Decode) : 0;
            if (stream == 0)
            {
                return (int)track.LengthSeconds;
            }
            double seconds = Bass.ChannelBytes2Seconds(stream, Bass.ChannelGetLength(stream));
            Bass.StreamFree(stream);
            return (int)Math.Round(seconds);
        }
    }

    /// <summary>
    /// After a sleep the devices may have changed and the page missed the player's changes.
    /// </summary>
    public void HandleWake()
    {
        CheckOutputDevice();
        _statusService.RefreshArea(Area.Player);
    }

    public bool IsOutputFallback => _isOutputFallback;

    public bool IsPlaying
    {
        get
        {
            lock (_gate)
            {
                return _stream != 0 && Bass.ChannelIsActive(_stream) == PlaybackState.Playing;
            }
        }
    }

    public bool IsRadio => _radioStation != null;
    public string RadioCaption => "";
    public string RadioNowPlaying => "";
    public string RadioFaviconUrl => "";
    public string RadioHomepage => "";
    public PlayerBackground RadioBackground => new();
    public Guid? RadioStationId => null;
    public string RadioStationUuid => "";

    /// <summary>
    /// The open stream's length; with none open, the current queue track's.
    /// </summary>
    public float LengthSeconds
    {
        get
        {
            lock (_gate)
            {
                return _stream != 0
                    ? (float)Bass.ChannelBytes2Seconds(_stream, Bass.ChannelGetLength(_stream))
                    : (float)(_libraryService.CurrentPlayQueueTrack?.LengthSeconds ?? 0);
            }
        }
    }

    public float PositionPercent
    {
        get
        {
            float length = LengthSeconds;
            return length > 0 ? PositionSeconds * 100 / length : 0;
        }
        set => PositionSeconds = Math.Clamp(value, 0, 100) * LengthSeconds / 100;
    }

    /// <summary>
    /// With no stream open, the remembered position of the current queue track, where it will start.
    /// </summary>
    public float PositionSeconds
    {
        get
        {
            lock (_gate)
            {
                if (_stream != 0)
                {
                    return (float)Bass.ChannelBytes2Seconds(_stream, Bass.ChannelGetPosition(_stream));
                }
                Track? track = _libraryService.CurrentPlayQueueTrack;
                return track != null && Settings.PlayerTrackID == track.ID ? Settings.PlayerTrackPositionSeconds ?? 0 : 0;
            }
        }
        set
        {
            lock (_gate)
            {
                float seconds = Math.Clamp(value, 0, LengthSeconds);
                if (_stream != 0)
                {
                    Bass.ChannelSetPosition(_stream, Bass.ChannelSeconds2Bytes(_stream, seconds));
                }
                else if (_libraryService.CurrentPlayQueueTrack is { } track)
                {
                    Settings.PlayerTrackID = track.ID;
                    Settings.PlayerTrackPositionSeconds = seconds;
                }
            }
            _statusService.NotifyChanged();
        }
    }

    public float VolumePercent
    {
        get => Settings.PlayerAppVolumePercent ?? 100;
        set
        {
            lock (_gate)
            {
                Settings.PlayerAppVolumePercent = Math.Clamp(value, 0, 100);
                ApplyVolume();
            }
            _statusService.NotifyChanged();
        }
    }

    public bool Mute
    {
        get => Settings.PlayerMute;
        set
        {
            lock (_gate)
            {
                Settings.PlayerMute = value;
                ApplyVolume();
            }
            _statusService.NotifyChanged();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            RememberPosition();
            FreeStream();
            if (_device != 0)
            {
                Bass.CurrentDevice = _device;
                Bass.Free();
                _device = 0;
            }
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Opens the track in place of the open stream and plays it, from its remembered position when
    /// resuming; a file that can't be opened is reported.
    /// </summary>
    private bool Open(Track track, bool resume)
    {
        float start = resume && Settings.PlayerTrackID == track.ID ? Settings.PlayerTrackPositionSeconds ?? 0 : 0;
        FreeStream();
        int stream = OpenOutput() ? Bass.CreateStream(track.FullFilePath) : 0;
        if (stream == 0)
        {
            _logger.LogWarning("BASS can't play {Path}: {Error}", track.FullFilePath, Bass.LastError);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("player/cantPlay", track.FileName));
            return false;
        }

        _stream = stream;
        _streamTrack = track;
        Bass.ChannelSetSync(stream, SyncFlags.End, 0, _endSync);
        ApplyVolume();
        if (start > 0)
        {
            Bass.ChannelSetPosition(stream, Bass.ChannelSeconds2Bytes(stream, start));
        }
        Settings.PlayerTrackID = track.ID;
        Settings.PlayerTrackPositionSeconds = start;
        return Bass.ChannelPlay(stream);
    }

    /// <summary>
    /// A track played to its end: the queue moves on, wrapping when it loops, else playback stops.
    /// </summary>
    private void TrackEnded(int channel)
    {
        lock (_gate)
        {
            if (channel != _stream)
            {
                return;
            }
            if (_libraryService.MoveNext())
            {
                Open(_libraryService.CurrentPlayQueueTrack!, false);
            }
            else
            {
                FreeStream();
                Settings.PlayerTrackPositionSeconds = 0;
            }
        }
        _statusService.NotifyChanged();
    }

    private void FreeStream()
    {
        if (_stream != 0)
        {
            Bass.StreamFree(_stream);
        }
        _stream = 0;
        _streamTrack = null;
    }

    private void ApplyVolume()
    {
        if (_stream != 0)
        {
            Bass.ChannelSetAttribute(_stream, ChannelAttribute.Volume, Mute ? 0 : VolumePercent / 100.0);
        }
    }

    /// <summary>
    /// Opens an output once: the chosen device, else the system default.
    /// </summary>
    private bool OpenOutput()
    {
        if (_device == 0)
        {
            SwitchOutput();
        }
        return _device != 0;
    }

    /// <summary>
    /// Takes the chosen device when it is there, else the system default (a fallback when a device
    /// was chosen), and moves the open stream to it.
    /// </summary>
    private void SwitchOutput()
    {
        string savedId = Settings.PlayerOutputDeviceId ?? "";
        int wanted = savedId.Length > 0 ? FindDevice(savedId) : -1;
        int device = wanted > 0 ? wanted : FindDevice(null);
        if (!Bass.Init(device) && Bass.LastError != Errors.Already)
        {
            _logger.LogWarning("BASS can't open output device {Device}: {Error}", device, Bass.LastError);
            return;
        }
        if (device > 0)
        {
            Bass.CurrentDevice = device;
        }

        bool fallback = savedId.Length > 0 && wanted < 0;
        if (fallback && !_isOutputFallback)
        {
            string name = string.IsNullOrEmpty(Settings.PlayerOutputDeviceName) ? savedId : Settings.PlayerOutputDeviceName;
            _statusService.AddMessage(MessageType.Warning, _multiLanguageService.GetValue("player/outputFallback", name));
        }
        _isOutputFallback = fallback;
        if (_stream != 0 && _device != Bass.CurrentDevice)
        {
            Bass.ChannelSetDevice(_stream, Bass.CurrentDevice);
        }
        _device = Bass.CurrentDevice;
    }

    /// <summary>
    /// The enabled device with this driver name, or the system default for null; -1 when missing.
    /// </summary>
    private static int FindDevice(string? id)
    {
        for (int device = 1; Bass.GetDeviceInfo(device, out DeviceInfo info); device++)
        {
            if (info.IsEnabled && (id == null ? info.IsDefault : info.Driver == id))
            {
                return device;
            }
        }
        return -1;
    }
}
