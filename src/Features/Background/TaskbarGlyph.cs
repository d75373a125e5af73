namespace LorsaLio.LocalSound.Features.Background;

// The slots GlyphSlots(), TaskbarGlyphRegion etc. index — the playing state folds into the play slot.
internal enum TaskbarGlyph
{
	/// <summary>
	/// The member order is the slot index; change it only together with PlayerCommand.
	/// </summary>
	Previous,
	Play,
	Pause,
	Next
}
