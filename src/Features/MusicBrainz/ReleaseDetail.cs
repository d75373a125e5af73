namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class ReleaseDetail
{
}
