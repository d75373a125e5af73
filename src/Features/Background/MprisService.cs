/*
 * Publishes the app's playback state on the Linux session D-Bus under the MPRIS interfaces, so
 * desktop media controls can show it and steer it. Start launches a background loop that connects,
 * registers this object as the handler for the MPRIS path, claims a bus name, then waits for
 * NowPlaying changes at most a second at a time and calls Refresh after each wait. Refresh builds
 * an immutable Snapshot from NowPlaying, swaps it in under a lock, and emits PropertiesChanged for
 * fields that differ and Seeked when the position jumps. Incoming calls read that same snapshot
 * and turn play, pause, seek and volume requests into commands queued on NowPlaying. Cover art is
 * written as PNG files in a per-user folder and shown by file URI.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.Versioning;
using Tmds.DBus.Protocol;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Puts LocalSound in the desktop environment's media controls over D-Bus (MPRIS,
/// org.mpris.MediaPlayer2.Player), driven by <see cref="NowPlaying"/>.
/// Linux only.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class MprisService : IPathMethodHandler
{
    /// <summary>
    /// Well-known name clients look for; if another connection already owns it, RunAsync claims
    /// this name plus ".instance" and the process id instead.
    /// </summary>
    private const string BusName = "org.mpris.MediaPlayer2.LocalSound";
    private const string MprisPath = "/org/mpris/MediaPlayer2";
    private const string RootInterface = "org.mpris.MediaPlayer2";
    private const string PlayerInterface = "org.mpris.MediaPlayer2.Player";
    private const string PropertiesInterface = "org.freedesktop.DBus.Properties";

    /// <summary>
    /// Object path MPRIS reserves for "no current track", used both in the seed snapshot and
    /// whenever there is no media.
    /// </summary>
    private const string NoTrackId = "/org/mpris/MediaPlayer2/TrackList/NoTrack";
    /// <summary>
    /// Followed by the track's Guid in "N" format, 32 hex digits with no hyphens, which keeps the
    /// whole id a valid object path.
    /// </summary>
    private const string TrackIdPrefix = "/dev/lorsalio/LocalSound/Track/";
    /// <summary>
    /// One fixed id for any station, so a station change alone does not change TrackId.
    /// </summary>
    private const string RadioTrackId = "/dev/lorsalio/LocalSound/Radio";

    private const string DesktopEntry = "localsound";
    private const double SeekTolerance = 1.5;   // seconds the position is allowed to drift before it's reported as a seek
    /// <summary>
    /// MPRIS positions, lengths and offsets are 64-bit microsecond counts; every conversion from
    /// NowPlaying's seconds goes through this.
    /// </summary>
    private const long MicrosecondsPerSecond = 1_000_000;

    // Introspection XML of the interfaces this class implements.
    private static readonly ReadOnlyMemory<byte> RootInterfaceXml =
        """"
        <interface name="org.mpris.MediaPlayer2">
          <method name="Raise"/>
          <method name="Quit"/>
          <property name="CanQuit" type="b" access="read"/>
          <property name="CanRaise" type="b" access="read"/>
          <property name="HasTrackList" type="b" access="read"/>
          <property name="Identity" type="s" access="read"/>
          <property name="DesktopEntry" type="s" access="read"/>
          <property name="SupportedUriSchemes" type="as" access="read"/>
          <property name="SupportedMimeTypes" type="as" access="read"/>
        </interface>

        """"u8.ToArray();

    private static readonly ReadOnlyMemory<byte> PlayerInterfaceXml =
        """"
        <interface name="org.mpris.MediaPlayer2.Player">
          <method name="Next"/>
          <method name="Previous"/>
          <method name="Pause"/>
          <method name="PlayPause"/>
          <method name="Stop"/>
          <method name="Play"/>
          <method name="Seek">
            <arg direction="in" name="Offset" type="x"/>
          </method>
          <method name="SetPosition">
            <arg direction="in" name="TrackId" type="o"/>
            <arg direction="in" name="Position" type="x"/>
          </method>
          <method name="OpenUri">
            <arg direction="in" name="Uri" type="s"/>
          </method>
          <signal name="Seeked">
            <arg name="Position" type="x"/>
          </signal>
          <property name="PlaybackStatus" type="s" access="read"/>
          <property name="Rate" type="d" access="readwrite"/>
          <property name="Metadata" type="a{sv}" access="read"/>
          <property name="Volume" type="d" access="readwrite"/>
          <property name="Position" type="x" access="read"/>
          <property name="MinimumRate" type="d" access="read"/>
          <property name="MaximumRate" type="d" access="read"/>
          <property name="CanGoNext" type="b" access="read"/>
          <property name="CanGoPrevious" type="b" access="read"/>
          <property name="CanPlay" type="b" access="read"/>
          <property name="CanPause" type="b" access="read"/>
          <property name="CanSeek" type="b" access="read"/>
          <property name="CanControl" type="b" access="read"/>
        </interface>

        """"u8.ToArray();

    /// <summary>
    /// Names returned by GetAll for the Player interface; each must have a case in TryGetProperty,
    /// since a name without one is left out of the reply.
    /// </summary>
    private static readonly string[] PlayerPropertyNames =
    [
        "PlaybackStatus", "Rate", "Metadata", "Volume", "Position",
        "MinimumRate", "MaximumRate", "CanGoNext", "CanGoPrevious",
        "CanPlay", "CanPause", "CanSeek", "CanControl"
    ];

    /// <summary>
    /// Names returned by GetAll for the root interface, each matched by a case in TryGetProperty.
    /// </summary>
    private static readonly string[] RootPropertyNames =
    [
        "CanQuit", "CanRaise", "HasTrackList", "Identity", "DesktopEntry",
        "SupportedUriSchemes", "SupportedMimeTypes"
    ];

    private readonly ILogger<MprisService> _logger;
    private readonly NowPlaying _nowPlaying;
    private readonly IHostApplicationLifetime _hostApplicationLifetime;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// 0 until Start runs, then 1; swapped with Interlocked so a repeated Start does nothing.
    /// </summary>
    private int _started;
    /// <summary>
    /// Volatile so the method handlers see the value Start writes once.
    /// </summary>
    private volatile bool _canRaise;

    // Loop state: only the background loop touches these.
    private string? _coverKey;        // what _coverFile holds a PNG of; null = unknown/none
    /// <summary>
    /// Full path of the PNG currently shown as art, replaced and deleted when the cover key changes
    /// and deleted when the loop ends.
    /// </summary>
    private string? _coverFile;
    /// <summary>
    /// Counts covers written in this process; each file gets the next number, and zero means none
    /// has been written yet, which triggers the leftover cleanup.
    /// </summary>
    private int _coverCount;
    /// <summary>
    /// Position in seconds at the last Refresh, with _lastPositionTimestamp below; together they
    /// are the baseline for seek detection.
    /// </summary>
    private double _lastPosition;
    private long _lastPositionTimestamp;
    private string? _lastError;       // the last error logged, so a repeated one isn't logged again

    /// <summary>
    /// Guards only the swap and read of _snapshot; the record itself is never changed after it is
    /// published.
    /// </summary>
    private readonly object _snapshotLock = new();
    /// <summary>
    /// Seed so handlers that run before the first Refresh still see a stopped player with no track
    /// at full volume.
    /// </summary>
    private Snapshot _snapshot = new()
    {
        PlaybackStatus = "Stopped",
        TrackId = NoTrackId,
        Volume = 1.0
    };

    public MprisService(ILogger<MprisService> logger, NowPlaying nowPlaying,
        IHostApplicationLifetime hostApplicationLifetime, IServiceProvider serviceProvider)
    {
        _logger = logger;
        _nowPlaying = nowPlaying;
        _hostApplicationLifetime = hostApplicationLifetime;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Calls addressed to other object paths are not routed to this handler, and with
    /// HandlesChildPaths false neither are paths below it.
    /// </summary>
    public string Path => MprisPath;

    public bool HandlesChildPaths => false;

    /// <summary>
    /// Start watching now-playing and exposing it over D-Bus. Without a session bus this
    /// only logs a line.
    /// </summary>
    public void Start(bool hasWindow)
    {
        // Any call after the first returns here without touching _canRaise or starting a second
        // loop.
        if (Interlocked.Exchange(ref _started, 1) == 1) return;
        _canRaise = hasWindow;
        // NowPlaying is started even when there turns out to be no session bus, because the bus
        // check only happens inside RunAsync.
        _nowPlaying.Start();
        var stopping = _hostApplicationLifetime.ApplicationStopping;
        // The loop runs on the pool and its task is discarded; RunAsync catches its own
        // exceptions, and a token already cancelled keeps the task from starting.
        _ = Task.Run(() => RunAsync(stopping), stopping);
    }

    private async Task RunAsync(CancellationToken stopping)
    {
        var address = DBusAddress.Session;
        // An empty or missing session address ends the loop at once, with one information line.
        if (string.IsNullOrEmpty(address))
        {
            _logger.LogInformation("No D-Bus session bus: LocalSound isn't in the desktop's media controls.");
            return;
        }
        DBusConnection? connection = null;
        try
        {
            connection = new DBusConnection(address);
            await connection.ConnectAsync().ConfigureAwait(false);

            Refresh(null);                       // seed the snapshot before anyone reads it
            connection.AddMethodHandler(this);   // before claiming the name

            // If the well-known name is already taken, fall back to a name unique to this process.
            var gotName = await connection.TryRequestNameAsync(BusName).ConfigureAwait(false);
            // RequestNameAsync throws if even the per-process name can't be had; the catch below
            // logs it and the loop ends.
            if (!gotName)
                await connection.RequestNameAsync($"{BusName}.instance{Environment.ProcessId}").ConfigureAwait(false);

            while (!stopping.IsCancellationRequested)
            {
                // Checks at least every second, so a missed change is only delayed a moment.
                await _nowPlaying.WaitForChangeAsync(TimeSpan.FromSeconds(1), stopping).ConfigureAwait(false);
                // Checked again after the wait so no Refresh and no signals follow once stopping
                // has been requested.
                if (!stopping.IsCancellationRequested)
                    Refresh(connection);
            }
        }
        catch (OperationCanceledException)
        {
            // application stopping
        }
        catch (Exception e)
        {
            // Any other failure ends the integration for the rest of the run; there is no
            // reconnect.
            _logger.LogWarning("Couldn't put LocalSound into the desktop's media controls (MPRIS): {Error}", e.Message);
        }
        finally
        {
            // Closing the connection releases the bus name; the last cover file goes with it.
            connection?.Dispose();
            TryDeleteFile(_coverFile);
            _coverFile = null;
        }
    }

    /// <summary>
    /// Rebuild the snapshot, write the new cover if there is one, and, when a connection
    /// is passed, send the PropertiesChanged signal for what changed and a Seeked signal
    /// if the position jumped.
    /// </summary>
    private void Refresh(DBusConnection? connection)
    {
        try
        {
            // BuildState hands back the current track through the out parameter, which is then
            // used to load its cover.
            var state = _nowPlaying.BuildState(out var track);

            // Cover art: only re-rendered when the cover key changes; without a key the
            // file goes.
            if (state.CoverKey != _coverKey)
            {
                // The key is stored before the cover loads, so a cover that fails to load or write
                // is not retried every second, only when the key changes again.
                _coverKey = state.CoverKey;
                var previousFile = _coverFile;
                _coverFile = state.CoverKey != null
                    ? WriteCoverFile(_nowPlaying.TryLoadCoverPng(track))
                    : null;
                // The old file is deleted only after the new one exists, and is deleted even when
                // the new key is null.
                TryDeleteFile(previousFile);
            }

            // BuildSnapshot reads _coverFile for ArtUrl, so it must run after the cover step.
            var next = BuildSnapshot(state);
            var nextPosition = _nowPlaying.PositionSecondsNow;
            // Position and timestamp are taken together so the elapsed time later measured matches
            // this position.
            var timestamp = Stopwatch.GetTimestamp();

            Snapshot previous;
            lock (_snapshotLock)
            {
                // Handlers see either the whole old snapshot or the whole new one, never a mix.
                previous = _snapshot;
                _snapshot = next;
            }

            // The seeding call passes null, so nothing is signalled for the initial state.
            if (connection != null)
            {
                var changed = GetChangedProperties(previous, next);
                if (changed.Count > 0)
                    SendPropertiesChanged(connection, changed);

                // The position is compared with the last one plus the time played since,
                // so only a jump beyond the tolerance reads as a seek.
                if (next.CanSeek && previous.TrackId == next.TrackId)
                {
                    // Time only advances the expected position if the player was playing. Example:
                    // last position 10.0 s, playing, 1.0 s elapsed, so 11.0 is expected; a new
                    // position of 11.3 is within 1.5 and sends nothing, while 40.0 is 29 off and
                    // sends Seeked with 40,000,000.
                    var elapsed = previous.PlaybackStatus == "Playing"
                        ? Stopwatch.GetElapsedTime(_lastPositionTimestamp, timestamp).TotalSeconds
                        : 0;
                    if (Math.Abs(nextPosition - (_lastPosition + elapsed)) > SeekTolerance)
                        SendSeeked(connection, ToMicroseconds(nextPosition));
                }
            }

            // The baseline moves on every successful Refresh, including the seeding one and those
            // with no seek.
            _lastPosition = nextPosition;
            _lastPositionTimestamp = timestamp;
            // Cleared after a success so the same error, if it comes back later, is logged again.
            _lastError = null;
        }
        catch (Exception e)
        {
            // Keyed on type and message, so a failure repeating every second is logged only once
            // until a different error or a success.
            var error = e.GetType().Name + ": " + e.Message;
            if (error != _lastError)
            {
                _lastError = error;
                _logger.LogWarning("Couldn't update the desktop's media controls (MPRIS): {Error}", error);
            }
        }
    }

    private Snapshot BuildSnapshot(NowPlayingState state)
    {
        // Without media the status is Stopped and title, artist and album are null, whatever
        // GetMediaTitle returned.
        var hasMedia = state.HasMedia;
        state.GetMediaTitle(out var title, out var artist);
        // TrackId NoTrack (no media), RadioTrackId (a station), else per-track id.
        var trackId = NoTrackId;
        string? artUrl = null;
        if (state.IsRadio)
        {
            // a station shows its logo URL, when that is a web URL
            trackId = RadioTrackId;
            artUrl = IsWebUrl(state.RadioLogoUrl) ? state.RadioLogoUrl : null;
        }
        else if (state.HasTrack && state.TrackId != null)
        {
            // Example shape: a Guid becomes the prefix followed by 32 lowercase hex digits.
            trackId = TrackIdPrefix + state.TrackId.Value.ToString("N");
            artUrl = _coverFile != null ? new Uri(_coverFile).AbsoluteUri : null;
        }
        return new Snapshot
        {
            PlaybackStatus = !hasMedia ? "Stopped" : (state.IsPlaying ? "Playing" : "Paused"),
            TrackId = trackId,
            Title = hasMedia ? title : null,
            Artist = hasMedia ? artist : null,
            Album = hasMedia ? state.Album : null,
            LengthMicroseconds = state.HasTrack ? state.LengthSeconds * MicrosecondsPerSecond : 0,
            ArtUrl = artUrl,
            CanGoNext = state.CanSkip,
            CanGoPrevious = state.CanSkip,
            CanPlay = state.CanPlayOrPause,
            CanPause = state.CanPlayOrPause,
            CanSeek = state.CanSeek,
            Volume = _nowPlaying.Volume
        };
    }

    /// <summary>
    /// Position is never listed here because MPRIS reports position changes through Seeked; Rate
    /// and the rate limits never change, so they are not compared either.
    /// </summary>
    private static Dictionary<string, VariantValue> GetChangedProperties(Snapshot previous, Snapshot current)
    {
        var changed = new Dictionary<string, VariantValue>();
        if (previous.PlaybackStatus != current.PlaybackStatus)
            changed["PlaybackStatus"] = VariantValue.String(current.PlaybackStatus);
        // Any change in a metadata field resends the whole Metadata dictionary, built from the
        // current snapshot.
        if (previous.TrackId != current.TrackId
            || previous.Title != current.Title || previous.Artist != current.Artist
            || previous.Album != current.Album || previous.LengthMicroseconds != current.LengthMicroseconds
            || previous.ArtUrl != current.ArtUrl)
            changed["Metadata"] = BuildMetadata(current);
        // Exact double comparison, so any volume difference at all is signalled.
        if (previous.Volume != current.Volume)
            changed["Volume"] = VariantValue.Double(current.Volume);
        if (previous.CanGoNext != current.CanGoNext)
            changed["CanGoNext"] = VariantValue.Bool(current.CanGoNext);
        if (previous.CanGoPrevious != current.CanGoPrevious)
            changed["CanGoPrevious"] = VariantValue.Bool(current.CanGoPrevious);
        if (previous.CanPlay != current.CanPlay)
            changed["CanPlay"] = VariantValue.Bool(current.CanPlay);
        if (previous.CanPause != current.CanPause)
            changed["CanPause"] = VariantValue.Bool(current.CanPause);
        if (previous.CanSeek != current.CanSeek)
            changed["CanSeek"] = VariantValue.Bool(current.CanSeek);
        return changed;
    }

    private static VariantValue BuildMetadata(Snapshot snapshot)
    {
        var metadata = new Dict<string, VariantValue>();
        // The track id is always present; every other entry appears only when it has a value.
        metadata.Add("mpris:trackid", VariantValue.ObjectPath(new ObjectPath(snapshot.TrackId)));
        if (snapshot.LengthMicroseconds > 0)
            metadata.Add("mpris:length", VariantValue.Int64(snapshot.LengthMicroseconds));
        if (!string.IsNullOrEmpty(snapshot.Title))
            metadata.Add("xesam:title", VariantValue.String(snapshot.Title));
        if (!string.IsNullOrEmpty(snapshot.Artist))
            metadata.Add("xesam:artist", VariantValue.Array(new[] { snapshot.Artist }));
        if (!string.IsNullOrEmpty(snapshot.Album))
            metadata.Add("xesam:album", VariantValue.String(snapshot.Album));
        if (!string.IsNullOrEmpty(snapshot.ArtUrl))
            metadata.Add("mpris:artUrl", VariantValue.String(snapshot.ArtUrl));
        return metadata.AsVariantValue();
    }

    private static void SendPropertiesChanged(DBusConnection connection, Dictionary<string, VariantValue> changed)
    {
        using var writer = connection.GetMessageWriter();
        // Destination null broadcasts the signal; the signature carries the interface name, the
        // changed values and an invalidated-names list, which is always empty here because every
        // changed value is sent inline.
        writer.WriteSignalHeader(null, MprisPath, PropertiesInterface, "PropertiesChanged", "sa{sv}as");
        writer.WriteString(PlayerInterface);
        writer.WriteDictionary(changed);
        writer.WriteArray(Array.Empty<string>());
        // The send result is not checked; a lost signal is not retried.
        connection.TrySendMessage(writer.CreateMessage());
    }

    private static void SendSeeked(DBusConnection connection, long positionMicroseconds)
    {
        using var writer = connection.GetMessageWriter();
        writer.WriteSignalHeader(null, MprisPath, PlayerInterface, "Seeked", "x");
        writer.WriteInt64(positionMicroseconds);
        connection.TrySendMessage(writer.CreateMessage());
    }

    private string? WriteCoverFile(byte[]? png)
    {
        // No PNG means no file and no art URL.
        if (png == null) return null;
        try
        {
            var folder = GetCoverFolder();
            // Covers left over from an earlier run go before the first one is written.
            if (_coverCount == 0)
                foreach (var leftover in Directory.EnumerateFiles(folder, "cover-*.png"))
                    TryDeleteFile(leftover);
            _coverCount++;
            // A fresh name per cover, e.g. cover-4242-3.png for the third cover of process 4242,
            // gives a changed cover a different URL, so ArtUrl differs and Metadata is resent.
            var file = System.IO.Path.Combine(folder, $"cover-{Environment.ProcessId}-{_coverCount}.png");
            File.WriteAllBytes(file, png);
            return file;
        }
        catch (Exception e)
        {
            // Failure is only logged at debug level; Refresh carries on with no art.
            _logger.LogDebug("Couldn't write the cover for the desktop's media controls: {Error}", e.Message);
            return null;
        }
    }

    /// <summary>
    /// The cover folder: under $XDG_RUNTIME_DIR when there is one, else a folder per user
    /// under the system temp dir.
    /// </summary>
    private static string GetCoverFolder()
    {
        var runtime = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
        // The runtime dir is used only if it is set and exists; otherwise the folder is
        // "localsound-" plus the user name under the temp path.
        var folder = !string.IsNullOrEmpty(runtime) && Directory.Exists(runtime)
            ? System.IO.Path.Combine(runtime, DesktopEntry)
            : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "localsound-" + Environment.UserName);
        // Requested with owner-only read, write and execute, the usual user-private directory
        // mode.
        Directory.CreateDirectory(folder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return folder;
    }

    private void TryDeleteFile(string? path)
    {
        // Null or empty is ignored, so callers can pass _coverFile without checking it.
        if (string.IsNullOrEmpty(path)) return;
        try { File.Delete(path); }
        catch (Exception e) { _logger.LogDebug("Couldn't delete {File}: {Error}", path, e.Message); }
    }

    // ---- method calls an MPRIS client makes (Tmds.DBus.Protocol.IPathMethodHandler)

    public ValueTask HandleMethodAsync(MethodContext context)
    {
        // Any exception from a call becomes a generic Failed error reply, unless a reply was
        // already sent or the caller asked for none.
        try { HandleMethod(context); }
        catch (Exception e)
        {
            _logger.LogDebug("MPRIS call {Member} failed: {Error}", context.Request.MemberAsString, e.Message);
            if (!context.ReplySent && !context.NoReplyExpected)
                context.ReplyError("org.freedesktop.DBus.Error.Failed", e.Message);
        }
        // All handling is synchronous, so the completed default ValueTask is returned.
        return default;
    }

    private void HandleMethod(MethodContext context)
    {
        if (context.IsDBusIntrospectRequest)
        {
            // Introspection lists both MPRIS interfaces plus the standard Properties and
            // Introspectable ones, matching what the branches below answer.
            context.ReplyIntrospectXml([RootInterfaceXml, PlayerInterfaceXml,
                IntrospectionXml.DBusProperties, IntrospectionXml.DBusIntrospectable]);
            return;
        }
        if (context.IsPropertiesInterfaceRequest)
        {
            HandlePropertiesMethod(context);
            return;
        }

        var request = context.Request;
        var memberName = request.MemberAsString;
        var interfaceName = request.InterfaceAsString;

        // Clients may call without naming the interface.
        var isRoot = interfaceName == RootInterface || (interfaceName == null && memberName is "Raise" or "Quit");
        var isPlayer = interfaceName == PlayerInterface || (interfaceName == null && !isRoot);

        if (isRoot)
        {
            switch (memberName)
            {
                case "Raise":
                    // Fire and forget on the pool, the call is answered now.
                    if (_canRaise)
                        ThreadPool.QueueUserWorkItem(_ =>
                            _serviceProvider.GetRequiredService<IAppWindow>().BringToFront(null));
                    ReplyEmpty(context);
                    return;
                case "Quit":
                    // Stopping the host cancels ApplicationStopping, which also ends the
                    // background loop.
                    _hostApplicationLifetime.StopApplication();
                    ReplyEmpty(context);
                    return;
                default:
                    return;
            }
        }

        if (!isPlayer) return;

        // Read once, so every check in this call uses the same published state.
        var snapshot = CurrentSnapshot();
        // A missing signature is treated as empty; the when-guards mean a call with the wrong
        // arguments matches no case.
        var signature = request.SignatureAsString ?? string.Empty;

        switch (memberName)
        {
            case "Next" when signature == "":
                // Commands are queued for NowPlaying rather than run here, and each is gated by
                // the matching flag from the last published snapshot.
                if (snapshot.CanGoNext)
                    _nowPlaying.QueueCommand(PlayerCommand.Next);
                ReplyEmpty(context);
                break;
            case "Previous" when signature == "":
                if (snapshot.CanGoPrevious)
                    _nowPlaying.QueueCommand(PlayerCommand.Previous);
                ReplyEmpty(context);
                break;
            case "Pause" when signature == "":
            case "Stop" when signature == "":
                _nowPlaying.QueueCommand(PlayerCommand.Pause);  // no "stop", Stop pauses
                ReplyEmpty(context);
                break;
            case "Play" when signature == "":
                if (snapshot.CanPlay)
                    _nowPlaying.QueueCommand(PlayerCommand.Play);
                ReplyEmpty(context);
                break;
            case "PlayPause" when signature == "":
                // PlayPause is gated on CanPause, which comes from the same flag as CanPlay.
                if (snapshot.CanPause)
                    _nowPlaying.QueueCommand(PlayerCommand.PlayPause);
                ReplyEmpty(context);
                break;
            case "Seek" when signature == "x":
                Seek(snapshot, request.GetBodyReader().ReadInt64());
                ReplyEmpty(context);
                break;
            case "SetPosition" when signature == "ox":
            {
                var reader = request.GetBodyReader();
                var trackId = reader.ReadObjectPathAsString();
                var position = reader.ReadInt64();
                // Applied only to the track it was aimed at, and somewhere inside it.
                if (snapshot.CanSeek && trackId == snapshot.TrackId && position >= 0 && position <= snapshot.LengthMicroseconds)
                    _nowPlaying.QueueSeek(position / (double)MicrosecondsPerSecond);
                ReplyEmpty(context);
                break;
            }
            case "OpenUri" when signature == "s":
                // Opening URIs is refused with a NotSupported error, matching the empty scheme and
                // MIME lists on the root interface.
                context.ReplyError("org.freedesktop.DBus.Error.NotSupported",
                    "LocalSound doesn't open URIs over MPRIS.");
                break;
        }
    }

    /// <summary>
    /// Seek relative, positive forward, negative back. Past the end skips to the next
    /// track when that's possible.
    /// </summary>
    private void Seek(Snapshot snapshot, long offsetMicroseconds)
    {
        // Example: at 190 s in a 200 s track, an offset of +15,000,000 gives 205 s, past the end,
        // so Next is queued if allowed and nothing otherwise; at 10 s an offset of -30,000,000
        // gives -20 s, clamped to 0. With length 0 every non-negative target counts as past the
        // end.
        if (!snapshot.CanSeek) return;
        var target = _nowPlaying.PositionSecondsNow + offsetMicroseconds / (double)MicrosecondsPerSecond;
        if (target * MicrosecondsPerSecond >= snapshot.LengthMicroseconds)
        {
            if (snapshot.CanGoNext)
                _nowPlaying.QueueCommand(PlayerCommand.Next);
            return;
        }
        _nowPlaying.QueueSeek(Math.Max(0, target));
    }

    private void HandlePropertiesMethod(MethodContext context)
    {
        var request = context.Request;
        var reader = request.GetBodyReader();
        var member = request.MemberAsString;
        var signature = request.SignatureAsString;

        // Methods are matched on both member and signature, so a Get with the wrong argument types
        // is not handled as a Get.
        if (member == "Get" && signature == "ss")
        {
            var interfaceName = reader.ReadString();
            var propertyName = reader.ReadString();
            // Unknown interface or property names get an UnknownProperty error.
            if (!TryGetProperty(interfaceName, propertyName, out var value))
            {
                context.ReplyError("org.freedesktop.DBus.Error.UnknownProperty", $"No property {propertyName} on {interfaceName}.");
                return;
            }
            using var writer = context.CreateReplyWriter("v");
            writer.WriteVariant(value);
            context.Reply(writer.CreateMessage());
        }
        else if (member == "GetAll" && signature == "s")
        {
            var interfaceName = reader.ReadString();
            // An unknown interface yields an empty dictionary rather than an error.
            var names = interfaceName == RootInterface ? (IEnumerable<string>)RootPropertyNames
                : interfaceName == PlayerInterface ? PlayerPropertyNames
                : [];
            var values = new Dictionary<string, VariantValue>();
            foreach (var name in names)
                if (TryGetProperty(interfaceName, name, out var value))
                    values[name] = value;
            using var writer = context.CreateReplyWriter("a{sv}");
            writer.WriteDictionary(values);
            context.Reply(writer.CreateMessage());
        }
        else if (member == "Set" && signature == "ssv")
        {
            var interfaceName = reader.ReadString();
            var propertyName = reader.ReadString();
            var value = reader.ReadVariantValue();
            // Only a double is accepted, and it is clamped to 0 to 1: 1.7 becomes 1.0 and -0.2
            // becomes 0.0. Any other type falls to the read-only error below.
            if (interfaceName == PlayerInterface && propertyName == "Volume" && value.Type == VariantValueType.Double)
            {
                _nowPlaying.QueueVolume(Math.Clamp(value.GetDouble(), 0.0, 1.0));
                ReplyEmpty(context);
            }
            else if (interfaceName == PlayerInterface && propertyName == "Rate")
            {
                // Rate stays 1.0; setting it is accepted and ignored.
                ReplyEmpty(context);
            }
            else
            {
                // Every other property, including all root ones, is reported read-only.
                context.ReplyError("org.freedesktop.DBus.Error.PropertyReadOnly", $"{propertyName} can't be changed.");
            }
        }
    }

    private bool TryGetProperty(string interfaceName, string name, out VariantValue value)
    {
        if (interfaceName == RootInterface)
        {
            switch (name)
            {
                case "CanQuit":
                    // Root values are fixed, apart from CanRaise, which reflects whether Start was
                    // given a window.
                    value = VariantValue.Bool(true);
                    return true;
                case "CanRaise":
                    value = VariantValue.Bool(_canRaise);
                    return true;
                case "HasTrackList":
                    value = VariantValue.Bool(false);
                    return true;
                case "Identity":
                    value = VariantValue.String("LocalSound");
                    return true;
                case "DesktopEntry":
                    value = VariantValue.String(DesktopEntry);
                    return true;
                case "SupportedUriSchemes":
                case "SupportedMimeTypes":
                    value = VariantValue.Array(Array.Empty<string>());
                    return true;
                default:
                    value = default;
                    return false;
            }
        }

        if (interfaceName == PlayerInterface)
        {
            // Most player values come from the snapshot, but Volume and Position are read live
            // from NowPlaying, so a Get can return a volume the last signal didn't carry.
            var snapshot = CurrentSnapshot();
            switch (name)
            {
                case "PlaybackStatus":
                    value = VariantValue.String(snapshot.PlaybackStatus);
                    return true;
                case "Rate":
                case "MinimumRate":
                case "MaximumRate":
                    value = VariantValue.Double(1.0);
                    return true;
                case "Metadata":
                    value = BuildMetadata(snapshot);
                    return true;
                case "Volume":
                    value = VariantValue.Double(_nowPlaying.Volume);
                    return true;
                case "Position":
                    // Computed at call time, e.g. 12.3456789 s becomes 12,345,679 microseconds.
                    value = VariantValue.Int64(ToMicroseconds(_nowPlaying.PositionSecondsNow));
                    return true;
                case "CanGoNext":
                    value = VariantValue.Bool(snapshot.CanGoNext);
                    return true;
                case "CanGoPrevious":
                    value = VariantValue.Bool(snapshot.CanGoPrevious);
                    return true;
                case "CanPlay":
                    value = VariantValue.Bool(snapshot.CanPlay);
                    return true;
                case "CanPause":
                    value = VariantValue.Bool(snapshot.CanPause);
                    return true;
                case "CanSeek":
                    value = VariantValue.Bool(snapshot.CanSeek);
                    return true;
                case "CanControl":
                    value = VariantValue.Bool(true);
                    return true;
            }
        }

        value = default;
        return false;
    }

    private static void ReplyEmpty(MethodContext context)
    {
        // A null signature makes a reply with an empty body, which is what the void MPRIS methods
        // return.
        using var writer = context.CreateReplyWriter(null);
        context.Reply(writer.CreateMessage());
    }

    private Snapshot CurrentSnapshot()
    {
        // The reference alone is returned; since a Snapshot is never changed after publishing, the
        // caller can read it outside the lock.
        lock (_snapshotLock) return _snapshot;
    }

    /// <summary>
    /// Rounded to the nearest microsecond, not truncated.
    /// </summary>
    private static long ToMicroseconds(double seconds) => (long)Math.Round(seconds * MicrosecondsPerSecond);

    /// <summary>
    /// Only absolute http and https URLs pass; a relative path or a file URL leaves the station
    /// without art.
    /// </summary>
    private static bool IsWebUrl(string? url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

    /// <summary>
    /// Init-only record, built whole by BuildSnapshot and compared field by field in
    /// GetChangedProperties to decide which signals to send.
    /// </summary>
    private sealed record Snapshot
    {
        /// <summary>
        /// Marked non-null because the seed and BuildSnapshot both always set it.
        /// </summary>
        public string PlaybackStatus { get; init; } = null!;
        public string? TrackId { get; init; }
        public string? Title { get; init; }
        public string? Artist { get; init; }
        public string? Album { get; init; }
        public long LengthMicroseconds { get; init; }
        public string? ArtUrl { get; init; }
        public bool CanGoNext { get; init; }
        public bool CanGoPrevious { get; init; }
        public bool CanPlay { get; init; }
        public bool CanPause { get; init; }
        public bool CanSeek { get; init; }
        public double Volume { get; init; }
    }
}
