using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using ImageMagick;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// An atomic snapshot of the player: reading one instance gives a coherent view (it never mixes a new track with the
/// old state), which is the point of the singular NowPlaying object the desktop player asked for. Immutable, so the native
/// callers can read it from any thread.
/// </summary>
internal sealed record NowPlayingState
{
    public bool Ready { get; init; }                 // The CLI desktop sub-command is up (app initialized).
    public bool HasTrack { get; init; }              // A local track is the current queue entry.
    public bool IsRadio { get; init; }               // A radio station is loaded.
    public bool IsPlaying { get; init; }             // Audible right now (also true while still starting up).
    public string Title { get; init; }
    public string Artist { get; init; }              // May be empty.
    public string Album { get; init; }               // May be empty.
    public string TimeText { get; init; }            // e.g. "1:23 / 3:45" or "1:23:45 / 7:10:00"; empty when the length is unknown.
    public int PositionSeconds { get; init; }        // Floored, 0 when there is no local track.
    public int LengthSeconds { get; init; }          // 0 when unknown or for radio.
    public Guid? TrackId { get; init; }              // Null when there is no local track.
    public string CoverKey { get; init; }            // Changes exactly when the cover image (embedded or folder) changes; null without a track.
    public string RadioLogoUrl { get; init; }        // null when unavailable.
    public string ThemeCode { get; init; }
    public string TipPrevious { get; init; }
    public string TipPlay { get; init; }
    public string TipPause { get; init; }
    public string TipNext { get; init; }

    // Derived, kept here so the native side never duplicates these rules.
    public bool HasMedia => Ready && (HasTrack || IsRadio);
    public bool CanSkip => Ready && HasTrack && !IsRadio;
    /// <summary>
    /// IsPlaying is included so a player that is still sounding can be paused even when no track or
    /// station is reported.
    /// </summary>
    public bool CanPlayOrPause => Ready && (HasTrack || IsRadio || IsPlaying);
    public bool CanSeek => CanSkip && LengthSeconds > 0;

    /// <summary>
    /// OS media controls show the station as the artist (title would read "Station - Artist - Song"), matching the HTML five and the station feature.
    /// </summary>
    public void GetMediaTitle(out string title, out string artist)
    {
        title = Title;
        artist = Artist;
        // The swap applies only when a stream title exists; for example, station "Jazz FM" with
        // stream title "Song" gives the title "Song" and the artist "Jazz FM".
        if (IsRadio && !string.IsNullOrEmpty(Artist))
        {
            title = Artist;
            artist = Title;
        }
    }
}


/// <summary>
/// The desktop player's single source of truth, shared with the CLI (which now hosts the native Photino window) the way the
/// 'Capabilities.ToLog' object is shared: a singular, synchronized, thread-safe object with public methods only, no public member variable. It
/// only asks for what it needs, so it never drags the web player in (which would start the web server). Every wait is bounded so the native window's UI
/// thread is never hung while background work (such as a library scan that waits for user input, e.g. a rename clash) is in progress.
/// </summary>
public sealed class NowPlaying
{
    public const string AppName = "LocalSound";      // Title before a track is known (and when there is nothing to play).
    public const int CoverSize = 256;                // The cover PNG is resized to a square relatively small because only small size will decrease player size with a satisfactory covert art

    private readonly ILogger<NowPlaying> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IExceptionHandlerService _exceptionHandlerService;
    private readonly IThemesService _themesService;
    private IPlayerService _playerService;
    private ILibraryService _libraryService;
    private IStatusService _statusService;
    private IMultiLanguageService _multiLanguageService;
    private IUserSettingsService _userSettingsService;
    private volatile bool _started;                   // So other Features only ever see a started object.
    private readonly object _startLock = new object();
    private readonly object _commandLock = new object();

