using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using ManagedBass;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LorsaLio.LocalSound.Features.Player;

/// <summary>
/// Plays the play queue's current track through BASS, one stream at a time. Volume, mute, the
/// output device and where the last track stood are kept in the user settings. A radio station
/// takes the queue's place until a track plays again: its stream's ICY name and StreamTitle
/// metadata are read as they come, its icon colours the player, and it is kept for the next start.
/// </summary>
public partial class BassPlayerService : IPlayerService, IDisposable
{
    /// <summary>
    /// BASS on Linux lists the system default as a device of its own; the menu offers it already.
    /// </summary>
    private const string DefaultDriver = "default";

    private readonly IUserSettingsService _userSettingsService;
    private readonly ILibraryService _libraryService;
    private readonly IStatusService _statusService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IThemesService _themesService;
    private readonly ILogger<BassPlayerService> _logger;
    private readonly object _gate = new();
    /// <summary>
    /// Held here so the delegate lives as long as BASS may call it.
    /// </summary>
    private readonly SyncProcedure _endSync;
    private readonly SyncProcedure _metadataSync;
    private static readonly HttpClient _iconClient = new() { Timeout = TimeSpan.FromSeconds(10) };
    private RadioStation? _radioStation;
    /// <summary>
    /// Counts BeginRadio calls; a track or a stop moves it on too, so a late stream is dropped.
    /// </summary>
    private int _radioGeneration;
    private string? _radioStreamUrl;
    private string _radioIcyName = "";
    private string _radioNowPlaying = "";
    private byte[] _radioIcon = [];
    private int _stream;
    private Track? _streamTrack;
    /// <summary>
    /// The BASS device in use; 0 until the first stream opens one.
    /// </summary>
    private int _device;
    private bool _isOutputFallback;

    public BassPlayerService(IUserSettingsService userSettingsService, ILibraryService libraryService, IStatusService statusService,
        IMultiLanguageService multiLanguageService, IThemesService themesService, ILogger<BassPlayerService> logger)
    {
        _userSettingsService = userSettingsService;
        _libraryService = libraryService;
        _statusService = statusService;
        _multiLanguageService = multiLanguageService;
        _themesService = themesService;
        _logger = logger;
        _endSync = (_, channel, _, _) => ThreadPool.QueueUserWorkItem(_ => TrackEnded(channel));
        _metadataSync = (_, channel, _, _) => ThreadPool.QueueUserWorkItem(_ => RadioMetadata(channel));

        // The station of the last session waits for Play.
        if (Settings.PlayerRadioStation is { } station)
        {
            _radioStation = station;
            _radioStreamUrl = Settings.PlayerRadioStreamUrl;
            LoadRadioIcon(_radioGeneration, station);
        }
    }

    private UserSettings.UserSettings Settings => _userSettingsService.UserSettings;

