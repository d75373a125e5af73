/*
 * Connects the player to the Windows system media transport controls through raw COM interop.
 * TryCreate gets the controls for one window, registers callbacks for button presses and timeline
 * drags, and starts with the five buttons off and the status Closed. Apply is then called again
 * and again with the player's state. It compares small string keys with what was last pushed and
 * writes only the buttons, display text and cover, timeline or status that changed. Presses and
 * drags come back through the two COM-visible handler classes, which forward them as a
 * PlayerCommand or a seek in seconds, and Dispose unregisters the callbacks, closes the controls
 * and releases every COM reference.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// What Windows shows in its media controls, the volume overlay, the lock screen and Bluetooth headsets:
/// the now playing track and its buttons. Windows plays nothing - it only shows the state pushed to it -
/// so the player stays in charge.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class SystemMediaControls : IDisposable
{
    /// <summary>
    /// For example, a 240 s track ends at 2,400,000,000 ticks, which fits easily in an Int64.
    /// </summary>
    private const Int64 _ticksPerSecond = 10_000_000;      // Windows timestamps run in 100ns ticks

    private readonly ILogger _logger;
    private readonly Action<PlayerCommand> _onCommand;     // a control was pressed
    private readonly Action<Double> _onSeek;               // the timeline was dragged, to seconds

    /// <summary>
    /// Set by Create and cleared by Dispose, which is why Apply checks it for null before doing
    /// anything.
    /// </summary>
    private SystemMediaNativeMethods.ISystemMediaTransportControls _controls;
    /// <summary>
    /// A second view of the same controls, or null when they don't offer it; without it there is no
    /// timeline and no seeking from Windows.
    /// </summary>
    private SystemMediaNativeMethods.ISystemMediaTransportControls2? _controls2;
    private SystemMediaNativeMethods.ISystemMediaTransportControlsDisplayUpdater _displayUpdater;
    private SystemMediaNativeMethods.IMusicDisplayProperties _music;
    /// <summary>
    /// Null when the music properties don't offer this interface, and then the album simply isn't
    /// shown.
    /// </summary>
    private SystemMediaNativeMethods.IMusicDisplayProperties2? _music2;
    /// <summary>
    /// Only set when _controls2 exists and the timeline setup in Create went through; while null,
    /// ApplyTimeline does nothing.
    /// </summary>
    private SystemMediaNativeMethods.ISystemMediaTransportControlsTimelineProperties? _timeline;
    /// <summary>
    /// Null when its factory couldn't be obtained, and then CreateThumbnail returns no cover.
    /// </summary>
    private SystemMediaNativeMethods.IRandomAccessStreamReferenceStatics? _streamReferences;

    // Kept on the instance so the garbage collector doesn't take them away while Windows holds the
    // unmanaged pointer to them.
    private MediaButtonPressedHandler _buttonHandler;
    private MediaPositionChangeRequestedHandler _positionHandler;
    /// <summary>
    /// Tokens handed back by the registrations, which Dispose needs to unregister; null means there
    /// is nothing to remove.
    /// </summary>
    private Int64? _buttonToken;
    private Int64? _positionToken;

    // What's currently shown, so nothing is pushed to Windows again when nothing changed - every update
    // makes its overlay flicker.
    private SystemMediaNativeMethods.MediaPlaybackStatus? _appliedStatus;
    /// <summary>
    /// Each key starts out null, so it differs from any computed key and the first Apply writes
    /// every part.
    /// </summary>
    private String? _appliedButtons;
    private String? _appliedDisplay;
    private String? _appliedTimeline;

    private String? _lastError;                            // so the same failure isn't reported on every second

    private SystemMediaControls(ILogger logger, Action<PlayerCommand> onCommand, Action<Double> onSeek)
    {
        _logger = logger;
        _onCommand = onCommand;
        _onSeek = onSeek;
    }

    /// <summary>
    /// Returns null instead of throwing, and on a partial failure Dispose releases whatever Create
    /// had already obtained.
    /// </summary>
    public static SystemMediaControls? TryCreate(IntPtr windowHandle, ILogger logger,
        Action<PlayerCommand> onCommand, Action<Double> onSeek)
    {
        var ret = new SystemMediaControls(logger, onCommand, onSeek);
        try
        {
            ret.Create(windowHandle);
            return ret;
        }
        catch (Exception ex)
        {
            logger.LogWarning("Couldn't connect to the Windows media controls: {Error}", ex.Message);
            ret.Dispose();
            return null;
        }
    }

    private void Create(IntPtr windowHandle)
    {
        // This factory is only needed to get the controls bound to the given window, and the
        // finally releases it whether or not GetForWindow succeeds.
        var interop = SystemMediaNativeMethods.GetActivationFactory<SystemMediaNativeMethods.ISystemMediaTransportControlsInterop>(
            SystemMediaNativeMethods.SystemMediaTransportControlsClass,
            SystemMediaNativeMethods.SystemMediaTransportControlsInteropId);
        IntPtr  controlsPtr;
        try
        {
            var iid = SystemMediaNativeMethods.SystemMediaTransportControlsId;
            SystemMediaNativeMethods.Check(interop.GetForWindow(windowHandle, ref iid, out controlsPtr));
            _controls = SystemMediaNativeMethods.TakeObject<SystemMediaNativeMethods.ISystemMediaTransportControls>(controlsPtr);
        }
        finally
        {
            Marshal.ReleaseComObject(interop);
        }

        // The controls start out disabled - none of the buttons is offered - so the player enables only
        // those it can actually handle, as the track and the state change.
        SystemMediaNativeMethods.Check(_controls.get_DisplayUpdater(out var updaterPtr));
        _displayUpdater = SystemMediaNativeMethods.TakeObject<SystemMediaNativeMethods.ISystemMediaTransportControlsDisplayUpdater>(updaterPtr);
        // The type is set to Music before the music properties are read from the updater.
        SystemMediaNativeMethods.Check(_displayUpdater.put_Type(SystemMediaNativeMethods.MediaPlaybackType.Music));
        SystemMediaNativeMethods.Check(_displayUpdater.get_MusicProperties(out var musicPtr));
        _music = SystemMediaNativeMethods.TakeObject<SystemMediaNativeMethods.IMusicDisplayProperties>(musicPtr);
        // The as cast asks the COM object for the second interface and gives null when it isn't
        // implemented.
        _music2 = _music as SystemMediaNativeMethods.IMusicDisplayProperties2;

        // A failure here is only logged, so missing covers never cost the controls themselves.
        try
        {
            _streamReferences = SystemMediaNativeMethods.GetActivationFactory<SystemMediaNativeMethods.IRandomAccessStreamReferenceStatics>(
                SystemMediaNativeMethods.RandomAccessStreamReferenceClass,
                SystemMediaNativeMethods.RandomAccessStreamReferenceStaticsId);
        }
        catch (Exception ex)
        {
            _logger.LogDebug("No covers in the Windows media controls: {Error}", ex.Message);
        }

        SystemMediaNativeMethods.Check(_controls.put_IsStopEnabled(false));
        SystemMediaNativeMethods.Check(_controls.put_IsPlayEnabled(false));
        SystemMediaNativeMethods.Check(_controls.put_IsPauseEnabled(false));
        SystemMediaNativeMethods.Check(_controls.put_IsPreviousEnabled(false));
        SystemMediaNativeMethods.Check(_controls.put_IsNextEnabled(false));
        SystemMediaNativeMethods.Check(_controls.put_PlaybackStatus(SystemMediaNativeMethods.MediaPlaybackStatus.Closed));
        // The controls as a whole are switched on only after each button was switched off, so
        // Windows shows them with nothing clickable until the first Apply.
        SystemMediaNativeMethods.Check(_controls.put_IsEnabled(true));

        // The marshalled pointer carries a reference of its own, which the finally drops once
        // registration is done; the handler object stays alive through the field.
        _buttonHandler = new MediaButtonPressedHandler(this);
        var buttonHandlerPtr = Marshal.GetComInterfaceForObject(_buttonHandler, typeof(IMediaButtonPressedHandler));
        try
        {
            SystemMediaNativeMethods.Check(_controls.add_ButtonPressed(buttonHandlerPtr, out var token));
            _buttonToken = token;
        }
        finally
        {
            Marshal.Release(buttonHandlerPtr);
        }

        // Without the second interface Create ends here: buttons work, but there is no timeline
        // and no seeking.
        _controls2 = _controls as SystemMediaNativeMethods.ISystemMediaTransportControls2;
        if (_controls2 is null)
            return;

        // A failure anywhere in this block is logged and _timeline reset to null, and
        // _positionToken stays null unless registration actually returned a token.
        try
        {
            var timelinePtr = SystemMediaNativeMethods.ActivateInstance(SystemMediaNativeMethods.TimelinePropertiesClass);
            _timeline = SystemMediaNativeMethods.TakeObject<SystemMediaNativeMethods.ISystemMediaTransportControlsTimelineProperties>(timelinePtr);

            _positionHandler = new MediaPositionChangeRequestedHandler(this);
            var positionHandlerPtr = Marshal.GetComInterfaceForObject(_positionHandler, typeof(IMediaPositionChangeRequestedHandler));
            try
            {
                SystemMediaNativeMethods.Check(_controls2.add_PlaybackPositionChangeRequested(positionHandlerPtr, out var token));
                _positionToken = token;
            }
            finally
            {
                Marshal.Release(positionHandlerPtr);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug("No timeline in the Windows media controls: {Error}", ex.Message);
            _timeline = null;
        }
    }

    /// <summary>Shows the given state, including the cover when there is one.</summary>
    public void Apply(NowPlayingState state, Byte[]? coverPng)
    {
        // Returns quietly after Dispose, or for a null state.
        if (_controls is null || state is null)
            return;

        try
        {
            var hasMedia = state.HasMedia;

            // For example, a playable track that can't be skipped gives the key "True|False"; Play
            // and Pause both follow CanPlayOrPause, while Stop stays off as Create left it.
            var buttons = $"{state.CanPlayOrPause}|{state.CanSkip}";
            if (buttons != _appliedButtons)
            {
                SystemMediaNativeMethods.Check(_controls.put_IsPlayEnabled(state.CanPlayOrPause));
                SystemMediaNativeMethods.Check(_controls.put_IsPauseEnabled(state.CanPlayOrPause));
                SystemMediaNativeMethods.Check(_controls.put_IsPreviousEnabled(state.CanSkip));
                SystemMediaNativeMethods.Check(_controls.put_IsNextEnabled(state.CanSkip));
                _appliedButtons = buttons;
            }

            // rewriting the title and the cover makes the overlay flicker, so they're only pushed when
            // they actually changed
            var display = hasMedia ? $"{state.IsRadio}|{state.Title}|{state.Artist}|{state.Album}|{state.CoverKey}" : String.Empty;
            // Without media the key collapses to one fixed value, so the display is cleared once
            // and not again on every call.
            if (display != _appliedDisplay)
            {
                ApplyDisplay(state, hasMedia, coverPng);
                _appliedDisplay = display;
            }

            // ApplyTimeline keeps its own key and returns early by itself when nothing moved.
            ApplyTimeline(state);

            // No media means Closed whatever IsPlaying says; otherwise the status is Playing or
            // Paused.
            var status = !hasMedia ? SystemMediaNativeMethods.MediaPlaybackStatus.Closed
                                   : state.IsPlaying ? SystemMediaNativeMethods.MediaPlaybackStatus.Playing
                                                     : SystemMediaNativeMethods.MediaPlaybackStatus.Paused;
            if (status != _appliedStatus)
            {
                SystemMediaNativeMethods.Check(_controls.put_PlaybackStatus(status));
                _appliedStatus = status;
            }

            // A pass without failure forgets the last error, so the same failure is reported again
            // if it comes back later.
            _lastError = null;
        }
        catch (Exception ex)
        {
            // Each applied key is only stored after its writes succeed, so a part that failed here
            // is retried on the next Apply; repeated identical errors, by type and message, are
            // logged once.
            var error = $"{ex.GetType().Name}: {ex.Message}";
            if (error != _lastError)
            {
                _lastError = error;
                _logger.LogWarning("Couldn't update the Windows media controls: {Error}", error);
            }
        }
    }

    private void ApplyDisplay(NowPlayingState state, Boolean hasMedia, Byte[]? coverPng)
    {
        if (!hasMedia)
        {
            // The type is set to Music again after clearing, and Update pushes the emptied
            // display.
            SystemMediaNativeMethods.Check(_displayUpdater.ClearAll());
            SystemMediaNativeMethods.Check(_displayUpdater.put_Type(SystemMediaNativeMethods.MediaPlaybackType.Music));
            SystemMediaNativeMethods.Check(_displayUpdater.Update());
            return;
        }

        // Title and artist come from GetMediaTitle rather than straight from Title and Artist.
        state.GetMediaTitle(out var title, out var artist);

        SystemMediaNativeMethods.Check(_displayUpdater.put_Type(SystemMediaNativeMethods.MediaPlaybackType.Music));
        // Each HString is disposed right after the put call that used it.
        using (var hTitle = new SystemMediaNativeMethods.HString(title))
            SystemMediaNativeMethods.Check(_music.put_Title(hTitle.Handle));
        using (var hArtist = new SystemMediaNativeMethods.HString(artist))
            SystemMediaNativeMethods.Check(_music.put_Artist(hArtist.Handle));
        if (_music2 is not null)
            using (var hAlbum = new SystemMediaNativeMethods.HString(state.Album))
                SystemMediaNativeMethods.Check(_music2.put_AlbumTitle(hAlbum.Handle));

        // Without a cover this is a zero pointer, and put_Thumbnail is still called with it.
        var thumbnail = CreateThumbnail(coverPng);
        try
        {
            SystemMediaNativeMethods.Check(_displayUpdater.put_Thumbnail(thumbnail));
        }
        finally
        {
            // Only a real thumbnail carries a reference to drop, handed over by CreateFromStream.
            if (thumbnail != IntPtr.Zero)
                Marshal.Release(thumbnail);
        }

        // Update pushes the properties set above to Windows in one go.
        SystemMediaNativeMethods.Check(_displayUpdater.Update());
    }

    /// <summary>Hands the cover over as a thumbnail. Getting one never fails the update - the title and
    /// the buttons matter more than the picture - so any failure just leaves the cover out.</summary>
    private IntPtr CreateThumbnail(Byte[]? coverPng)
    {
        // Without cover bytes or a stream reference factory there is nothing to build, so the
        // cover is left out.
        if (coverPng is null || coverPng.Length == 0 || _streamReferences is null)
            return IntPtr.Zero;

        try
        {
            // The bytes are written into an in-memory stream through an IStream view of it, then
            // wrapped as a stream reference.
            var streamPtr = SystemMediaNativeMethods.ActivateInstance(SystemMediaNativeMethods.InMemoryRandomAccessStreamClass);
            try
            {
                var streamId = SystemMediaNativeMethods.StreamId;
                // The IStream is a second view of the same in-memory stream object, used only for
                // writing.
                SystemMediaNativeMethods.Check(SystemMediaNativeMethods.CreateStreamOverRandomAccessStream(streamPtr, ref streamId, out var iStreamPtr));
                var stream = SystemMediaNativeMethods.TakeObject<System.Runtime.InteropServices.ComTypes.IStream>(iStreamPtr);
                try
                {
                    // Writing leaves the stream position at the end of the bytes, which is why the
                    // Seek(0) further down is needed before Windows reads the picture.
                    stream.Write(coverPng, coverPng.Length, IntPtr.Zero);
                }
                finally
                {
                    Marshal.ReleaseComObject(stream);
                }

                var randomAccessId = SystemMediaNativeMethods.RandomAccessStreamId;
                // The same stream is queried for its random-access interface, which both Seek and
                // CreateFromStream need.
                SystemMediaNativeMethods.Check(Marshal.QueryInterface(streamPtr, in randomAccessId, out var randomAccessStreamPtr));
                try
                {
                    var randomAccessStream = (SystemMediaNativeMethods.IRandomAccessStream)Marshal.GetObjectForIUnknown(randomAccessStreamPtr);
                    try
                    {
                        SystemMediaNativeMethods.Check(randomAccessStream.Seek(0));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(randomAccessStream);
                    }

                    // The returned pointer's reference belongs to the caller, which ApplyDisplay
                    // releases after put_Thumbnail; every intermediate pointer here is released by
                    // its finally.
                    SystemMediaNativeMethods.Check(_streamReferences.CreateFromStream(randomAccessStreamPtr, out var thumbnailPtr));
                    return thumbnailPtr;
                }
                finally
                {
                    Marshal.Release(randomAccessStreamPtr);
                }
            }
            finally
            {
                Marshal.Release(streamPtr);
            }
        }
        catch (Exception ex)
        {
            // Logged only at debug level, and the zero pointer makes the display go on without a
            // cover.
            _logger.LogDebug("Couldn't hand the cover to the Windows media controls: {Error}", ex.Message);
            return IntPtr.Zero;
        }
    }

    /// <summary>The timeline - where Windows puts the slider in the overlay, the lock screen and the
    /// headset - and what is allowed to be done with it.</summary>
    private void ApplyTimeline(NowPlayingState state)
    {
        // Does nothing without the second interface or when the timeline couldn't be set up in
        // Create.
        if (_timeline is null || _controls2 is null)
            return;

        // no known length - a radio station, the stream is still opening - means nothing to seek, so the
        // slider is given nothing to go on
        Int64 length = state.Ready && state.HasTrack ? state.LengthSeconds : 0;
        // The position comes floored, so 61.9 s shows as 61, and the timeline key changes at most
        // once per whole second. The position is clamped so it never runs past the end, and with
        // no known length it is 0.
        Int64 position = length > 0 ? Math.Min(state.PositionSeconds, length) : 0;

        // For example, 61.9 s into a 240 s track gives "61|240", so while a track plays Windows
        // gets a timeline update at most once per whole second.
        var key = $"{position}|{length}";
        if (key == _appliedTimeline)
            return;

        // Start and minimum seek are fixed at zero; end and maximum seek equal the length, so with
        // no known length the whole range is zero.
        SystemMediaNativeMethods.Check(_timeline.put_StartTime(0));
        SystemMediaNativeMethods.Check(_timeline.put_EndTime(length * _ticksPerSecond));
        SystemMediaNativeMethods.Check(_timeline.put_MinSeekTime(0));
        SystemMediaNativeMethods.Check(_timeline.put_MaxSeekTime(length * _ticksPerSecond));
        SystemMediaNativeMethods.Check(_timeline.put_Position(position * _ticksPerSecond));

        // The object is turned back into an interface pointer, with a reference of its own that
        // the finally releases after the call.
        var timelinePtr = Marshal.GetComInterfaceForObject(_timeline, typeof(SystemMediaNativeMethods.ISystemMediaTransportControlsTimelineProperties));
        try
        {
            SystemMediaNativeMethods.Check(_controls2.UpdateTimelineProperties(timelinePtr));
        }
        finally
        {
            Marshal.Release(timelinePtr);
        }

        // Stored only after Windows accepted the update, so a failed one is tried again next time.
        _appliedTimeline = key;
    }

    /// <summary>
    /// Reads which button was pressed and turns it into a command; Stop is treated as Pause and any
    /// other button is ignored.
    /// </summary>
    internal void OnButtonPressed(IntPtr args)
    {
        // The event args are released before dispatching; the button value has already been copied
        // out.
        var argsObject = (SystemMediaNativeMethods.ISystemMediaTransportControlsButtonPressedEventArgs)
            Marshal.GetObjectForIUnknown(args);
        SystemMediaNativeMethods.SystemMediaTransportControlsButton button;
        try
        {
            SystemMediaNativeMethods.Check(argsObject.get_Button(out button));
        }
        finally
        {
            Marshal.ReleaseComObject(argsObject);
        }

        switch (button)
        {
            case SystemMediaNativeMethods.SystemMediaTransportControlsButton.Play:
                _onCommand(PlayerCommand.Play);
                break;
            case SystemMediaNativeMethods.SystemMediaTransportControlsButton.Pause:
            case SystemMediaNativeMethods.SystemMediaTransportControlsButton.Stop:
                _onCommand(PlayerCommand.Pause);
                break;
            case SystemMediaNativeMethods.SystemMediaTransportControlsButton.Next:
                _onCommand(PlayerCommand.Next);
                break;
            case SystemMediaNativeMethods.SystemMediaTransportControlsButton.Previous:
                _onCommand(PlayerCommand.Previous);
                break;
        }
    }

    /// <summary>
    /// Converts the requested position from ticks to seconds, so 615,000,000 ticks become 61.5 s,
    /// and passes it on without clamping.
    /// </summary>
    internal void OnPositionChangeRequested(IntPtr args)
    {
        var argsObject = (SystemMediaNativeMethods.IPlaybackPositionChangeRequestedEventArgs)
            Marshal.GetObjectForIUnknown(args);
        Int64 requested;
        try
        {
            SystemMediaNativeMethods.Check(argsObject.get_RequestedPlaybackPosition(out requested));
        }
        finally
        {
            Marshal.ReleaseComObject(argsObject);
        }

        _onSeek(requested / (Double)_ticksPerSecond);
    }

    /// <summary>
    /// Unregistering and closing share one try, so a failure skips the rest of that block while the
    /// releases below still run; a second call finds everything null and does nothing.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (_controls is not null)
            {
                if (_buttonToken.HasValue)
                    _controls.remove_ButtonPressed(_buttonToken.Value);
                if (_positionToken.HasValue && _controls2 is not null)
                    _controls2.remove_PlaybackPositionChangeRequested(_positionToken.Value);
                _controls.put_PlaybackStatus(SystemMediaNativeMethods.MediaPlaybackStatus.Closed);
                _controls.put_IsEnabled(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug("Couldn't close the Windows media controls: {Error}", ex.Message);
        }

        // These two are other views of the same objects as _music and _controls, so they are only
        // dropped, not released separately.
        _music2 = null;
        _controls2 = null;
        Release(ref _timeline);
        Release(ref _streamReferences);
        Release(ref _music);
        Release(ref _displayUpdater);
        Release(ref _controls);
        _buttonToken = null;
        _positionToken = null;
    }

    /// <summary>
    /// Releases the reference only for a real COM object and always sets the field to null, so a
    /// second call does nothing.
    /// </summary>
    private static void Release<T>(ref T? comObject) where T : class
    {
        if (comObject is not null && Marshal.IsComObject(comObject))
            Marshal.ReleaseComObject(comObject);
        comObject = null;
    }
}

/// <summary>The native callbacks from Windows, handed over as COM objects; the events arrive as raw COM
/// pointers, read through <see cref="SystemMediaNativeMethods"/>.</summary>
[SupportedOSPlatform("windows")]
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
public sealed class MediaButtonPressedHandler : IMediaButtonPressedHandler
{
    /// <summary>
    /// The handler only holds its owner and forwards each press to it.
    /// </summary>
    private readonly SystemMediaControls _owner;

    internal MediaButtonPressedHandler(SystemMediaControls owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Always returns 0, the success HRESULT, whatever happened while the press was handled.
    /// </summary>
    public Int32 Invoke(IntPtr sender, IntPtr args)
    {
        try
        {
            _owner.OnButtonPressed(args);
        }
        catch (Exception)
        {
            // nothing to do with it - an error can't be thrown into the Windows call that brought this in
        }

        return 0;
    }
}

/// <summary>
/// The same pattern as the button handler, forwarding a dragged timeline position to
/// OnPositionChangeRequested and always returning 0 to Windows.
/// </summary>
[SupportedOSPlatform("windows")]
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
public sealed class MediaPositionChangeRequestedHandler : IMediaPositionChangeRequestedHandler
{
    private readonly SystemMediaControls _owner;

    internal MediaPositionChangeRequestedHandler(SystemMediaControls owner)
    {
        _owner = owner;
    }

    public Int32 Invoke(IntPtr sender, IntPtr args)
    {
        try
        {
            _owner.OnPositionChangeRequested(args);
        }
        catch (Exception)
        {
            // nothing to do with it - an error can't be thrown into the Windows call that brought this in
        }

        return 0;
    }
}
