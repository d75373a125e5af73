namespace LorsaLio.LocalSound.Features.Library;

// A find either writes a cover, leaves the focused folder alone, or found none of its own.
public enum CoverWriteResult { Saved, FoundInFolder, HasCover, NotAlbumFolder }