    /// <summary>
    /// Continues the paused track or station, else starts the station or the current queue track
    /// where it was left, else the queue's first.
    /// </summary>
    public bool StartOrContinue()
    {
        bool playing;
        RadioStation? reopen = null;
        string? streamUrl = null;
        lock (_gate)
        {
            // A paused stream goes on; a closed one opens again at the address it had.
            if (_radioStation != null && _stream == 0)
            {
                (reopen, streamUrl) = (_radioStation, _radioStreamUrl ?? _radioStation.Url);
            }
        }
        if (reopen != null)
        {
            int generation = BeginRadio(reopen);
            Task.Run(() => OpenRadio(generation, streamUrl!));
            return true;
        }
        lock (_gate)
        {
            if (_radioStation == null && _libraryService.CurrentPlayQueueTrack == null)
            {
                _libraryService.MoveNext();
            }
            Track? track = _libraryService.CurrentPlayQueueTrack;
            playing = _radioStation != null ? Bass.ChannelPlay(_stream)
                : track != null && (_stream != 0 && _streamTrack?.ID == track.ID ? Bass.ChannelPlay(_stream) : Open(track, true));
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

    /// <summary>
    /// Closes what plays and shows the station at once; its icon is fetched meanwhile.
    /// </summary>
    public int BeginRadio(RadioStation station)
    {
        int generation;
        lock (_gate)
        {
            RememberPosition();
            FreeStream();
            generation = ++_radioGeneration;
            _radioStation = station;
            _radioStreamUrl = null;
            _radioIcyName = "";
            _radioNowPlaying = "";
            _radioIcon = [];
        }
        LoadRadioIcon(generation, station);
        _statusService.RefreshArea(Area.Player);
        return generation;
    }

    /// <summary>
    /// Connects to the stream away from the lock, as BASS waits for the station's answer.
    /// </summary>
    public void OpenRadio(int generation, string streamUrl)
    {
        lock (_gate)
        {
            if (generation != _radioGeneration || !OpenOutput())
            {
                return;
            }
        }
        int stream = Bass.CreateStream(streamUrl, 0, BassFlags.Default, null);
        Errors error = Bass.LastError;
        string name;
        lock (_gate)
        {
            if (generation != _radioGeneration)
            {
                if (stream != 0)
                {
                    Bass.StreamFree(stream);
                }
                return;
            }
            if (stream != 0)
            {
                FreeStream();
                _stream = stream;
                _radioStreamUrl = streamUrl;
                _radioIcyName = ReadTag(stream, TagType.ICY, "icy-name:") ?? ReadTag(stream, TagType.HTTP, "icy-name:") ?? "";
                // Set before the title is read, so that no title in between is missed.
                Bass.ChannelSetSync(stream, SyncFlags.MetadataReceived, 0, _metadataSync);
                _radioNowPlaying = ReadStreamTitle(stream);
                ApplyVolume();
                Bass.ChannelPlay(stream);
                RememberRadio();
            }
            name = RadioCaption.Length > 0 ? RadioCaption : streamUrl;
        }
        if (stream != 0)
        {
            _statusService.RefreshArea(Area.Player);
            return;
        }
        _logger.LogWarning("BASS can't open the stream {Url}: {Error}", streamUrl, error);
        FailRadio(generation, _multiLanguageService.GetValue(error switch
        {
            Errors.FileOpen => "radio/cantOpen/FileOpen",
            Errors.Timeout => "radio/cantOpen/Timeout",
            Errors.FileFormat => "radio/cantOpen/FileFormat",
            _ => "radio/cantOpen",
        }, name));
    }

    /// <summary>
    /// The station that could not be opened is left, and not kept for the next start.
    /// </summary>
    public void FailRadio(int generation, string message)
    {
        lock (_gate)
        {
            if (generation != _radioGeneration)
            {
                return;
            }
            FreeStream();
            _radioStation = null;
            _radioStreamUrl = null;
            RememberRadio();
        }
        _statusService.AddMessage(MessageType.Error, message);
        _statusService.RefreshArea(Area.Player);
    }

    public void RememberRadio()
    {
        lock (_gate)
        {
            Settings.PlayerRadioStation = _radioStation;
            Settings.PlayerRadioStreamUrl = _radioStreamUrl;
            _userSettingsService.Save();
        }
    }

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
            _radioGeneration++;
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
    /// <summary>
    /// The station's name, else the name its stream gives.
    /// </summary>
    public string RadioCaption => _radioStation is { Name.Length: > 0 } station ? station.Name : _radioIcyName;
    public string RadioNowPlaying => _radioNowPlaying;
    /// <summary>
    /// Null when the station has no icon.
    /// </summary>
    public string RadioFaviconUrl => _radioStation is { Favicon.Length: > 0 } station ? station.Favicon : null;
    public string RadioHomepage => _radioStation?.Homepage ?? "";
    public PlayerBackground RadioBackground => _themesService.GetPlayerBackground(_radioIcon);
    /// <summary>
    /// Null for a directory station the listener has not added.
    /// </summary>
    public Guid? RadioStationId => _radioStation is { } station && station.Id != Guid.Empty ? station.Id : null;
    public string RadioStationUuid => _radioStation?.StationUuid ?? "";

    /// <summary>
    /// The open stream's length; with none open, the current queue track's.
    /// </summary>
    public float LengthSeconds
    {
        get
        {
            lock (_gate)
            {
                if (IsRadio)
                {
                    return 0;
                }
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
                if (IsRadio)
                {
                    return;
                }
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
        if (_radioStation != null)
        {
            _radioGeneration++;
            _radioStation = null;
            _radioStreamUrl = null;
            RememberRadio();
        }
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

    /// <summary>
    /// A new StreamTitle of the playing station.
    /// </summary>
    private void RadioMetadata(int channel)
    {
        lock (_gate)
        {
            if (channel != _stream || !IsRadio)
            {
                return;
            }
            _radioNowPlaying = ReadStreamTitle(channel);
        }
        _statusService.RefreshArea(Area.Player);
    }

    /// <summary>
    /// The station's icon, for the player's backdrop, unless another station came meanwhile.
    /// </summary>
    private void LoadRadioIcon(int generation, RadioStation station)
    {
        if (!Uri.TryCreate(station.Favicon, UriKind.Absolute, out Uri? icon) || icon.Scheme is not ("http" or "https"))
        {
            return;
        }
        Task.Run(async () =>
        {
            try
            {
                byte[] image = await _iconClient.GetByteArrayAsync(icon);
                lock (_gate)
                {
                    if (generation != _radioGeneration)
                    {
                        return;
                    }
                    _radioIcon = image;
                }
                _statusService.NotifyChanged();
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                _logger.LogInformation("The icon of {Station} could not be read: {Message}", station.Name, ex.Message);
            }
        });
    }

    /// <summary>
    /// The value of the first "name: value" line of a tag list that starts with the name.
    /// </summary>
    private static string? ReadTag(int stream, TagType type, string name) =>
        Extensions.ExtractMultiStringUtf8(Bass.ChannelGetTags(stream, type))
            .FirstOrDefault(line => line.StartsWith(name, StringComparison.OrdinalIgnoreCase))?[name.Length..].Trim();

    /// <summary>
    /// The title in the stream's "StreamTitle='...';" metadata; empty without one.
    /// </summary>
    private static string ReadStreamTitle(int stream)
    {
        IntPtr meta = Bass.ChannelGetTags(stream, TagType.META);
        return meta == IntPtr.Zero ? "" : StreamTitle().Match(Marshal.PtrToStringUTF8(meta) ?? "").Groups[1].Value.Trim();
    }

    [GeneratedRegex("StreamTitle='(.*?)';", RegexOptions.Singleline)]
    private static partial Regex StreamTitle();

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
