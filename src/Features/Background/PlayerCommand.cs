namespace LorsaLio.LocalSound.Features.Background;

// Indexed like TaskbarGlyph — CommandIndex(): the Play variants are the same command.
internal enum PlayerCommand
{
    /// <summary>
    /// Reorder this only together with TaskbarGlyph, because the two sets of indexes are meant to
    /// line up.
    /// </summary>
    Previous,
    PlayPause,
    Play,
    Pause,
    Next
}
