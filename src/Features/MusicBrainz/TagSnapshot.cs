namespace LorsaLio.LocalSound.Features.MusicBrainz;

public class TagSnapshot
{
}
