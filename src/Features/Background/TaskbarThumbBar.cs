namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// The taskbar thumbnail's toolbar: previous, play or pause, and next, as each shows for a player state.
/// </summary>
internal static class TaskbarThumbBar
{
    /// <summary>One toolbar button; its index in <see cref="For"/> is its id on the toolbar.</summary>
    internal readonly record struct Button(TaskbarGlyph Glyph, bool Enabled, string Tip, PlayerCommand Command);

    /// <summary>
    /// Previous and next need a local track; the middle button shows pause while playing and play otherwise,
    /// and sends what it shows.
    /// </summary>
    public static Button[] For(NowPlayingState state) =>
    [
        new(TaskbarGlyph.Previous, state.CanSkip, state.TipPrevious, PlayerCommand.Previous),
        state.IsPlaying
            ? new(TaskbarGlyph.Pause, state.CanPlayOrPause, state.TipPause, PlayerCommand.Pause)
            : new(TaskbarGlyph.Play, state.CanPlayOrPause, state.TipPlay, PlayerCommand.Play),
        new(TaskbarGlyph.Next, state.CanSkip, state.TipNext, PlayerCommand.Next),
    ];
}
