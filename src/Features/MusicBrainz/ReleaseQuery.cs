namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class ReleaseQuery
{
}
