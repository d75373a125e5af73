using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Player;

/// <summary>
/// Radio playback is keyed by generation. BeginRadio hands out a token, and OpenRadio and FailRadio
/// act only while that token is still current, so a stream that resolves late cannot replace a
/// newer station. Position and volume percentages run from 0 to 1.0. For a 200-second track,
/// PositionPercent 0.25 matches PositionSeconds 50.
/// </summary>
public interface IPlayerService
{
    #region Methods

    /// <summary>
    /// Starts playback of the queue from the beginning.
    /// </summary>
    public bool StartOrContinue();

    /// <summary>
    /// Plays the current queue track from the location defined in the queue.
    /// </summary>
    public void PlayCurrentQueueTrack();

    /// <summary>
    /// Enters radio playback for the given station, discarding any paused local track.
    /// Returns the new generation token for the asynchronous stream handle.
    /// </summary>
    /// <param name="station">The station to play.</param>
    /// <returns>A monotonically increasing token; callers pass it back when filling in the stream handle.</returns>
    public int BeginRadio(RadioStation station);

    /// <summary>
    /// Applies the stream handle resolved for the given generation, if it is still current.
    /// </summary>
    /// <param name="generation">Token returned by BeginRadio.</param>
    /// <param name="streamUrl">The handle to hand to BASS.</param>
    public void OpenRadio(int generation, string streamUrl);

    /// <summary>
    /// Reports that the current generation could not be resolved or opened, without disturbing playback
    /// already under way that the generation no longer owns.
    /// </summary>
    /// <param name="generation">Token returned by BeginRadio.</param>
    /// <param name="message">Localized message to show the listener.</param>
    public void FailRadio(int generation, string message);

    /// <summary>
    /// Stores the currently playing radio station for the next application session and for resume after
    /// the window closes and reopens.
    /// </summary>
    public void RememberRadio();

    /// <summary>
    /// Stores the current playback position and track for the next application session.
    /// </summary>
    public void RememberPosition();

    /// <summary>
    /// Pauses playback.
    /// </summary>
    public void Pause();

    /// <summary>
    /// Stops playback.
    /// </summary>
    public void Stop();

    /// <summary>
    /// Plays the previous track in the queue, if exists.
    /// </summary>
    public void Previous();

    /// <summary>
    /// Plays the next track in the queue, if exists.
    /// </summary>
    public void Next();

    /// <summary>
    /// Deal with the UI being out of sync.
    /// </summary>
    public void CheckOutputDevice();

    /// <summary>
    /// Gets the audio devices capable of output playback.
    /// </summary>
    public List<AudioOutputDevice> GetOutputDevices();

    /// <summary>
    /// Selects the device to use for playback.
    /// </summary>
    public void SelectOutputDevice(string id);

    /// <summary>
    /// Returns the length of the specified track in seconds.
    /// </summary>
    public int GetLengthInSeconds(Track track);

    /// <summary>
    /// Deal with the browser asking for updates the server assumed it
    /// never had to provide.
    /// </summary>
    void HandleWake();

    #endregion

    #region Properties

    /// <summary>
    /// True when the device being used is a fallback default device, because the one chosen stopped being
    /// available.
    /// </summary>
    public bool IsOutputFallback { get; }

    /// <summary>
    /// Indicates if a track is being played or is paused by checking the playback state of the stream.
    /// </summary>
    public bool IsPlaying { get; }

    /// <summary>
    /// Flag that indicates of a stream is being played.
    /// </summary>
    public bool IsRadio { get; }

    /// <summary>
    /// RadioCaption through RadioStationUuid describe the radio station in play, so read them
    /// together with IsRadio.
    /// </summary>
    public string RadioCaption { get; }

    public string RadioNowPlaying { get; }

    public string RadioFaviconUrl { get; }

    public string RadioHomepage { get; }

    /// <summary>
    /// This is the same type that IThemesService produces from a track or from image bytes.
    /// </summary>
    public PlayerBackground RadioBackground { get; }

    /// <summary>
    /// This id is nullable, unlike RadioStationUuid, which is a separate string identifier. Callers
    /// must allow for a station that plays without one.
    /// </summary>
    public Guid? RadioStationId { get; }

    public string RadioStationUuid { get; }

    /// <summary>
    /// Current length in seconds. Returns 0 if unknown or no stream is playing.
    /// </summary>
    public float LengthSeconds { get; }

    /// <summary>
    /// Set/Get the current position as percentage between 0 to 1.0.
    /// </summary>
    public float PositionPercent { get; set; }

    /// <summary>
    /// Set/Get the current position in seconds.
    /// </summary>
    public float PositionSeconds { get; set; }

    /// <summary>
    /// Set/Get the current volume as percentage between 0 to 1.0.
    /// </summary>
    public float VolumePercent { get; set; }

    /// <summary>
    /// Mute is a flag of its own beside VolumePercent, so the volume level and the mute state are
    /// set independently through this interface.
    /// </summary>
    public bool Mute { get; set; }

    #endregion
}
