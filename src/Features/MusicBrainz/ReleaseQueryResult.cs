namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class ReleaseQueryResult
{
}