    public NowPlaying(ILogger<NowPlaying> logger, IServiceProvider serviceProvider, IExceptionHandlerService exceptionHandlerService, IThemesService themesService)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _exceptionHandlerService = exceptionHandlerService;
        _themesService = themesService;
    }

    public bool IsStarted => _started;


    /// <summary>
    /// HOST IT ONCE, like 'Capabilities.ToLog': obtains every service it needs. This is all the native desktop window needs: it only displays the state (article,
    /// timing, album) and relays the commands, picking the window's theme from the LocalSound theme; everything else it needs (position, length,
    /// cover) is already in the shared data feature. Safe to call more than once.
    /// </summary>
    public void Start()
    {
        lock (_startLock)
        {
            // A second call returns early, and the lock stops two callers from resolving the
            // services at the same time.
            if (_started) return;
            _playerService = _serviceProvider.GetRequiredService<IPlayerService>();
            _libraryService = _serviceProvider.GetRequiredService<ILibraryService>();
            _statusService = _serviceProvider.GetRequiredService<IStatusService>();
            _multiLanguageService = _serviceProvider.GetRequiredService<IMultiLanguageService>();
            _userSettingsService = _serviceProvider.GetRequiredService<IUserSettingsService>();
            // This is set last. The volatile write means a thread that sees true outside the lock
            // also sees the services assigned above.
            _started = true;
        }
    }


    /// <summary>Stand-in before the state is available; straight from the theme so a re-themed window flips at once.</summary>
    internal NowPlayingState NotReadyState() => new NowPlayingState { Title = AppName, ThemeCode = _themesService.CurrentTheme?.Code };


    /// <summary>Wakes after notification or after the short wait so the loops can notice a cancellation even while nothing changes, needing no bespoke heartbeat.</summary>
    public async Task WaitForChangeAsync(TimeSpan maxWait, CancellationToken stopping)
    {
        using (CancellationTokenSource wait = CancellationTokenSource.CreateLinkedTokenSource(stopping))
        {
            // The timer bounds the wait even if no change is ever signalled.
            wait.CancelAfter(maxWait);
            // Cancellation from either the timeout or the stop token ends up here, so the caller
            // has to check the stop token itself.
            try { await _statusService.WaitForChangeAsync(wait.Token).ConfigureAwait(false); } catch (OperationCanceledException) { }
        }
    }


    /// <see cref="NowPlayingState"/>. Callers outside the store should use the last pushed state, since this recomputes on every call.
    internal NowPlayingState BuildState(out Track track)
    {
        track = _libraryService.CurrentPlayQueueTrack;
        bool isRadio = _playerService.IsRadio;
        // A loaded radio station wins over a queued local track, so the track's data is ignored
        // while radio plays.
        bool hasTrack = !isRadio && track != null;
        float length = hasTrack ? _playerService.LengthSeconds : 0;
        float position = hasTrack ? _playerService.PositionSeconds : 0;
        // NaN and negative readings become 0, so the int casts below always get a usable value.
        if (float.IsNaN(length) || length < 0) length = 0;
        if (float.IsNaN(position) || position < 0) position = 0;
        string title, artist = null, album = null, timeText = null;
        string radioLogoUrl = null;
        if (isRadio)
        {
            // A station without a caption shows the app name, so the title is never empty.
            title = string.IsNullOrEmpty(_playerService.RadioCaption) ? AppName : _playerService.RadioCaption;
            artist = _playerService.RadioNowPlaying;                 // Stream title (ICY) below the station name, like SHOUTcast setups and desktop players show.
            timeText = _multiLanguageService.GetValue("player/live");
            radioLogoUrl = _playerService.RadioFaviconUrl;
        }
        else if (hasTrack)
        {
            // An untagged track falls back to its file name.
            title = string.IsNullOrEmpty(track.Title) ? track.FileName : track.Title;
            artist = track.Artist;
            album = track.Album;
            if (length > 0)                                          // "1:23 / 3:45", with an hour only when there is one.
            {
                string format = length >= 3600 ? @"h\:mm\:ss" : @"m\:ss";
                // Both halves use the same format so they line up; position 83 with length 225
                // gives "1:23 / 3:45", while position 83 with length 4000 gives "0:01:23 /
                // 1:06:40".
                timeText = TimeSpan.FromSeconds((int)position).ToString(format, CultureInfo.InvariantCulture) + " / " + TimeSpan.FromSeconds((int)length).ToString(format, CultureInfo.InvariantCulture);
            }
        }
        else title = AppName;
        return new NowPlayingState
        {
            Ready = true,
            HasTrack = hasTrack,                                             // So the remote can tell "nothing to play" apart from "still starting up".
            IsRadio = isRadio,
            IsPlaying = _playerService.IsPlaying,
            Title = title,
            Artist = artist,
            Album = album,
            TimeText = timeText,                                             // The audible position panel; empty when nothing local is loaded.
            PositionSeconds = (int)position,                                 // The local position, so the native window can anchor its own seek slider.
            LengthSeconds = (int)length,
            TrackId = hasTrack ? track.ID : null,
            CoverKey = hasTrack ? track.ID + "|" + track.HasEmbeddedPictures + "|" + track.CoverImageFileName : null,
            RadioLogoUrl = radioLogoUrl,                                      // null when no logo could be found.
            ThemeCode = _themesService.CurrentTheme?.Code,
            TipPrevious = _multiLanguageService.GetValue("player/menu/previous"),
            TipPlay = _multiLanguageService.GetValue("player/start"),
            TipPause = _multiLanguageService.GetValue("player/pause"),
            TipNext = _multiLanguageService.GetValue("player/next"),
        };
    }


    /// <summary>
    /// The live local position for the seek slider; 0 when there is no local track to seek.
    /// Read straight from the service rather than the last state: the slider only drags far
    /// more often than the 1 Hz position refresh, and finishing the drag must cost no attempt.
    /// </summary>
    public double PositionSecondsNow
    {
        get
        {
            // These are the same conditions BuildState uses for HasTrack, so the slider and the
            // state agree on when there is something to seek.
            if (!_started || _playerService.IsRadio || _libraryService.CurrentPlayQueueTrack == null) return 0;
            float position = _playerService.PositionSeconds;
            return float.IsNaN(position) || position < 0 ? 0 : position;
        }
    }


    /// <summary>Live output level for the window's volume slider: 0..1, driven by Mute and VolumePercent, so the UI always shows the player's real state; 1 before the player is up.</summary>
    public double Volume
    {
        get
        {
            if (!_started) return 1;
            // A VolumePercent of 150 still shows as 1, and Mute shows as 0 whatever the percent
            // is.
            return _playerService.Mute ? 0 : Math.Clamp(_playerService.VolumePercent / 100.0, 0, 1);
        }
    }


    /// <summary>Queues a transport command (previous, play/pause, next) on a worker thread, then lets the window read the new state and say so.</summary>
    internal void QueueCommand(PlayerCommand command)
    {
        // Commands that arrive before Start are dropped without notice.
        if (!_started) return;
        ThreadPool.QueueUserWorkItem(_ => RunCommand(command));
    }

    /// <summary>Queues moving the local audible position to <paramref name="seconds"/>: the seek slider's release. Bass clamps; NaN is ignored.</summary>
    public void QueueSeek(double seconds)
    {
        if (!_started) return;
        ThreadPool.QueueUserWorkItem(_ => RunSeek(seconds));
    }

    /// <summary>Queues setting the output level (0..1) and remembering it as the volume to restore; invoked on every change of the window's volume slider.</summary>
    public void QueueVolume(double volume)
    {
        if (!_started) return;
        ThreadPool.QueueUserWorkItem(_ => RunVolume(volume));
    }

    private void RunCommand(PlayerCommand command)
    {
        // Pool threads can run queued work at the same time; the shared lock makes commands, seeks
        // and volume changes touch the player one at a time.
        lock (_commandLock)
        {
            try
            {
                bool playing = _playerService.IsPlaying;
                // The play/pause button toggles against the player's live state at the time the command runs.
                if (command == PlayerCommand.PlayPause) command = playing ? PlayerCommand.Pause : PlayerCommand.Play;
                if (command == PlayerCommand.Pause)
                {
                    if (playing) _playerService.Pause();
                    return;
                }
                if (command == PlayerCommand.Play && playing) return;
                // Pause is handled above this check, so playback can always be stopped during a
                // reorganize; only starting and skipping are refused.
                if (_libraryService.IsReorganizing)
                {
                    _statusService.AddMessage(MessageType.Warning, _multiLanguageService.GetValue("reorganize/busy"), 2, 5);
                    return;
                }
                switch (command)
                {
                    case PlayerCommand.Previous: _playerService.Previous(); break;
                    case PlayerCommand.Play: _playerService.StartOrContinue(); break;        // Resume like the web player's button; a new track starts otherwise.
                    case PlayerCommand.Next: _playerService.Next(); break;
                }
            }
            catch (Exception ex) { _exceptionHandlerService.HandleException(ex, _logger); }
            finally { _statusService.NotifyChanged(); }
        }
    }

    private void RunSeek(double seconds)
    {
        lock (_commandLock)
        {
            try
            {
                if (_playerService.IsRadio || _libraryService.CurrentPlayQueueTrack == null || double.IsNaN(seconds)) return;
                // Math.Max keeps the upper bound at least 0, because Math.Clamp throws when its
                // minimum exceeds its maximum, for example when the length is negative.
                _playerService.PositionSeconds = (float)Math.Clamp(seconds, 0, Math.Max(0, _playerService.LengthSeconds));      // Bass maps it to the real audible position (countdown..fade-out) and clamps, too.
            }
            catch (Exception ex) { _exceptionHandlerService.HandleException(ex, _logger); }
            finally { _statusService.NotifyChanged(); }
        }
    }

    private void RunVolume(double volume)
    {
        lock (_commandLock)
        {
            try
            {
                // NaN must be rejected here, because Math.Clamp lets NaN through unchanged.
                if (double.IsNaN(volume)) return;
                _playerService.Mute = false;                                  // Raising the volume from the drag shows as un-muted, like the web player and the Windows slider.
                // For example, a slider value of 0.37 gives 37, and 1.2 gives 100.
                _playerService.VolumePercent = (float)Math.Clamp(volume * 100, 0, 100);
                _userSettingsService.Save();                                  // The volume is a setting (player.volume); save now rather than wait for the next track change, like the web player's volume control.
            }
            catch (Exception ex) { _exceptionHandlerService.HandleException(ex, _logger); }
            finally { _statusService.NotifyChanged(); }
        }
    }

    /// <summary>
    /// Best effort: a missing, corrupt or too exotic picture is not fatal.
    /// The cover is resized to a square relatively small because only small size will decrease player size with a satisfactory covert art
    /// </summary>
    internal byte[] TryLoadCoverPng(Track track)
    {
        try { return LoadCoverPng(track); }
        catch (Exception ex) { _logger.LogDebug("Couldn't read the cover for the desktop player controls: {Error}", ex.Message); return null; }
    }

    private static byte[] LoadCoverPng(Track track)
    {
        if (track == null) return null;
        byte[] source = null;
        // An embedded picture is preferred, and the folder image is read only when none is
        // returned.
        if (track.HasEmbeddedPictures) source = track.GetFirstEmbeddedPicture();
        if (source == null && !string.IsNullOrEmpty(track.CoverImageFileName) && !string.IsNullOrEmpty(track.AbsolutePath))
        {
            string path = Path.Combine(track.AbsolutePath, track.CoverImageFileName);
            if (File.Exists(path)) source = File.ReadAllBytes(path);
        }
        // An empty array is treated as no cover rather than passed on to Magick.
        if (source == null || source.Length == 0) return null;
        using (MagickImage image = new MagickImage(source))
        {
            // With FillArea the smaller side becomes 256 and the other overflows, so a 1000x500
            // picture becomes 512x256 before the crop below cuts the centred 256x256.
            image.Thumbnail(new MagickGeometry(CoverSize, CoverSize) { FillArea = true });      // Fill the square from the smallest side ...
            image.Crop(new MagickGeometry(CoverSize, CoverSize), Gravity.Center);               // ... then trim the overflow so the art is always square.
            image.ResetPage();                                          // After cropping the virtual page no longer matches the pixels; clear it so the PNG reports the real size.
            return image.ToByteArray(MagickFormat.Png);
        }
    }
}
