/*
 * Checks what TaskbarThumbBar.For builds from a NowPlayingState: three buttons (previous, play or
 * pause, next), each with a glyph, command, tip and enabled flag. One shared tips record is copied
 * with `with` for each case, so each case changes only the state flags it tests.
 */
using LorsaLio.LocalSound.Features.Background;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// The taskbar thumbnail's toolbar for each player state.
/// </summary>
public class TaskbarThumbBarTests
{
    /// <summary>
    /// "Start" differs from the glyph name, so the paused check can tell the middle tip came from
    /// TipPlay.
    /// </summary>
    private static readonly NowPlayingState Tips = new()
    {
        TipPrevious = "Previous", TipPlay = "Start", TipPause = "Pause", TipNext = "Next",
    };

    [Fact]
    public void ButtonsFollowWhatIsLoadedAndWhetherItPlays()
    {
        // Before the player is up, and with nothing loaded, nothing can be pressed.
        Assert.All(TaskbarThumbBar.For(Tips with { HasTrack = true }), button => Assert.False(button.Enabled));
        Assert.All(TaskbarThumbBar.For(Tips with { Ready = true }), button => Assert.False(button.Enabled));

        // Ready with a track but IsPlaying left false, so the middle button offers Play.
        var paused = TaskbarThumbBar.For(Tips with { Ready = true, HasTrack = true });
        Assert.Equal([TaskbarGlyph.Previous, TaskbarGlyph.Play, TaskbarGlyph.Next], paused.Select(button => button.Glyph));
        Assert.Equal([PlayerCommand.Previous, PlayerCommand.Play, PlayerCommand.Next], paused.Select(button => button.Command));
        Assert.All(paused, button => Assert.True(button.Enabled));
        Assert.Equal("Start", paused[1].Tip);

        var playing = TaskbarThumbBar.For(Tips with { Ready = true, HasTrack = true, IsPlaying = true });
        Assert.Equal((TaskbarGlyph.Pause, PlayerCommand.Pause, "Pause"), (playing[1].Glyph, playing[1].Command, playing[1].Tip));

        // A station can be paused but not skipped.
        var radio = TaskbarThumbBar.For(Tips with { Ready = true, IsRadio = true, IsPlaying = true });
        // HasTrack stays false for the station, yet the middle button is still enabled.
        Assert.Equal([false, true, false], radio.Select(button => button.Enabled));
        Assert.Equal(TaskbarGlyph.Pause, radio[1].Glyph);
    }
}
