namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class PendingLookup
{
}
