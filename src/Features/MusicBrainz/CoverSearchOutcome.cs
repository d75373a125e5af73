namespace LorsaLio.LocalSound.Features.MusicBrainz;

// The album-by-album cover pass's three verdicts, carried to the user as ok/notFound/unclear.
public enum CoverSearchOutcome { Found, NotFound, Unclear }
